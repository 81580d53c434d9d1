namespace ToolboxCommon
{
    /// <summary>
    /// The web pages the tools open. The product's own addresses are not in the repository, so
    /// these point at the reserved example domain until the real ones are set here.
    /// </summary>
    public static class Links
    {
        public const string EnergySaverLearnMoreLink = "https://example.com/toolbox/energy-saver";
        public const string ElratixLogoUrl = "https://example.com/toolbox";
    }
}
