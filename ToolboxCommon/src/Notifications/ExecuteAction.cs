/*
 * Starts an executable when a toast or one of its buttons is clicked. FileName and Arguments
 * travel through save and load under "file" and "args", and execute resolves the path before
 * launching it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace ToolboxCommon.Notifications
{
    /// <summary>Starts a program with arguments; a bare file name is a program installed next to the tools.</summary>
    public class ExecuteAction : BaseButtonAction
    {
        public string FileName { get; private set; }

        public string Arguments { get; private set; }

        /// <summary>
        /// Used by fromDictionary, which creates the instance through Activator with nonpublic
        /// access and then calls load.
        /// </summary>
        ExecuteAction()
        {
        }

        public ExecuteAction(string exeFileName, string arguments)
        {
            FileName = exeFileName;
            Arguments = arguments;
        }

        /// <summary>
        /// A relative name is joined to the running program's base folder, e.g. "SyreVex.exe"
        /// becomes &lt;base folder&gt;\SyreVex.exe, while a rooted path is kept as it is.
        /// </summary>
        public string FullPath => Path.IsPathRooted(FileName) ? FileName : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);

        public override void execute()
        {
            try
            {
                // Started directly rather than through the shell, so FileName must be an
                // executable, and a null argument string becomes empty. A failure is only logged.
                Process.Start(new ProcessStartInfo(FullPath, Arguments ?? string.Empty) { UseShellExecute = false });
            }
            catch (Exception e)
            {
                Logging.LOG($"Failed to start {FileName} {Arguments}: {e.Message}");
            }
        }

        protected override void save(Dictionary<string, object> values)
        {
            values["file"] = FileName;
            values["args"] = Arguments;
        }

        protected override void load(Dictionary<string, object> values)
        {
            FileName = getString(values, "file");
            Arguments = getString(values, "args");
        }
    }
}
