using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows.Threading;

namespace ToolboxCommon
{
    /// <summary>What a tool's App does for the first launch and for each later one.</summary>
    public interface ISingleInstanceApp
    {
        void OnFirstInstance(string[] args);
        void OnSecondInstance(string[] args);
    }

    /// <summary>An App whose XAML (resources) is loaded by its generated InitializeComponent before it runs.</summary>
    public interface IInitializable
    {
        void InitializeComponent();
    }

    /// <summary>
    /// Starts a tool once per user session: the first launch makes the App and hands it its
    /// arguments; a later launch sends its arguments through a named pipe to the first one's
    /// <see cref="ISingleInstanceApp.OnSecondInstance"/> and ends.
    /// </summary>
    public abstract class EntryPointBase<TEntry, TApp> where TApp : ToolboxApplication, ISingleInstanceApp, new()
    {
        public static void Start(string toolGuid, string toolName, string[] args)
        {
            Utils.setCurrentToolName(toolName);
            string pipeName = "Toolbox-" + toolGuid + "-" + Environment.UserName;

            using (var mutex = new Mutex(true, "Local\\Toolbox-" + toolGuid, out bool firstInstance))
            {
                if (!firstInstance)
                {
                    sendArguments(pipeName, args);
                    return;
                }

                var app = new TApp();
                (app as IInitializable)?.InitializeComponent();
                app.setLaunchArgs(args);

                var listener = new Thread(() => listen(pipeName, app)) { IsBackground = true, Name = pipeName };
                listener.Start();

                app.OnFirstInstance(args);
                mutex.ReleaseMutex();
            }
        }

        static void sendArguments(string pipeName, string[] args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(5000);
                    var writer = new BinaryWriter(client);
                    writer.Write(args.Length);
                    foreach (string arg in args)
                        writer.Write(arg);
                    writer.Flush();
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to hand the arguments to the running instance: {0}", e.Message);
            }
        }

        static void listen(string pipeName, TApp app)
        {
            while (true)
            {
                try
                {
                    using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In, 1))
                    {
                        server.WaitForConnection();
                        var reader = new BinaryReader(server);
                        var args = new string[reader.ReadInt32()];
                        for (int i = 0; i < args.Length; i++)
                            args[i] = reader.ReadString();
                        app.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => app.OnSecondInstance(args)));
                    }
                }
                catch (Exception e)
                {
                    Logging.PTLog("Failed to take a later launch's arguments: {0}", e.Message);
                }
            }
        }
    }

    /// <summary>The ids of the tools that start through <see cref="EntryPointBase{TEntry, TApp}.Start"/>.</summary>
    public static class ToolsGuids
    {
        public const string Archive = "1D2E3F40-5A6B-4C7D-8E9F-A0B1C2D3E4F5";
        public const string BarcodeGenerator = "3B1F7E42-0A6C-4E5B-9D2A-8C1E5F0B7A11";
        public const string BreakTime = "5C2A9D13-7E4B-4A8F-B6C1-2D9E0F3A4B12";
        public const string CleanDrive = "6E1C2B9A-4D7F-4A3E-8B5C-0F9D1E2A3C24";
        public const string ConvertAudio = "7D3B0E24-8F5C-4B9A-A7D2-3E0F1A4B5C13";
        public const string DoNotSleep = "9E4C1F35-0A6D-4CAB-B8E3-4F1A2B5C6D14";
        public const string DownloadVideo = "1F5D2A46-1B7E-4DBC-89F4-5A2B3C6D7E15";
        public const string EjectVolumes = "2A6E3B57-2C8F-4ECD-9A05-6B3C4D7E8F16";
        public const string EncryptFiles = "4B7F4C68-3D9A-4FDE-AB16-7C4D5E8F9A17";
        public const string EnergySaver = "6C8A5D79-4EAB-4AEF-BC27-8D5E6F9AAB18";
        public const string PresentationMode = "7A1C2E3D-4B5F-4A60-9C71-E2F3A4B5C61E";
        public const string NetworkUsage = "8B3E4D1C-6F2A-4C5B-9E7D-1A2B3C4D5E26";
        public const string Launch = "4C9D2E7B-1A3F-4B6C-8D5E-2F0A1B3C4D19";
        public const string MeasureColor = "7A1C4E2B-3D5F-4A60-9B71-C2D3E4F5A61E";
        public const string RecognizeText = "8B2D5F3C-4E60-4B71-AC82-D3E4F5A6B72F";
        public const string ResizeImages = "8D9B6E8A-5FBC-4BF0-8D38-9E6F7AABBC19";
        public const string SleepTimer = "9B2D3F4E-5C60-4B71-AD82-F3A4B5C6D71F";
        public const string TakePhoto = "0EAC7F9B-6ACD-4C01-9E49-AF7A8BBCCD1A";
        public const string TransformText = "2FBD8AAC-7BDE-4D12-AF5A-B08B9CCDDE1B";
        public const string Unarchive = "3ACE9BBD-8CEF-4E23-806B-C19CADDEEF1C";
        public const string VerifyChecksum = "5BDFACCE-9DF0-4F34-917C-D2ADBEEFF01D";
    }
}
