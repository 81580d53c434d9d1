/*
 * Persisted tool settings: the recognition language, whether to use high-quality language data,
 * and the window size. Each setting is a dependency property read and written through
 * ToolPreferences' GetValue and SetValue, with defaults of English, false and 556 by 450. The
 * window size is stored as a string and exposed as a Size, which falls back to the default when
 * the string cannot be parsed.
 */
namespace RecognizeText
{
    using System.Globalization;
    using System.Windows;
    using ToolboxCommon;

    [ToolNameAttribute("RecognizeText")]
    public class RecognizeTextPrefs : ToolPreferences
    {
        //Default window size
        private static Size _defaultWindowSize = new Size(556, 450);

        public RecognizeLanguage Language
        {
            get
            {
                return (RecognizeLanguage)GetValue(LanguageProp);
            }
            set
            {
                SetValue(LanguageProp, value);
            }
        }

        public bool UseHighQualityLanguage
        {
            get
            {
                return (bool)GetValue(UseHighQualityLanguageProp);
            }
            set
            {
                SetValue(UseHighQualityLanguageProp, value);
            }
        }

        public string WindowSizeStr
        {
            get
            {
                return GetValue(WindowSizeStrProp) as string;
            }
            set
            {
                SetValue(WindowSizeStrProp, value);
            }
        }

        public Size WindowSize
        {
            get
            {
                try
                {
                    // A stored "800,600" gives an 800 by 600 size; null or unreadable text throws
                    // and falls through to the default.
                    return Size.Parse(WindowSizeStr);
                }
                catch
                {
                    // Unable to parse Size, return default size
                }
                return _defaultWindowSize;
            }
            set
            {
                // Writes with the invariant culture, for example 556 by 450 becomes "556,450".
                WindowSizeStr = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        public static readonly DependencyProperty LanguageProp = DependencyProperty.Register(nameof(Language), typeof(RecognizeLanguage), typeof(RecognizeTextPrefs), new UIPropertyMetadata(RecognizeLanguage.English));

        public static readonly DependencyProperty UseHighQualityLanguageProp = DependencyProperty.Register(nameof(UseHighQualityLanguage), typeof(bool), typeof(RecognizeTextPrefs), new UIPropertyMetadata(false));

        public static readonly DependencyProperty WindowSizeStrProp = DependencyProperty.Register(nameof(WindowSizeStr), typeof(string), typeof(RecognizeTextPrefs),
            new PropertyMetadata(_defaultWindowSize.ToString()));
    }
}
