/*
 * Opens Explorer with Path selected in its folder when a toast or one of its buttons is clicked.
 * The path is saved and restored under "path", as OpenFileAction does.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ToolboxCommon.Notifications
{
    /// <summary>Shows a file selected in its folder.</summary>
    public class OpenInFolderAction : BaseButtonAction
    {
        public string Path { get; private set; }

        /// <summary>
        /// Used by fromDictionary, which creates the action through Activator and then calls load.
        /// </summary>
        OpenInFolderAction()
        {
        }

        public OpenInFolderAction(string path) => Path = path;

        public override void execute()
        {
            try
            {
                // Explorer's /select switch takes the item after the comma, and the quotes keep a
                // path with spaces together.
                Process.Start("explorer.exe", "/select,\"" + Path + "\"");
            }
            catch (Exception e)
            {
                Logging.LOG($"Failed to show {Path}: {e.Message}");
            }
        }

        protected override void save(Dictionary<string, object> values) => values["path"] = Path;

        protected override void load(Dictionary<string, object> values) => Path = getString(values, "path");
    }
}
