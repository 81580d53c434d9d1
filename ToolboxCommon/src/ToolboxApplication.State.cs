using System;
using System.Linq;

namespace ToolboxCommon
{
    public partial class ToolboxApplication
    {
        /// <summary>The argument of the launch at login that brings back a mode that was on when the user left.</summary>
        public const string RestoreArgument = "--restore";

        /// <summary>This run was started at login to restore the tool's mode.</summary>
        protected bool isRestoreRestart => Environment.GetCommandLineArgs().Contains(RestoreArgument);
    }
}
