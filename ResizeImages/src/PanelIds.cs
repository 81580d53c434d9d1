using ToolboxCommon;

namespace ResizeImages
{
	/// <summary>The panels' ids as ints (what ToolMainWindow.getPanelIdByIndex returns).</summary>
	public static class PanelIds
	{
		public const int DropPanel = (int)PanelTypes.DropPanel;
		public const int AboutPanel = (int)PanelTypes.About;
	}
}
