namespace ToolboxCommon
{
    /// <summary>Web addresses the tools open (smallest version; H4 owns this file).</summary>
    public static class Links
    {
        public const string ElratixLogoUrl = "https://www.elratix.com";
    }
}
