using System.Diagnostics;
using System.IO;

namespace ToolboxCommon.Notifications
{
    /// <summary>What a click on a notification's button or body does.</summary>
    public class BaseButtonAction
    {
        public static readonly BaseButtonAction Empty = new BaseButtonAction();

        public virtual void execute()
        {
        }
    }

    /// <summary>Starts a program (a name alone is taken from the tool's folder) with arguments.</summary>
    public class ExecuteAction : BaseButtonAction
    {
        public string FileName { get; }
        public string Arguments { get; }

        public ExecuteAction(string exeFileName, string arguments)
        {
            FileName = exeFileName;
            Arguments = arguments;
        }

        public override void execute()
            => Process.Start(Path.Combine(Utils.getInstallLocation(), FileName), Arguments);
    }

    /// <summary>Opens a file or folder with its program.</summary>
    public class OpenFileAction : BaseButtonAction
    {
        public string Path { get; }

        public OpenFileAction(string path) => Path = path;

        public override void execute() => Process.Start(new ProcessStartInfo(Path) { UseShellExecute = true });
    }

    /// <summary>Shows a file selected in Explorer.</summary>
    public class OpenInFolderAction : BaseButtonAction
    {
        public string Path { get; }

        public OpenInFolderAction(string path) => Path = path;

        public override void execute() => Process.Start("explorer.exe", "/select,\"" + Path + "\"");
    }
}
