/*
 * Makes sure the trained data file for one recognition language is on disk, downloading it when it
 * is missing. The quality flag picks both the local folder and the download base, so the two sets
 * live side by side. DownloadTrainedData works on a pool thread and starts an asynchronous
 * WebClient download. Progress comes straight from the client's events, while the end result is
 * handed to the dispatcher and raised as downloaded, failed or cancelled. CancelDownload reaches
 * the same client through _webClient.
 */
namespace RecognizeText
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Net;
    using System.Threading;
    using ToolboxCommon;
    using ToolboxCommon.Controls;

    public class LanguageDownloader
    {
        public event Action OnLanguageTrainDataDownloaded;
        public event Action<string, Exception> OnLanguageTrainDataFailed;
        public event Action<int, string> OnDownloadProgressChanged;

        public event Action OnLanguageTrainDataCancelled;

        /// <summary>
        /// Public and writable: changing it after construction changes both LanguagePath and the
        /// download base for later calls.
        /// </summary>
        public bool UseHighQuality;

        // The download under way and the file it writes, so that it can be cancelled and its part removed.
        private WebClient _webClient;
        private string _downloadFile;

        private const string TESSERACT_BASE_URL = "http://download.toolbox.example/toolbox-win/text_recognition/";
        private const string TESSERACT_BASE_URL_HIGH = "http://download.toolbox.example/toolbox-win/text_recognition/high/";
        private const string LANG_FILES_EXT = ".traineddata";
        private const string ENG_LANG = "eng";

        public static readonly string LowQLanguagePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "DesktopToolbox",
            "Trained data");

        public static readonly string HighQLanguagePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "DesktopToolbox",
            "tessdata_best");

        public RecognizeLanguage LanguageChosen { get; set; }

        public string LanguagePath
        {
            get
            {
                if (!UseHighQuality)
                    return LowQLanguagePath;

                return HighQLanguagePath;
            }
        }

        private string TesseractURL
        {
            get
            {
                if (!UseHighQuality)
                    return TESSERACT_BASE_URL;

                return TESSERACT_BASE_URL_HIGH;
            }
        }

        public LanguageDownloader(RecognizeLanguage language, bool useHighQuality)
        {
            LanguageChosen = language;
            UseHighQuality = useHighQuality;
        }

        public void DownloadTrainedData()
        {
            // When the file is already there, OnLanguageTrainDataDownloaded is raised on the pool
            // thread itself, not through the dispatcher as it is after a download.
            ThreadPool.QueueUserWorkItem(e =>
            {
                if (DoesLanguageTrainedDataExist(LanguageChosen))
                {
                    OnLanguageTrainDataDownloaded?.Invoke();
                    return;
                }

                if (!Directory.Exists(LanguagePath))
                {
                    Directory.CreateDirectory(LanguagePath);
                }

                // Kept in _webClient so CancelDownload can reach it; the completion handler
                // disposes it and clears the field.
                WebClient wc = _webClient = new WebClient();
                {
                    // Example: German gives deu.traineddata, used both as the name appended to the
                    // base address and as the file written in LanguagePath.
                    var fname = GetLanguageCode(LanguageChosen) + LANG_FILES_EXT;
                    _downloadFile = Path.Combine(LanguagePath, fname);
                    wc.DownloadProgressChanged += wc_DownloadProgressChanged;
                    wc.DownloadFileCompleted += Wc_DownloadFileCompleted;
                    wc.DownloadFileAsync(new Uri(TesseractURL + fname), Path.Combine(LanguagePath, fname));
                }
            });
        }

        /// <summary>Stops the download under way; its part is removed when it has stopped.</summary>
        public void CancelDownload()
        {
            // Does nothing when no download is under way, since _webClient is null before the
            // start and after completion.
            _webClient?.CancelAsync();
        }

        private void Wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            _webClient = null;
            Utils.execInDispatcher(() =>
            {
                if (e.Cancelled)
                {
                    // The partial file is removed because a non-empty file would otherwise pass
                    // LanguagePackExistsAndValid and be taken as complete.
                    File.Delete(_downloadFile);
                    OnLanguageTrainDataCancelled?.Invoke();
                }
                else if (e.Error != null)
                {
                    OnLanguageTrainDataFailed?.Invoke(Recognizer.LocalizedLanguage, e.Error);
                }
                else
                {
                    OnLanguageTrainDataDownloaded?.Invoke();
                }
            });
        }

        void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Reports the client's percentage with the enum name of the language, not its
            // localized name.
            OnDownloadProgressChanged?.Invoke(e.ProgressPercentage, LanguageChosen.ToString());
        }

        /// <summary>
        /// Gives the same result as LanguagePackExistsAndValid for the given language, which need
        /// not be LanguageChosen.
        /// </summary>
        public bool DoesLanguageTrainedDataExist(RecognizeLanguage language)
        {
            return LanguagePackExistsAndValid(language);
        }


        /* Local language pack check */
        public bool LanguagePackExistsAndValid(RecognizeLanguage language)
        {
            var file = new FileInfo(System.IO.Path.Combine(LanguagePath, GetLanguageCode(language) + LANG_FILES_EXT));

            // Only existence and a length above zero are checked; an empty file counts as missing.
            return (file.Exists && (file.Length > 0));
        }

        /// <summary>
        /// Maps each language to the stem of its file name; English, and any value without a case,
        /// falls to the default.
        /// </summary>
        public static string GetLanguageCode(RecognizeLanguage language)
        {
            switch (language)
            {
                case RecognizeLanguage.ChineseSimple:
                    return "chi_sim";
                case RecognizeLanguage.ChineseTraditional:
                    return "chi_tra";
                case RecognizeLanguage.ChineseSimpleVert:
                    return "chi_sim_vert";
                case RecognizeLanguage.ChineseTraditionalVert:
                    return "chi_tra_vert";
                case RecognizeLanguage.Czech:
                    return "ces";
                case RecognizeLanguage.French:
                    return "fra";
                case RecognizeLanguage.German:
                    return "deu";
                case RecognizeLanguage.Italian:
                    return "ita";
                case RecognizeLanguage.Japanese:
                    return "jpn";
                case RecognizeLanguage.JapaneseVert:
                    return "jpn_vert";
                case RecognizeLanguage.Korean:
                    return "kor";
                case RecognizeLanguage.KoreanVert:
                    return "kor_vert";
                case RecognizeLanguage.Polish:
                    return "pol";
                case RecognizeLanguage.Portugeuse:
                    return "por";
                case RecognizeLanguage.Russian:
                    return "rus";
                case RecognizeLanguage.Spanish:
                    return "spa";
                default:
                    {
                        return ENG_LANG;
                    }
            }
        }
    }
}
