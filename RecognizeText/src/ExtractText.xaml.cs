/*
 * Hosts an ImageSelector inside the control and exposes its image, whether a narrower area is
 * picked, and the cropped part. The Recognize button and the language box only raise events. The
 * owner reads SelectedImageText or ImageText when OnExtracted fires, and the chosen language is
 * already written into App.Prefs before OnLanguageChanged is raised.
 */
namespace RecognizeText
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using ToolboxCommon;

    /// <summary>The image with its selection, the language and the Recognize button.</summary>
    public partial class ExtractText : UserControl
    {
        private readonly ImageSelector _selector = new ImageSelector();

        public event Action OnExtracted;
        public event Action OnLanguageChanged;

        public ExtractText()
        {
            // Added before InitializeComponent, so the converter is already in Resources while the
            // markup loads.
            Resources.Add("languageConverter", new EnumToStringConverter<RecognizeLanguage>());
            InitializeComponent();
            imageHost.Child = _selector;
            cmbLanguage.ItemsSource = Enum.GetValues(typeof(RecognizeLanguage));
            cmbLanguage.SelectedItem = App.Prefs.Language;
        }

        public BitmapSource ImageText
        {
            get => _selector.Source;
            set => _selector.Source = value;
        }

        public bool HasSelection => _selector.HasSelection;

        public BitmapSource SelectedImageText => _selector.SelectedImage;

        private void btnRecognizeTxt_Click(object sender, RoutedEventArgs e)
        {
            // Disabled before the event is raised, so repeated clicks start only one recognition;
            // nothing in this control enables it again.
            btnRecognizeTxt.IsEnabled = false;
            OnExtracted?.Invoke();
        }

        private void cmbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbLanguage.SelectedItem is RecognizeLanguage language)
            {
                App.Prefs.Language = language;
                OnLanguageChanged?.Invoke();
            }
        }
    }
}
