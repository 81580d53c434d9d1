/*
 * Code-behind for the panel that shows the last picked color. It formats App.Prefs.ChosenColor
 * into ColourDesc in the chosen format and into ColourBackground as hex, and it recomputes both
 * when the format selection changes or the panel becomes visible. The start button hands off to
 * App.MainWnd.pick, and the copy button puts the hex text on the clipboard.
 */
using System.Windows.Input;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;
using System.Windows.Media;

namespace MeasureColor
{
    public partial class ColorPanel : UserControl
    {
        public static readonly DependencyProperty ColourDescProp = DependencyProperty.Register("ColourDesc", typeof(string), typeof(ColorPanel), new UIPropertyMetadata(""));
        public string ColourDesc
        {
            get => (string)GetValue(ColourDescProp);
            set => SetValue(ColourDescProp, value);
        }

        public static readonly DependencyProperty ColourBackgroundProp = DependencyProperty.Register("ColourBackground", typeof(string), typeof(ColorPanel), new UIPropertyMetadata(""));
        public string ColourBackground
        {
            get => (string)GetValue(ColourBackgroundProp);
            set => SetValue(ColourBackgroundProp, value);
        }

        public ColorPanel()
        {
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this control's own properties from the start.
            DataContext = this;
            InitializeComponent();
            _mainPanel.Visibility = Visibility.Visible; 
        }

        void btnStart_Click(object sender, RoutedEventArgs e)
        {
            App.MainWnd.pick();
        }

        void comboBox_KeyDown(object sender, KeyEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;

            // Lets the keyboard open the format list with Enter or Space.
            if (e.Key == Key.Enter || e.Key == Key.Space)
                comboBox.IsDropDownOpen = true;
        }

        void format_SelectionChanged(object sender, RoutedEventArgs e)
        {
            modifyColour();
        }

        private void copyBtnClick(object sender, RoutedEventArgs e)
        {
            // This copies the hex string, not ColourDesc, whatever format is selected.
            ColorEngine.copyToClipboard(ColourBackground);
        }

        private void _this_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Recomputing on show picks up a color chosen while the panel was hidden.
            if (IsVisible)
                modifyColour();
        }

        private void modifyColour()
        {
            ColourDesc = ColorEngine.colorTransformer(App.Prefs.ChosenColor, App.Prefs.Format);
            ColourBackground = ColorEngine.colorTransformer(App.Prefs.ChosenColor, ColorFormat.HEX);
        }
    }
};
