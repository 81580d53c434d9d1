/*
 * Starts the sleep timer by passing the tool's id, localized name and command-line arguments to
 * the shared startup in EntryPointBase.
 */
namespace SleepTimer
{
    using System;
    using ToolboxCommon;

    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Start(ToolsGuids.SleepTimer, Properties.Strings.toolName, args);
        }
    }
}
