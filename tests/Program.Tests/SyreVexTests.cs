/*
 * Tests how the notifier turns a tool's Notification into a toast, and how it runs an IPN check
 * against a local HTTPS endpoint and an agent pipe, both served by the test. A Notification is
 * stored in the registry by show and read back once, then rendered as a toast. The test inspects
 * that toast's XML in the toast history and runs its button through the protocol link. The IPN
 * test runs the notifier's core in-process, with a dispatcher thread and a shutdown callback
 * plugged in, HTTPS routed through a proxy the test serves, and the agent's named pipe answered.
 * It then checks the requests posted, the toasts shown and the updates sent to the agent.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SyreVex;
using ToolboxCommon.Notifications;
using Windows.UI.Notifications;
using Xunit;

namespace Program.Tests
{
    public class SyreVexTests
    {
        /// <summary>
        /// Runs once before any test in the class, so every call to show sees this path.
        /// </summary>
        static SyreVexTests()
        {
            // No SyreVex is started by the tests: the hand-over is read back by the test itself.
            NotificationDefines.NotifierPath = Path.Combine(Path.GetTempPath(), "no-such-notifier.exe");
        }

        /// <summary>
        /// Returns the XML of the newest toast in the toolbox history with the given tag, or of the
        /// newest toast of any tag when tag is null; Last throws if nothing matches, which fails
        /// the test.
        /// </summary>
        static System.Xml.XmlDocument lastToast(string tag)
        {
            var toast = ToastNotificationManager.History.GetHistory(NotificationDefines.ToolboxAppID).Last(t => tag == null || t.Tag == tag);
            var xml = new System.Xml.XmlDocument();
            xml.LoadXml(toast.Content.GetXml());
            return xml;
        }

        [Fact]
        public void AToolsNotification_IsHandedOverAndShownAsToast_AndItsButtonRunsFromTheProtocolLink()
        {
            string marker = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The button touches a marker file with a unique name, so the test can tell that its
            // command ran; the sound and the toast action are set so the test can check they
            // survive the hand-over.
            var n = new Notification("Some Tool", null)
            {
                Title = "Done",
                Subtitle = "3 images",
                InformativeText = "Saved to Pictures",
                ActionButtonTitle = "Show",
                ButtonAction = new ExecuteAction("/bin/sh", "-c \"touch " + marker + "\""),
                ToastAction = new OpenInFolderAction("/tmp/a.png"),
                Sound = Audio.Reminder,
                Tag = Guid.NewGuid().ToString(),
            };

            // show stores the notification and returns the value by which the notifier finds it
            // again.
            string value = n.show();
            Assert.NotNull(value);
            NotificationsManager.showNotificationFromRegistry(value);
            Assert.Null(Notification.fromRegistry(value));   // read once, then removed

            var xml = lastToast(n.Tag);
            // The three text elements keep the order title, subtitle, informative text.
            Assert.Equal(new[] { "Done", "3 images", "Saved to Pictures" }, xml.SelectNodes("//text").Cast<System.Xml.XmlNode>().Select(x => x.InnerText));
            // Audio.Reminder is written out as the system's Reminder sound event.
            Assert.Equal("ms-winsoundevent:Notification.Reminder", xml.SelectSingleNode("//audio/@src").Value);
            var button = (System.Xml.XmlElement)xml.SelectSingleNode("//action");
            Assert.Equal("Show", button.GetAttribute("content"));
            // The button carries its action as a link argument, not as the command itself.
            string link = button.GetAttribute("arguments");
            // App.performAction hands on the links that start with the prefix the toasts use
            Assert.StartsWith("prltoolbox-notify://", link);
            // The toast body's launch argument uses the same prefix; it is what the ToastAction
            // travels in.
            Assert.StartsWith("prltoolbox-notify://", xml.DocumentElement.GetAttribute("launch"));

            // The shell may finish after handleProtocolAction returns, so the marker is polled for
            // up to 50 × 100 ms, five seconds.
            NotificationsManager.handleProtocolAction(link);
            for (int i = 0; i < 50 && !File.Exists(marker); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(marker));
            File.Delete(marker);
        }

        [Fact]
        public void AnActionOfUnknownType_ComesBackEmpty()
        {
            // A type name that resolves to something other than a button action yields the shared
            // Empty instance instead of null or an exception.
            var back = BaseButtonAction.fromDictionary(new System.Collections.Generic.Dictionary<string, object> { { "type", "System.String, mscorlib" } });
            Assert.Same(BaseButtonAction.Empty, back);
        }
    }
}

namespace Program.Tests
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO.Pipes;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Windows.Threading;
    using Microsoft.Win32;

    /// <summary>
    /// An IPN check against a local notification server: the test is the HTTP proxy on 127.0.0.1 the
    /// client goes through, and ends the TLS of "toolbox.&lt;WebDomain&gt;" itself; a fake agent answers on its pipe.
    /// </summary>
    public class SyreVexIpnTests
    {
        /// <summary>
        /// Each request the proxy decrypts, stored as its path and body in arrival order; pool
        /// threads fill it, so it has to be concurrent.
        /// </summary>
        readonly ConcurrentQueue<(string path, string body)> _posts = new ConcurrentQueue<(string, string)>();
        /// <summary>
        /// Each command and payload the agent pipe receives, filled from the three serving threads.
        /// </summary>
        readonly ConcurrentQueue<(string command, string payload)> _agent = new ConcurrentQueue<(string, string)>();

        /// <summary>A certificate for toolbox.test, trusted by Mono's TLS (user store) until <paramref name="trusted"/> is deleted.</summary>
        static X509Certificate2 makeCertificate(out string trusted)
        {
            // A fresh directory for each call keeps the key, certificate and PFX files of separate
            // runs apart.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Runs openssl in that directory and returns its trimmed standard output; standard
            // error is read too, so neither pipe can fill up and stall the process before
            // WaitForExit.
            string run(string args)
            {
                var p = Process.Start(new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir });
                string output = p.StandardOutput.ReadToEnd();
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                return output.Trim();
            }
            // A self-signed certificate valid for one day, carrying the name both as the subject
            // and as a subjectAltName, which hostname checks match against.
            run("req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -subj /CN=toolbox.test -addext subjectAltName=DNS:toolbox.test -days 1");
            string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(store);
            // The trusted copy is named after the certificate's subject hash with a .0 suffix, the
            // OpenSSL hashed-directory form.
            trusted = Path.Combine(store, run("x509 -subject_hash -noout -in c.pem") + ".0");
            File.Copy(Path.Combine(dir, "c.pem"), trusted, true);
            run("pkcs12 -export -out c.pfx -inkey k.pem -in c.pem -passout pass:t -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");   // a form Mono reads
            // The PFX holds the private key that the server side of the TLS needs.
            return new X509Certificate2(Path.Combine(dir, "c.pfx"), "t");
        }

        /// <summary>
        /// Accepts connections until listener.Stop makes AcceptTcpClient throw, which ends the
        /// loop. Each connection is handled on a pool thread as one CONNECT tunnel carrying a
        /// single HTTPS request, whose path and body are recorded before a JSON reply is sent.
        /// </summary>
        void serveProxy(TcpListener listener, X509Certificate2 cert, string answer)
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); } catch { return; }
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    using (client)
                    {
                        var net = client.GetStream();
                        readHead(net);   // CONNECT toolbox.test:443
                        // The client only starts TLS inside the tunnel after this reply.
                        var ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                        net.Write(ok, 0, ok.Length);
                        using (var tls = new SslStream(net))
                        {
                            // The client validates this certificate against the copy placed in the
                            // trust directory.
                            tls.AuthenticateAsServer(cert);
                            string head = readHead(tls);
                            // Takes the request's Content-Length header line: for "Content-Length:
                            // 12", the part after the colon, trimmed, gives 12.
                            int len = int.Parse(head.Split('\n').First(l => l.StartsWith("Content-Length", StringComparison.OrdinalIgnoreCase)).Split(':')[1].Trim());
                            var body = new byte[len];
                            // Read may return fewer bytes than asked for, so the loop repeats
                            // until the whole body is in.
                            for (int got = 0; got < len;)
                                got += tls.Read(body, got, len - got);
                            // The request line has the form "POST /path HTTP/1.1", so the second
                            // space-separated field is the path.
                            string path = head.Split(' ')[1];
                            _posts.Enqueue((path, Encoding.UTF8.GetString(body)));
                            // Only the IPN query gets the prepared answer; report posts and
                            // anything else get an empty JSON object.
                            string text = path == "/api/v1/ipn" ? answer : "{}";
                            // Content-Length counts UTF-8 bytes, not characters, and Connection:
                            // close makes each exchange end with its tunnel.
                            var resp = Encoding.UTF8.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: {Encoding.UTF8.GetByteCount(text)}\r\nConnection: close\r\n\r\n{text}");
                            tls.Write(resp, 0, resp.Length);
                            tls.Flush();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Reads one byte at a time until the blank line that ends the HTTP headers, or until the
        /// stream ends, so none of the body is consumed.
        /// </summary>
        static string readHead(Stream s)
        {
            var sb = new StringBuilder();
            while (!sb.ToString().EndsWith("\r\n\r\n"))
            {
                int b = s.ReadByte();
                if (b < 0) break;
                sb.Append((char)b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Serves one client per pipe instance: it skips a leading string, reads the command and
        /// the payload, records them, and answers GetIpnInfo with CanShowIpn true and anything else
        /// with an empty string. The token is only checked between clients, so a thread waiting for
        /// a connection ends only after some client connects.
        /// </summary>
        void serveAgent(CancellationToken stop)
        {
            while (!stop.IsCancellationRequested)
            {
                // Up to three instances of the pipe name may exist at once, one for each thread
                // serving it.
                using (var pipe = new NamedPipeServerStream(ToolboxCommon.Communication.Client.AgentPipeName, PipeDirection.InOut, 3))
                {
                    pipe.WaitForConnection();
                    var r = new BinaryReader(pipe);
                    r.ReadString();
                    string command = r.ReadString(), payload = r.ReadString();
                    _agent.Enqueue((command, payload));
                    new BinaryWriter(pipe).Write(command == "GetIpnInfo" ? "{\"Command\":\"IpnInfo\",\"CanShowIpn\":true}" : "");
                    pipe.Flush();
                }
            }
        }

        [Fact]
        public void AnIpnCheck_PostsItsRequest_AndShowsTheNotificationsItMayShow_ThenExits()
        {
            const string answer = "{\"ipns\":[{\"id\":7101,\"type\":\"system\",\"title\":\"Hello IPN\",\"text\":\"News\",\"button_title\":\"Open\",\"action_url\":\"https://example.com\"},"
                + "{\"id\":7102,\"type\":\"system\",\"title\":\"Later\",\"show_from\":\"2999-01-01 00:00:00\"}]}";
            // Removes the stored IPN state, so no id already counts as shown.
            Registry.CurrentUser.DeleteSubKeyTree(NotificationDefines.IpnRegPath, false);
            // WebDomain set to test makes the client address toolbox.test, the name the
            // certificate carries.
            using (var key = Registry.CurrentUser.CreateSubKey(NotificationDefines.NotifierRegPath))
                key.SetValue("WebDomain", "test");

            var cert = makeCertificate(out string trusted);
            // Port 0 lets the system pick a free port; it is read back below to build the proxy
            // variable.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() => serveProxy(listener, cert, answer)) { IsBackground = true }.Start();
            var stopAgent = new CancellationTokenSource();
            for (int i = 0; i < 3; i++)   // the check and the UI thread may ask at once
                new Thread(() => serveAgent(stopAgent.Token)) { IsBackground = true }.Start();

            Dispatcher ui = null;
            var uiReady = new ManualResetEventSlim();
            // The dispatcher loop runs on a thread of its own, and uiReady ensures ui is assigned
            // before it is handed to AppCore.
            new Thread(() => { ui = Dispatcher.CurrentDispatcher; uiReady.Set(); Dispatcher.Run(); }) { IsBackground = true }.Start();
            uiReady.Wait();
            var closed = new ManualResetEventSlim();
            // AppCore (internal) is what App plugs its dispatcher and shutdown into
            var core = typeof(NotificationsManager).Assembly.GetType("SyreVex.AppCore");
            core.GetProperty("Dispatcher", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, ui);
            // Shutdown is replaced with setting closed, so the test learns when the notifier would
            // exit.
            core.GetProperty("Shutdown", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Action(closed.Set));

            // Mono's HttpClient takes its proxy from the environment
            var oldProxy = Environment.GetEnvironmentVariable("https_proxy");
            // The proxy is given as plain http on loopback, so the client sends CONNECT there and
            // runs its TLS through the tunnel.
            Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                // performAction is called the way a notifier launch with --check-ipn would call
                // it.
                core.GetMethod("performAction").Invoke(null, new object[] { new[] { "--check-ipn" } });
                Assert.True(closed.Wait(20000));   // auto-exit once nothing is in progress
                // The report for id 7101 is awaited for up to 50 × 100 ms more, because waiting on
                // closed does not cover it.
                for (int i = 0; i < 50 && !_posts.Any(p => p.path == "/api/v1/ipn/7101/report"); i++)
                    Thread.Sleep(100);
            }
            finally
            {
                // Every global change is undone even when an assertion fails: the proxy variable,
                // the trusted certificate file and the WebDomain value.
                Environment.SetEnvironmentVariable("https_proxy", oldProxy);
                File.Delete(trusted);
                using (var key = Registry.CurrentUser.CreateSubKey(NotificationDefines.NotifierRegPath))
                    key.DeleteValue("WebDomain", false);
                // Cancelling alone does not wake threads blocked in WaitForConnection, hence the
                // three client sends that follow.
                stopAgent.Cancel();
                for (int i = 0; i < 3; i++)   // release the fake agent's listeners
                    new ToolboxCommon.Communication.Client(new ToolboxCommon.Communication.ToolIdentity("test")).sendCommand(new ToolboxCommon.Communication.PacketBase());
                listener.Stop();
                // Ends the dispatcher loop so its thread can stop.
                ui.InvokeShutdown();
            }

            // The IPN request body is checked as raw JSON text.
            string request = _posts.First(p => p.path == "/api/v1/ipn").body;
            Assert.Contains("\"product\":1", request);
            Assert.Contains("\"os_type\":0", request);   // Windows
            Assert.Contains("\"subscription\":{\"uuid\":null", request);
            Assert.Equal("{\"status\":3}", _posts.First(p => p.path == "/api/v1/ipn/7101/report").body);   // Shown

            var shown = ToastNotificationManager.History.GetHistory(NotificationDefines.ToolboxAppID).Select(t => t.Tag).ToList();
            // Toast tags are ipn followed by the IPN id.
            Assert.Contains("ipn7101", shown);
            Assert.DoesNotContain("ipn7102", shown);   // not before its time
            // The agent is told the count of both IPNs received, even though only one of them was
            // shown.
            Assert.Contains(_agent, a => a.command == "UpdateIpnInfo" && a.payload.Contains("\"Count\":2"));
            Assert.Contains(_agent, a => a.command == "UpdateIpnInfo" && a.payload.Contains("\"Id\":7101"));
        }
    }
}
