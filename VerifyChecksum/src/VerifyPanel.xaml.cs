/*
 * Drives the verify panel. It shows the chosen file, the computed hash with a copy button and a
 * box for the expected hash, then turns their comparison into a match or mismatch verdict with
 * coloured borders. Outside code calls prepareUIForCalculations when a file is picked and
 * setResult when the hash arrives. The panel invokes OpenButtonPressed for the open button and
 * raises RecalculateHash when the algorithm selection changes. The placeholder texts set by
 * clearOldResult and prepareUIForCalculations also mark that no result exists yet, and the
 * comparison handler checks for them before it gives a verdict.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ToolboxCommon;
using ToolboxCommon.Communication;
using System.Windows.Media.Animation;

namespace VerifyChecksum
{
    public partial class VerifyPanel: UserControl
    {
        /// <summary>
        /// Both default to empty; CalculatedHash holds either a real digest or one of the two
        /// placeholder strings.
        /// </summary>
        public static readonly DependencyProperty CalculatedHashProp = DependencyProperty.Register(nameof(CalculatedHash), typeof(string), typeof(VerifyPanel),new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty CheckHashProp = DependencyProperty.Register(nameof(CheckHash), typeof(string), typeof(VerifyPanel),new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// A plain public delegate field rather than an event, so outside code assigns it directly.
        /// </summary>
        public Action OpenButtonPressed;
        public event Action<VerifyPanel> RecalculateHash;

        private static SolidColorBrush Green = new SolidColorBrush(Color.FromArgb(255, 122, 224, 78));
        private static SolidColorBrush Red = new SolidColorBrush(Color.FromArgb(255, 255, 0, 36));
        /// <summary>
        /// An alpha of 25 out of 255 makes this a faint grey, the neutral border used when no
        /// verdict is shown.
        /// </summary>
        private static SolidColorBrush LightGray = new SolidColorBrush(Color.FromArgb(25, 51, 51, 51));

        public string CalculatedHash
        {
            get => (string)GetValue(CalculatedHashProp);
            set => SetValue(CalculatedHashProp, value);
        }

        public string CheckHash
        {
            get => (string)GetValue(CheckHashProp);
            set => SetValue(CheckHashProp, value);
        }

        public string FullFileName { get; private set; }

        public VerifyPanel()
        {
            // The panel is its own binding source, and this is set before the markup is loaded.
            DataContext = this;
            InitializeComponent();
            // The panel starts with the placeholder text and with no copy button or progress
            // indicator.
            clearOldResult();
            _mainPanel.Visibility = Visibility.Visible;

            DataObject.AddPastingHandler(this._compareString, OnPaste);
        }

        // if the data we're pasting would exceed the size,
        // change the data, to trim to the right amount of space
        // keeping the data that will fit.
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            var pastedData = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
            // The helper receives the current text and the box's MaxLength so it can trim the
            // pasted text.
            pastedData = Utils.pasteSubstringOfText(_compareString.Text, pastedData, _compareString.MaxLength);
            // The built-in paste is canceled, and the trimmed text is appended to the end of the
            // box instead.
            e.CancelCommand();
            e.Handled = true;
            _compareString.Text += pastedData;
        }

        public void setResult(string res)
        {
            CalculatedHash = res;
            // The copy button appears only once a real result is in place.
            _copyBtn.Visibility = Visibility.Visible;
            _progress.Visibility = Visibility.Hidden;
        }

        public void prepareUIForCalculations(string fileName)
        {
            FullFileName = fileName;
            dropFileCanvas.FileIcon = Utils.extractIcon(fileName, true);
            dropFileCanvas.FileName = Utils.trimPath(dropFileCanvas.FileTextBlock, Path.GetFileName(fileName), dropFileCanvas.FileTextBlock.MaxWidth);
            dropFileCanvas.switchDropGridUI();

            // Clearing comes before the progress state, because clearOldResult hides the progress
            // indicator and resets the text.
            clearOldResult();
            _progress.Visibility = Visibility.Visible;
            CalculatedHash = Properties.Strings.progressString;
        }

        public void clearOldResult()
        {
            // This placeholder is one of the values that hashChangedEventHandler treats as no
            // result.
            CalculatedHash = Properties.Strings.uploadedFileChecksum;
            _copyBtn.Visibility = Visibility.Hidden;
            _progress.Visibility = Visibility.Hidden;
        }

        private void copyBtnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.showCopyAnimation();
                // A failure in either clipboard call is caught and logged, so the click handler
                // does not throw; the copy animation has already started by then.
                Win32Api.CloseClipboard();
                Clipboard.SetText(CalculatedHash);
            }
            catch (Exception exc)
            {
                Logging.PTLog("Failed to copy string {0} to clipboard: {1}", CalculatedHash, exc);
            }
        }

        private void showCopyAnimation()
        {
            _copiedPanel.Visibility = Visibility.Visible;

            // The three animations run in sequence on opacity: fade in over 0.1 s, hold at 1 for
            // 0.2 s, fade out over 1.2 s, then hide the panel, about 1.5 s in total.
            DoubleAnimation fadeIn = new DoubleAnimation(1, TimeSpan.FromSeconds(0.1));
            DoubleAnimation fix = new DoubleAnimation(1, TimeSpan.FromSeconds(0.2));
            DoubleAnimation fadeOut = new DoubleAnimation(0, TimeSpan.FromSeconds(1.2));

            fadeIn.Completed += (s, e) =>
            {
                _copiedPanel.BeginAnimation(Grid.OpacityProperty, fix);
            };

            fix.Completed += (s, e) =>
            {
                _copiedPanel.BeginAnimation(Grid.OpacityProperty, fadeOut);
            };

            fadeOut.Completed += (s, e) =>
            {
                _copiedPanel.Visibility = Visibility.Hidden;
            };

            _copiedPanel.BeginAnimation(Grid.OpacityProperty, fadeIn);
        }

        void comboBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            switch (e.Key)
            {
                // Return and Space open the drop-down from the keyboard; no key is marked handled,
                // so default handling still runs.
                case System.Windows.Input.Key.Return:
                case System.Windows.Input.Key.Space:
                    comboBox.IsDropDownOpen = true;
                    break;
            }
        }

        private void dropFileCanvas_ButtonClick() => OpenButtonPressed?.Invoke();

        private void hashChangedEventHandler(object sender, RoutedEventArgs e)
        {
            if(_compareString.Text != "") // if there is something typed in compare string
            {   
                _compareBackGrd.Visibility = Visibility.Hidden;
            }
            else
            {
                
                 _compareRect.BorderBrush = LightGray;
                _compareBackGrd.Visibility = Visibility.Visible;
            }

            // No verdict is shown while either side is empty or while the result still shows the
            // "no file yet" placeholder or the progress text.
            if((CalculatedHash != "") && (_compareString.Text != "") && (CalculatedHash != Properties.Strings.uploadedFileChecksum) && (CalculatedHash != Properties.Strings.progressString) && (_compareString.Text != Properties.Strings.compareTxt))
            {
                // The check is an exact, case-sensitive equality, and the computed hash is
                // lowercase hex, so an expected value typed as "AB12" does not match "ab12".
                if(CalculatedHash == _compareString.Text)
                {
                    // The match text uses a darker green than the Green border brush.
                    _match.Foreground = new SolidColorBrush(Color.FromArgb(255, 87, 176, 48));
                    _match.Text = Properties.Strings.match;
                    _resultRect.BorderBrush = Green;
                    _compareRect.BorderBrush = Green;
                }
                else
                {
                    _match.Text = Properties.Strings.doesntMatch;                
                    _match.Foreground = Red;
                    _compareRect.BorderBrush = Red;
                    // On a mismatch only the compare box turns red; the result box goes back to
                    // grey.
                    _resultRect.BorderBrush = LightGray;
                }
                _match.Visibility = Visibility.Visible;
            }
            else
            {
                // Without a verdict neither box keeps a verdict's colour.
                _resultRect.BorderBrush = _compareRect.BorderBrush = LightGray;
                _match.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Raised on every selection change, with this panel as the argument.
        /// </summary>
        private void hash_SelectionChanged(object sender, RoutedEventArgs e) => RecalculateHash?.Invoke(this);
    }

    /// <summary>
    /// These are concrete non-generic subclasses that fix the enum-to-string converter and markup
    /// extension to ChecksumType, so markup can refer to them by name.
    /// </summary>
    public sealed class ChecksumToStringConverter : EnumToStringConverter<ChecksumType> { }
    public sealed class ChecksumEnumExtension : EnumToStringExtension<ChecksumType> { }
}
