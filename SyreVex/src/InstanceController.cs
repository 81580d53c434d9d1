/*
 * Makes sure only one process of the app runs per machine: the first launch takes a named mutex,
 * listens on a per-user named pipe and runs the app, while a later launch sends its command-line
 * arguments over that pipe and exits. The first instance's listener handles one client at a time
 * and re-arms itself after each one, handing the received arguments to AppCore.secondInstance.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.IO;
using System.Security.Principal;
using System.Threading;
using Debug = System.Diagnostics.Debug;
using ToolboxCommon;

namespace SyreVex
{
    public class InstanceController
    {
        public InstanceController()
        {
            // The mutex is created without initial ownership; run takes it with a zero-timeout
            // wait.
            _singleMutex = new System.Threading.Mutex(false, "SingleInstance-Mutex-SyreVex-" + uniqueAppIdentifier);
            // The pipe name ends with the current user's SID, so a second launch only reaches a
            // first instance run by the same user.
            pipeName = "SingleInstance-PipeName-" + uniqueAppIdentifier + "-" + System.Security.Principal.WindowsIdentity.GetCurrent().User.ToString();
        }

        public void run(string[] args)
        {
            bool firstInstance = false;
            try
            {
                // With a zero timeout, this is true only if no other process holds the mutex right
                // now.
                firstInstance = _singleMutex.WaitOne(TimeSpan.Zero, true);
            }
            catch (AbandonedMutexException)
            {
                // This exception means the previous holder ended without releasing the mutex, so
                // the wait is tried again.
                firstInstance = _singleMutex.WaitOne(TimeSpan.Zero, true);
            }

            if (firstInstance)
            {
                // The listener is armed before App.firstInstance runs, so later launches can
                // connect while the app runs. It is null if creating the server failed, hence the
                // check below.
                _pipeStream = prepareNamedAsyncPipeServer(pipeName, new AsyncCallback(waitForConnectionCallBack));
                App.firstInstance(args);

                // Clean up before exit.
                if (_pipeStream != null)
                    _pipeStream.Close();
            }
            else
            {
                NamedPipeClientStream pipeClient = null;
                try
                {
                    // Connect to pipe and send user's preferences. 
                    pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                    // Waits up to 5000 ms for the first instance. Any failure in connecting or
                    // sending is dropped, and this process just goes on to exit.
                    pipeClient.Connect(5000);
                    sendStringArray(args, pipeClient);
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (pipeClient != null)
                        pipeClient.Close();
                }
            }

            // Mutex must be released from the same thread, wait in the end of already run app
            try
            {
                // ReleaseMutex throws when the calling thread does not own the mutex, as in a
                // second instance, and the catch absorbs that.
                _singleMutex.ReleaseMutex();
            }
            catch { }
        }

        /// <summary>
        /// Each server stream serves one connection, so after one client is handled it is closed
        /// and a fresh server is armed for the next launch.
        /// </summary>
        private void waitForConnectionCallBack(IAsyncResult iar)
        {
            try
            {
                // Get the pipe
                if (iar.AsyncState == null)
                    return;
                // AsyncState is the server stream passed to BeginWaitForConnection in
                // prepareNamedAsyncPipeServer.
                NamedPipeServerStream pipeServer = (NamedPipeServerStream)iar.AsyncState;
                // End waiting for the connection
                pipeServer.EndWaitForConnection(iar);
                // Read user's preferences
                AppCore.dispExec(() => {
                    AppCore.secondInstance(receiveStringArray(pipeServer));
                    pipeServer.Close();
                    // Wait for the next second instance
                    this._pipeStream = prepareNamedAsyncPipeServer(pipeName, new AsyncCallback(waitForConnectionCallBack));
                });
            }
            catch (ObjectDisposedException)
            {
                // Closed at exit
            }
            catch (Exception)
            {
                // Wait for the next second instance all the same
                (iar.AsyncState as NamedPipeServerStream)?.Close();
                // Re-arming here keeps later launches reachable after a failed connection.
                this._pipeStream = prepareNamedAsyncPipeServer(pipeName, new AsyncCallback(waitForConnectionCallBack));
            }
        }

        public static NamedPipeServerStream prepareNamedAsyncPipeServer(string pipeName, AsyncCallback callback)
        {
            NamedPipeServerStream pipeServer = null;
            try
            {
                pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                // The server itself is passed as the state object so the callback can get it back
                // and end the wait.
                pipeServer.BeginWaitForConnection(callback, pipeServer);
                return pipeServer;
            }
            catch
            {
                if (pipeServer != null)
                    pipeServer.Close();
                return null;
            }
        }

        public static void sendStringArray(string[] array, NamedPipeClientStream stream)
        {
            BinaryWriter bw = new BinaryWriter(stream);
            // Wire format: an Int32 count, then each string with its length prefix. For ["a","bc"]
            // that is count 2, then 0x01 'a', then 0x02 'b' 'c'.
            bw.Write(array.Length);
            foreach (string s in array)
            {
                bw.Write(s);
            }
        }

        public static string[] receiveStringArray(NamedPipeServerStream stream)
        {
            try
            {
                BinaryReader br = new BinaryReader(stream);
                // A negative count makes the array allocation throw, so, like a short or broken
                // stream, it yields an empty array.
                int len = br.ReadInt32();
                string[] array = new string[len];
                for (int i = 0; i < len; i++)
                {
                    array[i] = br.ReadString();
                }
                return array;
            }
            catch
            {
                return new string[0];
            }
        }


        /// <summary>
        /// This identifier is shared by the mutex name and the pipe name, so both stay tied to the
        /// same app.
        /// </summary>
        private string uniqueAppIdentifier = "5E725AE5-B55C-47EF-9501-3E64E496F57A";

        private Mutex _singleMutex;
        private string pipeName;
        /// <summary>
        /// Replaced each time the listener re-arms. Closing it at exit makes the pending callback
        /// end with ObjectDisposedException.
        /// </summary>
        private NamedPipeServerStream _pipeStream;
    }
}
