/*
 * Program entry point that starts the Unarchive tool on an STA thread.
 */
using ToolboxCommon;

namespace Unarchive
{
    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        [System.STAThreadAttribute()]
        public static void Main(string[] args)
        {
            Start(ToolsGuids.Unarchive, Properties.Strings.toolName, args);
        }
    }
}
