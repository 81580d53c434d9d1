namespace ToolboxCommon
{
    /// <summary>Names shared by the toolbox's programs.</summary>
    public static class CommonDefines
    {
        /// <summary>Shared-memory map through which the recording tools tell one another that one is recording.</summary>
        public const string RECORDING_TOOLS_ID = "ElratixToolbox.RecordingTools";
    }
}
