using ToolboxCommon;
using ToolboxCommon.Communication;

namespace StateCommon
{
    /// <summary>
    /// The agent channel of a state tool: besides the tool's state it tells the agent when the tool
    /// is active, and it has the app wait for the agent's turn-off request (onTurnOffEvent).
    /// </summary>
    public class StateToolClient : Client
    {
        public StateToolClient(ToolIdentity identity, ToolboxApplication app) : base(identity)
        {
            app.startWaitForExitHandlers(WaitHandlersType.TurnOff);
        }

        public void SetActivateTool(bool active) => send("SetActivateTool", active.ToString());
    }
}
