/*
 * Preferences shared by recording tools: the sound source, the quality and whether the cursor is
 * shown. Each is a dependency property with a CLR wrapper.
 */
using System.Windows;
using ToolboxCommon;

namespace RecordCommon
{
    /// <summary>A recording tool's preferences, kept under the tool's id.</summary>
    public class RecordPreferences : ToolPreferences
    {
        /// <summary>
        /// Registered with nameof, so each stored name always matches its wrapper. The defaults are
        /// no sound (RecordHelper.NoSoundId), Medium quality and a visible cursor.
        /// </summary>
        public static readonly DependencyProperty AudioSourceProp = DependencyProperty.Register(nameof(AudioSource), typeof(string), typeof(RecordPreferences), new PropertyMetadata(RecordHelper.NoSoundId));
        public static readonly DependencyProperty QualityProp = DependencyProperty.Register(nameof(Quality), typeof(RecordQuality), typeof(RecordPreferences), new PropertyMetadata(RecordQuality.Medium));
        public static readonly DependencyProperty ShowCursorProp = DependencyProperty.Register(nameof(ShowCursor), typeof(bool), typeof(RecordPreferences), new PropertyMetadata(true));

        /// <summary>
        /// The id is passed on to ToolPreferences; this class adds no other setup.
        /// </summary>
        public RecordPreferences(string toolId) : base(toolId)
        {
        }

        /// <summary>The <see cref="CaptureEndPoint.Id"/> of the sound source.</summary>
        public string AudioSource
        {
            get => (string)GetValue(AudioSourceProp);
            set => SetValue(AudioSourceProp, value);
        }

        public RecordQuality Quality
        {
            get => (RecordQuality)GetValue(QualityProp);
            set => SetValue(QualityProp, value);
        }

        public bool ShowCursor
        {
            get => (bool)GetValue(ShowCursorProp);
            set => SetValue(ShowCursorProp, value);
        }
    }
}
