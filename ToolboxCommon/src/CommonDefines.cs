namespace ToolboxCommon
{
    /// <summary>Names shared by the toolbox's programs.</summary>
    public static class CommonDefines
    {
        /// <summary>HKLM key the toolbox installer writes.</summary>
        public const string ToolsRegPath = "Software\\Elratix\\Elratix Toolbox\\Tools";

        /// <summary>Value under <see cref="ToolsRegPath"/> holding the campaign the toolbox was installed from.</summary>
        public const string UrlRefKeyName = "UrlRef";

        /// <summary>Shared-memory map through which the recording tools tell one another that one is recording.</summary>
        public const string RECORDING_TOOLS_ID = "ElratixToolbox.RecordingTools";
    }
}
