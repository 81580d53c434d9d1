/*
 * Shows the recognised text with two actions: Back hides this panel and shows the ExtractText view
 * beside it again, and Copy puts the text on the clipboard, logging any failure instead of
 * throwing.
 */
namespace RecognizeText
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ToolboxCommon;

    /// <summary>The recognised text, with Copy, and Back to the image.</summary>
    public partial class ResultPanel : UserControl
    {
        public ResultPanel()
        {
            InitializeComponent();
        }

        /// <summary>Hides the text and shows the image beside it again.</summary>
        public void goBack()
        {
            Visibility = Visibility.Collapsed;
            // Only a Panel parent is searched; with any other parent this panel just collapses.
            if (Parent is Panel panel)
            {
                foreach (UIElement child in panel.Children)
                {
                    // Every ExtractText sibling is made visible, not only the first.
                    if (child is ExtractText)
                        child.Visibility = Visibility.Visible;
                }
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            goBack();
        }

        private void btnCopyClip_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Win32Api.CloseClipboard();
                // Null text becomes an empty string, because SetText rejects null.
                Clipboard.SetText(decodedText.Text ?? string.Empty);
            }
            catch (Exception ex)
            {
                // Copy failures are only logged, so the click handler never throws.
                Logging.PTLog("Failed to copy the recognized text: {0}", ex.Message);
            }
        }
    }
}
