/*
 * Runs Tesseract OCR on a bitmap once the language's trained data is present. GetText stores the
 * image, clears the cancel flag and asks the shared LanguageDownloader for the data. The
 * downloader's completed event then queues recognition on a thread-pool thread, which raises
 * OnStartRecognizing and finally OnTextExtracted with the text, or with null if Tesseract threw.
 * Download progress and failure are passed on as OnDownloadChanged and OnDownloadFailed. Cancel
 * sets IsCancelled, stops the download and, on the UI thread, raises OnCancelled and shows the
 * preview panel. Cancel does not stop a recognition already running, so listeners check
 * IsCancelled.
 */
namespace RecognizeText
{
    using System;
    using System.Drawing;
    using System.Threading;
    using RecognizeText.Properties;
    using Tesseract;
    using ToolboxCommon;
    using ToolboxCommon.Controls;

    public class Recognizer
    {
        #region Private members

        /// <summary>
        /// Holds the image between GetText and the downloaded event; a later GetText replaces it.
        /// </summary>
        private Bitmap ImgSource;

        public LanguageDownloader LanguageDownloader;

        #endregion

        #region Actions

        public event Action<string> OnTextExtracted;
        public event Action<int, string> OnDownloadChanged;
        public event Action OnDownloadFailed;
        public event Action OnStartRecognizing;
        public event Action OnCancelled;

        #endregion

        #region Properties

        public bool IsCancelled { get; private set; }

        #endregion

        #region Constructor

        public Recognizer(LanguageDownloader languageDownloader)
        {
            LanguageDownloader = languageDownloader;
            // The downloader's events are subscribed once here and never removed.
            LanguageDownloader.OnDownloadProgressChanged += LanguageDownloader_OnDownloadProgressChanged;
            LanguageDownloader.OnLanguageTrainDataDownloaded += LanguageDownloader_OnLanguageTrainDataDownloaded;
            LanguageDownloader.OnLanguageTrainDataFailed += LanguageDownloader_OnLanguageTrainDataFailed;
        }

        #endregion

        #region Public Methods

        // Get localized language text from Settings
        public static string LocalizedLanguage
        {
            get
            {
                // Converts App.Prefs.Language, not LanguageDownloader.LanguageChosen, into its
                // display string.
                return new EnumToStringConverter<RecognizeLanguage>().Convert(App.Prefs.Language, typeof(RecognizeLanguage), null, null) as string;
            }
        }

        //Handle download failure
        private void LanguageDownloader_OnLanguageTrainDataFailed(string language, Exception errorException)
        {
            MsgBox.showModal(string.Format(Strings.errDownload, language), string.Empty,
                MsgBoxButton.OK, MsgBoxImage.Warning);

            // Only the exception message is logged, not the stack.
            Logging.PTLog($"An error occurred when attempting to download {App.Prefs.Language} language pack - {errorException.Message}");

            OnDownloadFailed?.Invoke();
        }

        // Handle download event
        void LanguageDownloader_OnDownloadProgressChanged(int progressValue, string language)
        {
            // Cancel if invoked
            if (IsCancelled)
            {
                // Each progress event after cancellation calls Cancel again and is not forwarded,
                // so OnCancelled can be raised more than once.
                Cancel();
                return;
            }

            OnDownloadChanged?.Invoke(progressValue, language);
        }

        // Public get text method - download the language data if missing, then recognize
        public void GetText(Bitmap imgsource)
        {
            // Reset so that a cancel from an earlier run does not block this one.
            IsCancelled = false;
            ImgSource = imgsource;

            // Download trained data
            LanguageDownloader.DownloadTrainedData();
        }

        // Cancel operation
        public void Cancel()
        {
            IsCancelled = true;
            // Sets the flag before stopping, so progress or completion events that still arrive
            // see the cancellation.
            LanguageDownloader.CancelDownload();
            // Trigger canceled event and show preview section on the UI thread (a download's
            // progress calls this from its own thread)
            Utils.execInDispatcher(() =>
            {
                OnCancelled?.Invoke();
                // Runs inside the dispatcher call because Cancel can be reached from a download
                // thread.
                App.MainWnd.showPanel(PanelTypes.Preview);
            });
        }

        // OCR processing
        private void LanguageDownloader_OnLanguageTrainDataDownloaded()
        {
            // Cancelled after the download could no longer be stopped
            if (IsCancelled)
                return;

            // Recognition runs on a pool thread, so OnStartRecognizing and OnTextExtracted are
            // raised off the UI thread.
            ThreadPool.QueueUserWorkItem(
                e =>
                {
                    OnStartRecognizing?.Invoke();
                    RecognizeText(ImgSource);
                });
        }

        // Actual text recognition
        private void RecognizeText(Bitmap imgsource)
        {
            string extractedText = null;
            // The mode is chosen from LanguageDownloader.LanguageChosen, the same language whose
            // code is passed to the engine.
            PageSegMode pageSegMode = determineLanguagePageSegMode(LanguageDownloader.LanguageChosen);

            // A new engine is built and disposed on every call. Inside this class the name
            // LanguageDownloader means the field, so global:: is needed to reach the type's static
            // GetLanguageCode.
            using (var engine = new TesseractEngine(LanguageDownloader.LanguagePath, global::RecognizeText.LanguageDownloader.GetLanguageCode(LanguageDownloader.LanguageChosen), EngineMode.Default))
            {
                try
                {
                    // The Pix and the page are both disposed right after the text is read.
                    using (var newContent = PixConverter.ToPix(imgsource))
                    {
                        using (var page = engine.Process(newContent, pageSegMode))
                            extractedText = extractedText + page.GetText();
                    }
                }
                catch (Exception ex)
                {
                    // The error is only logged; extractedText stays null and is still reported
                    // below.
                    Logging.PTLogExt("Tesseract failed to convert image to text - {0}", ex.Message);
                }
            }

            // Trigger recognized text event
            OnTextExtracted?.Invoke(extractedText);
        }

        // PageSegMode to achieve the best results
        private PageSegMode determineLanguagePageSegMode(RecognizeLanguage languageChosen)
        {
            // Vertical Chinese, Japanese and Korean use single-block vertical mode, for example
            // JapaneseVert gives SingleBlockVertText; every other language, such as English, gets
            // Auto.
            switch (languageChosen)
            {
                default:
                    return PageSegMode.Auto;
                case RecognizeLanguage.ChineseSimpleVert:
                case RecognizeLanguage.ChineseTraditionalVert:
                case RecognizeLanguage.JapaneseVert:
                case RecognizeLanguage.KoreanVert:
                    return PageSegMode.SingleBlockVertText;
            }
        }
        #endregion
    }
}
