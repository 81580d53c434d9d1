/*
 * Opens Path with the program Windows has registered for it when a toast or one of its buttons is
 * clicked. The path is saved and restored under "path".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ToolboxCommon.Notifications
{
    /// <summary>Opens a file, folder or web address with its default program.</summary>
    public class OpenFileAction : BaseButtonAction
    {
        public string Path { get; private set; }

        /// <summary>
        /// Used by fromDictionary, which creates the action through Activator and then fills Path
        /// with load.
        /// </summary>
        OpenFileAction()
        {
        }

        public OpenFileAction(string path) => Path = path;

        public override void execute()
        {
            try
            {
                // With UseShellExecute a document, folder or URL opens in its associated program
                // rather than being run as an executable. A failure is only logged.
                Process.Start(new ProcessStartInfo(Path) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                Logging.LOG($"Failed to open {Path}: {e.Message}");
            }
        }

        protected override void save(Dictionary<string, object> values) => values["path"] = Path;

        protected override void load(Dictionary<string, object> values) => Path = getString(values, "path");
    }
}
