namespace ToolboxCommon
{
    public partial class ToolboxApplication
    {
        /// <summary>Whether this launch belongs in the toolbox's recently used tools; a tool started by the system says no.</summary>
        protected virtual bool shouldAddToRecentList() => true;
    }
}
