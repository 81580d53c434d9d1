/*
 * Code-behind for the tool's preferences panel; the constructor only loads its XAML-defined
 * controls.
 */
using System.Windows.Controls;
using ToolboxCommon;

namespace Launch
{

	/// <summary>
	/// Interaction logic for PrefPanel.xaml
	/// </summary>
	public partial class PrefPanel : ToolPrefsPanel
	{

		//-------
		// Constructor
		//-------

		public PrefPanel()
		{
			this.InitializeComponent();
		}

	}
}
