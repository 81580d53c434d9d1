/*
 * Lets the user pick a text transform from a combo box grouped by section and shows the
 * transformed text. The constructor adds a disabled bold header for each SectionType, followed by
 * the indented TransformFunction entries of that section, then selects the entry for the saved
 * preference. Both a text edit and a new selection end in runTransform, which reads the transform
 * from App.Prefs rather than from the combo box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon;
using TransformText.Properties;

namespace TransformText
{
    /// <summary>
    /// The text to transform, the transform chosen from a list grouped by section, and the
    /// result, which follows every edit and every change of the transform.
    /// </summary>
    public partial class TransformPanel : UserControl
    {
        public TransformPanel()
        {
            InitializeComponent();

            foreach (SectionType section in Enum.GetValues(typeof(SectionType)))
            {
                cmbTransform.Items.Add(new ComboBoxItem { Content = Strings.ResourceManager.GetString("subsection" + section), IsEnabled = false, FontWeight = FontWeights.Bold });
                foreach (TransformFunction function in Enum.GetValues(typeof(TransformFunction)))
                {
                    if (function.getSection() == section)
                        cmbTransform.Items.Add(new ComboBoxItem { Content = EnumToStringConverter<TransformFunction>.toString(function), Tag = function, Padding = new Thickness(16, 2, 4, 2) });
                }
            }
            // First throws InvalidOperationException when no entry carries the saved
            // TransformAction.
            cmbTransform.SelectedItem = cmbTransform.Items.OfType<ComboBoxItem>().First(item => Equals(item.Tag, App.Prefs.TransformAction));
        }

        /// <summary>Replaces the text to transform, e.g. with the text just copied elsewhere.</summary>
        public void setText(string text) => txtTextToTransform.Text = text;

        private void runTransform() =>
            txtConvertedText.Text = App.Prefs.TransformAction.transform(txtTextToTransform.Text);

        private void onTextToTransformChanged(object sender, TextChangedEventArgs e) => runTransform();

        private void onTransformSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Headers carry no Tag and a cleared selection gives null, so neither of them changes
            // the saved transform.
            if ((cmbTransform.SelectedItem as ComboBoxItem)?.Tag is TransformFunction function)
            {
                App.Prefs.TransformAction = function;
                runTransform();
            }
        }

        private void onCopyClick(object sender, RoutedEventArgs e)
        {
            // An empty result leaves the clipboard as it was rather than clearing it.
            if (!string.IsNullOrEmpty(txtConvertedText.Text))
                Clipboard.SetText(txtConvertedText.Text);
        }
    }
}
