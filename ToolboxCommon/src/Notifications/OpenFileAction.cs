using System.Diagnostics;

namespace ToolboxCommon.Notifications
{
    /// <summary>Opens the file with its program.</summary>
    public class OpenFileAction : BaseButtonAction
    {
        public string Path { get; }

        public OpenFileAction(string path) => Path = path;

        public override void execute() => Process.Start(new ProcessStartInfo(Path) { UseShellExecute = true });
    }
}
