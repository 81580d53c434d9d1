/*
 * Main runs on an STA thread, as WPF needs, and hands the tool's id, display name and arguments to
 * the shared start-up base.
 */
using System;
using ToolboxCommon;

namespace VerifyChecksum
{
    public class EntryPoint : EntryPointBase<EntryPoint, App>
    {
        [STAThread]
        public static void Main(string[] args) => Start(ToolsGuids.VerifyChecksum, Properties.Strings.toolName, args);
    }
}
