using System.Diagnostics;

namespace ToolboxCommon.Notifications
{
    /// <summary>Opens the file's folder with the file selected.</summary>
    public class OpenInFolderAction : BaseButtonAction
    {
        public string Path { get; }

        public OpenInFolderAction(string path) => Path = path;

        public override void execute() => Process.Start("explorer.exe", "/select,\"" + Path + "\"");
    }
}
