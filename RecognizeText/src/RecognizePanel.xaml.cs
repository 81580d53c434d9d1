/*
 * Drives the recognition UI. When the extract panel asks for text, the panel checks whether
 * trained data for the chosen language exists. If it is missing, the user is asked to download it,
 * and then the image or its selection is passed to the Recognizer. Recognizer events drive two
 * ProgressWindows (one for download, one for recognition), re-enable the recognize button, and
 * show either the result or a warning. Handlers that touch controls go through
 * Utils.execInDispatcher, because the recognizer raises events from worker threads.
 */
namespace RecognizeText
{
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using ToolboxCommon;
    using ToolboxCommon.Controls;
    using RecognizeText.Properties;
    using System.Windows.Media.Imaging;
    using System.Windows.Controls.Primitives;

    public partial class RecognizePanel : UserControl
    {
        //Fields
        public ProgressWindow _downloadProgressWnd;

        /// <summary>
        /// A new recognition progress window is created on every start, so this field only refers
        /// to the latest one.
        /// </summary>
        public ProgressWindow _recognizeProgressWnd;
        // Private fields
        private LanguageDownloader _languageDownloader;

        private Recognizer _recognizer;

        public RecognizePanel()
        {
            InitializeComponent();

            // Initialize recognizer and language downloader
            _languageDownloader = new LanguageDownloader(App.Prefs.Language, App.Prefs.UseHighQualityLanguage);
            // The recognizer is given this same downloader, so changeQuality and the
            // language-change handler affect the instance it downloads with.
            _recognizer = new Recognizer(_languageDownloader);

            // The extract panel starts visible; it is swapped for the result panel once text
            // arrives.
            extractTextPanel.Visibility = Visibility.Visible;

            // Hook up recognizer events
            _recognizer.OnTextExtracted += Recognizer_OnTextExtracted;
            _recognizer.OnDownloadChanged += Recognizer_OnDownloadChanged;
            _recognizer.OnCancelled += Recognizer_OnCancelled;
            _recognizer.OnDownloadFailed += Recognizer_OnDownloadFailed;
            _recognizer.OnStartRecognizing += Recognizer_OnStartRecognizing;
        }

        public void changeQuality(bool useHighQuality)
        {
            // Changes the downloader that is shared with the recognizer.
            _languageDownloader.UseHighQuality = useHighQuality;
        }

        private void Recognizer_OnCancelled()
        {
            // This is reached through the dispatcher call inside Recognizer.Cancel, so it runs on
            // the UI thread.
            extractTextPanel.btnRecognizeTxt.IsEnabled = true;
        }

        // Handle language or internet failure
        private void Recognizer_OnDownloadFailed()
        {
            //Enable button
            extractTextPanel.btnRecognizeTxt.IsEnabled = true;
            // The download window may be null here, because it is only created when the user
            // accepted the download prompt.
            _downloadProgressWnd?.Close();
        }

        private void Recognizer_OnStartRecognizing()
        {
            Utils.execInDispatcher(() =>
            {
                // Clears any previous result before the new run shows its progress window.
                resultPanel.decodedText.Text = null;
                _recognizeProgressWnd = new ProgressWindow();
                _recognizeProgressWnd.Cancelled += _recognizeProgressWnd_OnCancelled;
                _recognizeProgressWnd.progressBar.Value = 0;

                // Recognition reports no percentage, so the bar stays indeterminate until the
                // window is closed.
                _recognizeProgressWnd.progressBar.IsIndeterminate = true;

                _recognizeProgressWnd.DownloadHeader = Strings.progressMsg;

                _recognizeProgressWnd.Show();
            });
        }

        private void _recognizeProgressWnd_OnCancelled()
        {
            _recognizer.Cancel();
        }

        private void Recognizer_OnDownloadChanged(int value, string language)
        {
            Utils.execInDispatcher(() =>
            {
                // The first progress report switches the bar from indeterminate to a real
                // percentage.
                _downloadProgressWnd.progressBar.IsIndeterminate = false;

                // Close popup when download is completed
                if (value >= 100)
                {
                    // At 100 or more the window is closed; the UpdateProgress call below still
                    // runs afterwards.
                    _downloadProgressWnd.Close();
                }

                _downloadProgressWnd.UpdateProgress(value, string.Format(Strings.downloadProgress, language, value));
            });
        }

        /// <summary>
        /// Returns true only when a bitmap was produced; any exception from reading or decoding the
        /// file becomes false.
        /// </summary>
        public bool LoadImage(string filename)
        {
            try
            {
                extractTextPanel.ImageText = Utils.FileToBitmapImage(filename);
                return extractTextPanel.ImageText != null;
            }
            catch
            {
                return false;
            }
        }

        private void Recognizer_OnTextExtracted(string textConverted)
        {
            Utils.execInDispatcher(() =>
            {
                // Enable button
                extractTextPanel.btnRecognizeTxt.IsEnabled = true;

                // Return nothing if cancelled
                if (_recognizer.IsCancelled)
                {
                    // A cancelled run leaves everything else alone, because Recognizer.Cancel has
                    // already switched the main window to the preview panel.
                    return;
                }

                // Close popup
                _downloadProgressWnd?.Close();
                // Both windows are closed, since the run may have opened either one.
                _recognizeProgressWnd?.Close();

                // If no text was recognized display MsgBox
                if (string.IsNullOrWhiteSpace(textConverted))
                {
                    // Empty or whitespace output, including null when Tesseract failed, shows a
                    // warning and keeps the result panel hidden.
                    MsgBox.showModal(Strings.errNotConverted, Strings.toolName, MsgBoxButton.OK,
                        MsgBoxImage.Warning);
                    return;
                }

                // Shows the text, enables copying, and swaps the extract panel for the result
                // panel.
                resultPanel.decodedText.Text = textConverted;
                resultPanel.btnCopyClip.IsEnabled = true;
                resultPanel.Visibility = Visibility.Visible;
                extractTextPanel.Visibility = Visibility.Collapsed;
            });
        }

        // Start recognizing
        private void extractTextPanel_OnExtracted()
        {
            Utils.execInDispatcher(() =>
            {
                // Check language trained data
                if (!_languageDownloader.DoesLanguageTrainedDataExist(App.Prefs.Language))
                {
                    // The name comes from the current preference, which is also the language
                    // checked just above.
                    string languageText = Recognizer.LocalizedLanguage;
                    // Ask the user to download the language data
                    var result = MsgBox.showModal(Strings.downloadLangQ,
                        string.Format(Strings.lbldownloadRequire, languageText),
                        MsgBoxButton.YesNo, MsgBoxImage.Question);

                    // Start the recognition process
                    if (result == MsgBoxResult.Yes)
                    {
                        // The window exists and is shown before recognition starts, so download
                        // progress events have something to update.
                        _downloadProgressWnd = new ProgressWindow();
                        _downloadProgressWnd.Cancelled += _downloadProgressWnd_OnCancelled;
                        _downloadProgressWnd.progressBar.IsIndeterminate = true;
                        _downloadProgressWnd.UpdateProgress(0, string.Format(Strings.initialDownloadMsg, languageText));
                        _downloadProgressWnd.Show();
                        // If the image could not be taken or converted, no download started, so
                        // the window is closed again.
                        if (!GetTextAndRecognize())
                        {
                            _downloadProgressWnd.Close();
                        }
                    }
                    else
                    {
                        // Declining the download re-enables the button so the user can try again.
                        extractTextPanel.btnRecognizeTxt.IsEnabled = true;
                    }
                }
                else
                {
                    //Language available
                    GetTextAndRecognize();
                }
            });
        }

        private void _downloadProgressWnd_OnCancelled()
        {
            Utils.execInDispatcher(() =>
            {
                extractTextPanel.btnRecognizeTxt.IsEnabled = true;
                // Stops the download; Recognizer.Cancel also returns the main window to the
                // preview panel.
                _recognizer.Cancel();
            });
        }

        private bool GetTextAndRecognize()
        {
            // A selection, when present, is recognized instead of the whole image.
            BitmapSource imgsource = extractTextPanel.HasSelection ? extractTextPanel.SelectedImageText : extractTextPanel.ImageText;
            if (imgsource != null)
            {
                try
                {
                    var imgBitmap = ImageEncoding.ConvertToBitmap(imgsource);
                    // GetText only starts the language download. Recognition and its result arrive
                    // later through events, so true means the run started, not that text was
                    // found.
                    _recognizer.GetText(imgBitmap);
                    return true;
                }
                catch
                {
                    //Enable button
                    extractTextPanel.btnRecognizeTxt.IsEnabled = true;
                    MsgBox.showModal(Strings.errNotConverted, Strings.toolName, MsgBoxButton.OK,
                        MsgBoxImage.Warning);
                    return false;
                }
            }
            //Enable button
            extractTextPanel.btnRecognizeTxt.IsEnabled = true;
            // The no-image case shows the same warning as a conversion failure.
            MsgBox.showModal(Strings.errNotConverted, Strings.toolName, MsgBoxButton.OK,
                MsgBoxImage.Warning);
            return false;
        }

        private void extractTextPanel_OnLanguageChanged()
        {
            // Copies the preference into the shared downloader, so the next run uses the new
            // language.
            _recognizer.LanguageDownloader.LanguageChosen = App.Prefs.Language;
        }
    }
}
