/*
 * Sets up the tool's preferences panel and prepares its save-location combo box.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

using ToolboxCommon;

namespace EncryptFiles
{
	/// <summary>
	/// Interaction logic for PrefPanel.xaml
	/// </summary>
	public partial class PrefPanel : ToolPrefsPanel
	{
		public PrefPanel()
		{
			InitializeComponent();
			saveComboPanel.prepareComboBox();
		}
	}
}
