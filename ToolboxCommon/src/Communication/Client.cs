using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ToolboxCommon.Communication
{
    /// <summary>Who a <see cref="Client"/> speaks for.</summary>
    public class ToolIdentity
    {
        public string ToolId { get; }

        public ToolIdentity(string toolId) => ToolId = toolId;

        public override string ToString() => ToolId;
    }

    /// <summary>
    /// The channel between a tool and the toolbox agent, the program that launches the tools and
    /// shows their state. Messages go to the agent's named pipe <see cref="AgentPipeName"/>; with no
    /// agent listening, a message is dropped and logged. The agent asks a tool to exit through the
    /// tool's own pipe (<see cref="ToolPipeName"/>), which is listened to once a handler is attached
    /// to <see cref="OnExitFromTool"/>.
    /// </summary>
    public partial class Client
    {
        public const string AgentPipeName = "ToolboxAgent";
        public const string ExitCommand = "Exit";
        const int ConnectTimeoutMs = 500;

        readonly ToolIdentity _identity;
        Action<Client> _onExitFromTool;
        Thread _listener;

        public Client(ToolIdentity identity) => _identity = identity;

        public ToolIdentity Identity => _identity;

        public string ToolPipeName => AgentPipeName + "-" + _identity.ToolId;

        /// <summary>Raised on the UI thread when the agent asks the tool to exit.</summary>
        public event Action<Client> OnExitFromTool
        {
            add
            {
                _onExitFromTool += value;
                startListening();
            }
            remove => _onExitFromTool -= value;
        }

        /// <summary>Reports the tool's state to the agent; with synchronous false the message is sent from a pool thread.</summary>
        public void SetToolState(ToolStates state, bool synchronous = true)
        {
            if (synchronous)
                send("SetToolState", state.ToString());
            else
                Task.Run(() => send("SetToolState", state.ToString()));
        }

        /// <summary>
        /// Sends one message: the tool's id, the command and its text. The agent's reply, if it
        /// sends one, is returned; null when nothing was delivered or answered.
        /// </summary>
        protected internal string send(string command, string payload)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", AgentPipeName, PipeDirection.InOut))
                {
                    pipe.Connect(ConnectTimeoutMs);
                    var writer = new BinaryWriter(pipe);
                    writer.Write(_identity.ToolId);
                    writer.Write(command);
                    writer.Write(payload ?? string.Empty);
                    writer.Flush();
                    try
                    {
                        return new BinaryReader(pipe).ReadString();
                    }
                    catch (EndOfStreamException)
                    {
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("No agent took {0} {1} from {2}: {3}", command, payload, _identity.ToolId, e.Message);
                return null;
            }
        }

        void startListening()
        {
            if (_listener != null)
                return;
            _listener = new Thread(listen) { IsBackground = true, Name = ToolPipeName };
            _listener.Start();
        }

        void listen()
        {
            while (true)
            {
                try
                {
                    using (var server = new NamedPipeServerStream(ToolPipeName, PipeDirection.InOut, 1))
                    {
                        server.WaitForConnection();
                        string command = new BinaryReader(server).ReadString();
                        if (command == ExitCommand)
                            raiseExit();
                    }
                }
                catch (Exception e)
                {
                    Logging.PTLog("The agent channel of {0} stopped: {1}", _identity.ToolId, e.Message);
                    return;
                }
            }
        }

        void raiseExit()
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null)
                dispatcher.BeginInvoke(new Action(() => _onExitFromTool?.Invoke(this)));
            else
                _onExitFromTool?.Invoke(this);
        }
    }
}
