using System.Diagnostics;

namespace ToolboxCommon.Notifications
{
    /// <summary>What a notification's button does when clicked.</summary>
    public abstract class BaseButtonAction
    {
        public abstract void execute();
    }

    /// <summary>Opens the file with its program.</summary>
    public class OpenFileAction : BaseButtonAction
    {
        public string Path { get; }

        public OpenFileAction(string path) => Path = path;

        public override void execute() => Process.Start(new ProcessStartInfo(Path) { UseShellExecute = true });
    }

    /// <summary>Opens the file's folder with the file selected.</summary>
    public class OpenInFolderAction : BaseButtonAction
    {
        public string Path { get; }

        public OpenInFolderAction(string path) => Path = path;

        public override void execute() => Process.Start("explorer.exe", "/select,\"" + Path + "\"");
    }
}
