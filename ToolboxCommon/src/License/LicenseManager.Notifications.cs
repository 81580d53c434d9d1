namespace ToolboxCommon.License
{
    public static partial class LicenseManager
    {
        /// <summary>
        /// Set by programs that only read the licence (SyreVex): <see cref="License"/> is read from disk
        /// on each use, so there is nothing to load early.
        /// </summary>
        public static bool LazyInitialize { get; set; }
    }
}
