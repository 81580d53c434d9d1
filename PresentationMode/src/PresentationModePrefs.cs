/*
 * Preferences for presentation mode, stored as WPF dependency properties: three switches for the
 * effects the mode turns on, and a duration choice. Each CLR property only reads and writes
 * through GetValue and SetValue, so bindings and stored values all meet in the registered
 * property.
 */
using System.Windows;
using StateCommon;
using ToolboxCommon;

namespace PresentationMode
{
	/// <summary>
	/// The effects presentation mode turns on (each restored at turn-off only where its own tool is
	/// not on) and how long the mode stays on.
	/// </summary>
	[ToolName("PresentationMode")]
	public class PresentationModePrefs : ToolPreferences
	{
		/// <summary>
		/// Each registered name must match the CLR property that wraps it. Every effect defaults to
		/// on, so a new user gets all three.
		/// </summary>
		public static readonly DependencyProperty HideDesktopProp =
			DependencyProperty.Register("HideDesktop", typeof(bool), typeof(PresentationModePrefs), new PropertyMetadata(true));
		public static readonly DependencyProperty DoNotDisturbProp =
			DependencyProperty.Register("DoNotDisturb", typeof(bool), typeof(PresentationModePrefs), new PropertyMetadata(true));
		public static readonly DependencyProperty DoNotSleepProp =
			DependencyProperty.Register("DoNotSleep", typeof(bool), typeof(PresentationModePrefs), new PropertyMetadata(true));
		/// <summary>
		/// Defaults to DurationOption.Permanent, so the mode stays on until it is turned off.
		/// </summary>
		public static readonly DependencyProperty PresentationDurationProp =
			DependencyProperty.Register("PresentationDuration", typeof(DurationOption), typeof(PresentationModePrefs), new PropertyMetadata(DurationOption.Permanent));

		public bool HideDesktop
		{
			get { return (bool)GetValue(HideDesktopProp); }
			set { SetValue(HideDesktopProp, value); }
		}

		public bool DoNotDisturb
		{
			get { return (bool)GetValue(DoNotDisturbProp); }
			set { SetValue(DoNotDisturbProp, value); }
		}

		public bool DoNotSleep
		{
			get { return (bool)GetValue(DoNotSleepProp); }
			set { SetValue(DoNotSleepProp, value); }
		}

		public DurationOption PresentationDuration
		{
			get { return (DurationOption)GetValue(PresentationDurationProp); }
			set { SetValue(PresentationDurationProp, value); }
		}
	}
}
