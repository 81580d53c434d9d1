using System.Windows;
using System.Windows.Controls;
using StateCommon;
using ToolboxCommon;

namespace PresentationMode
{
	/// <summary>
	/// The effects presentation mode turns on and its duration; a duration the user picks counts
	/// from now (App.ScheduleTurningOffIfNeeded).
	/// </summary>
	public partial class PrefPanel : ToolPrefsPanel
	{
		public PrefPanel()
		{
			InitializeComponent();
		}

		private void cmbDuration_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The binding's first selection, while the panel is made, is not the user's.
			if (IsLoaded)
				((App)Application.Current).ScheduleTurningOffIfNeeded();
		}
	}

	public sealed class DurationToStringConverter : EnumToStringConverter<DurationOption> { }
	public sealed class DurationEnumExtension : EnumToStringExtension<DurationOption> { }
}
