using ToolboxCommon;
using ToolboxCommon.Communication;

namespace StateCommon
{
    /// <summary>
    /// The agent channel of a state tool: besides the tool's state it tells the agent when the tool
    /// is active.
    /// </summary>
    public class StateToolClient : Client
    {
        public StateToolClient(ToolIdentity identity, ToolboxApplication app) : base(identity)
        {
        }

        public void SetActivateTool(bool active) => send("SetActivateTool", active.ToString());
    }
}
