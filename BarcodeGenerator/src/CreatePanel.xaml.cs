/*
 * Lets the user type or paste text, checks it against the rules of the encoding type chosen in
 * App.Prefs, and renders a ZXing barcode preview sized from the image's host element and the
 * screen DPI. Key, paste and type-change events lead to generateBarcode. That method clears the
 * error state and runs CheckIfValidBarcode, where markError reports a failure and clears the
 * preview. On success it writes the image, enables the buttons and records the type in Generated.
 * Copy, save, the context menu and drag-out each build a larger image from the current text
 * through GenerateFullBarcode instead of reusing the preview.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ZXing;
using ZXing.Common;
using ToolboxCommon;

using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Input;
using Microsoft.Win32;
using System.Linq;
using BarcodeGenerator.Properties;
using Brushes = System.Windows.Media.Brushes;

namespace BarcodeGenerator
{
    public partial class CreatePanel : UserControl
    {
        /// <summary>
        /// Fraction of the host size used for linear barcodes and for the preview image control.
        /// For example, a 400 × 200 host gives 280 × 140.
        /// </summary>
        const double SCALING_FACTOR = 0.7;

        public CreatePanel()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against the panel itself.
            DataContext = this;
            // The help text stays on screen until something is rendered or an error replaces it.
            errMsg.Text = Strings.imgBarcodeDesc;
            // Pastes go through OnPaste instead of the default paste command.
            DataObject.AddPastingHandler(_txtToEncode, OnPaste);
        }

        /// <summary>
        /// Raised with the previous text-box height minus the new one, so a growing box gives a
        /// negative value.
        /// </summary>
        public event Action<double> OnTextSizeChanged;

        /// <summary>
        /// Type of the last successful render by generateBarcode. It stays null until the first
        /// success.
        /// </summary>
        public EncodedTypes? Generated = null;

        /// <summary>
        /// Used only by GenerateFullBarcode, which resets its format and options on every call. The
        /// preview builds its own writer.
        /// </summary>
        private BarcodeWriter _barcodeWriter = new BarcodeWriter();

        /// <summary>
        /// Fills the barcodeFileName resource with the current type and the current UTC file time,
        /// so each moment gives a different name. Used for the save dialog and for the drag temp
        /// file.
        /// </summary>
        private string generateFileName() =>
            string.Format(Strings.barcodeFileName, App.Prefs.CurrentType, DateTime.Now.ToFileTimeUtc().ToString());

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // The clipboard text is trimmed by Utils.pasteSubstringOfText against the current text
            // and MaxLength.
            string pasteText = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
            pasteText = Utils.pasteSubstringOfText(_txtToEncode.Text, pasteText, _txtToEncode.MaxLength);

            // The default paste is cancelled. The trimmed text is appended at the end of the box,
            // not at the caret, and the preview is regenerated.
            e.CancelCommand();
            e.Handled = true;

            if (pasteText.Length > 0)
            {
                _txtToEncode.Text += pasteText;
                generateBarcode();
            }
        }

        /// <summary>
        /// Handles both PreviewKeyDown and PreviewKeyUp. On key down, Text still holds the value
        /// from before the key, so the key-up pass renders the updated text. &amp;&amp; binds
        /// tighter than ||, so the grid is disabled either for Back/Delete on empty text or
        /// when the text is past MaxLength (0 is no limit); text at MaxLength is rendered.
        /// </summary>
        private void onTxtToEncodeKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Back || e.Key == Key.Delete) && string.IsNullOrEmpty(_txtToEncode.Text) ||
                _txtToEncode.MaxLength > 0 && _txtToEncode.Text.Length > _txtToEncode.MaxLength)
            {
                btnGrid.IsEnabled = false;
                return;
            }
            generateBarcode();
        }

        private void cmbEncoderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the type re-renders only when there is text, so an empty box keeps its help
            // message.
            if (!string.IsNullOrEmpty(_txtToEncode.Text))
            {
                generateBarcode();
            }
        }

        private BitmapSource GenerateFullBarcode(string text = null)
        {
            // The cast maps by numeric value, so each EncodedTypes member must have the same value
            // as its ZXing BarcodeFormat counterpart.
            _barcodeWriter.Format = (BarcodeFormat)App.Prefs.CurrentType;
            int height = (int)(imageBarcodeEncoder.Parent as FrameworkElement).ActualHeight;
            int width = (int)(imageBarcodeEncoder.Parent as FrameworkElement).ActualWidth;

            _barcodeWriter.Options = new EncodingOptions();
            _barcodeWriter.Options.Hints.Add(EncodeHintType.CHARACTER_SET, "utf-8");
            // Screen DPI is read from a non-public static SystemParameters property and divided by
            // 96 to turn device-independent units into pixels. At 144 DPI the factor is 1.5, so a
            // 400-unit host becomes 600 pixels.
            var dpi = Convert.ToDouble(typeof(SystemParameters).GetProperty("DpiX", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .GetValue(null, null)) / 96.0;

            int realWidth = (int)(width * dpi);
            int realHeight = (int)(height * dpi);

            switch (App.Prefs.CurrentType)
            {
                case EncodedTypes.AZTEC:
                case EncodedTypes.DATA_MATRIX:
                case EncodedTypes.QR_CODE:
                    // Square codes get double resolution on the smaller side: a 300 × 200 host at
                    // factor 1 yields 400 × 400 pixels.
                    _barcodeWriter.Options.Height = _barcodeWriter.Options.Width = Math.Min(realHeight * 2, realWidth * 2);
                    break;
                case EncodedTypes.CODABAR:
                case EncodedTypes.CODE_39:
                case EncodedTypes.CODE_93:
                case EncodedTypes.CODE_128:
                case EncodedTypes.EAN_8:
                case EncodedTypes.EAN_13:
                case EncodedTypes.ITF:
                case EncodedTypes.UPC_A:
                case EncodedTypes.MSI:
                case EncodedTypes.PLESSEY:
                {
                    // Linear codes use 0.7 of the host in pixels, the same proportion as the
                    // preview.
                    _barcodeWriter.Options.Height = (int)(realHeight * SCALING_FACTOR);
                    _barcodeWriter.Options.Width = (int)(realWidth * SCALING_FACTOR);
                    break;
                }
                default:
                    // Other types, PDF_417 included, get twice the host size in each dimension.
                    _barcodeWriter.Options.Height = realHeight * 2;
                    _barcodeWriter.Options.Width = realWidth * 2;
                    break;
            }

            // Every caller passes the current text. With null, the text box is read directly.
            return ImageEncoding.BitmapToImageSource(text == null ? _barcodeWriter.Write(_txtToEncode.Text) : _barcodeWriter.Write(text));
        }

        /// <summary>
        /// UTF-8 uses one byte per character only for U+0000 to U+007F, so any other character
        /// makes the byte count exceed the length. For example, "é" is one char but two bytes.
        /// </summary>
        bool HasNonASCIIChars(string str) => !(System.Text.Encoding.UTF8.GetByteCount(str) == str.Length);

        /// <summary>
        /// Tests the last digit as a weighted mod-10 check digit over all the digits before it.
        /// </summary>
        static bool IsValidEan(string eanBarcode, int length)
        {
            if (eanBarcode.Length != length)
            {
                return false;
            }
            // Each character is parsed on its own. CheckIfValidBarcode has already required digits
            // for every type that calls this.
            var barcodeDigits = eanBarcode.Select(c => int.Parse(c.ToString(System.Globalization.CultureInfo.InvariantCulture))).ToArray();
            // Weights alternate from the left. They start at 3 for even total lengths (EAN_8 with
            // 8, UPC_A with 12) and at 1 for odd ones (EAN_13).
            var oddMultiplier = length % 2 == 0 ? 3 : 1;
            var evenMultiplier = oddMultiplier == 3 ? 1 : 3;
            var productSum =
                barcodeDigits.Take(length - 1)
                             .Select((c, ci) => c * ((ci % 2 == 0) ? oddMultiplier : evenMultiplier))
                             .Sum();
            // For "12345670": 1·3 + 2 + 3·3 + 4 + 5·3 + 6 + 7·3 = 60, so the expected digit is (10
            // − 0) % 10 = 0, which matches the last digit.
            var expectedCheckDigit = (10 - (productSum % 10)) % 10;
            var actualCheckDigit = barcodeDigits.Last();
            return actualCheckDigit == expectedCheckDigit;
        }

        /// <summary>
        /// Runs the rules for the current type in order and stops at the first failure, which
        /// markError reports. Returns true when the text may be written. Types not named in any
        /// rule, such as QR_CODE, pass every check.
        /// </summary>
        private bool CheckIfValidBarcode()
        {          
            EncodedTypes encoder = App.Prefs.CurrentType;
            // Character limit shared by the Code 39/93/128 rules and the ITF rule.
            const int MAX_CODE_LENGTH = 80;
            
            //CODE 39, CODE 93 & CODE 128 tests   
            if (((encoder == EncodedTypes.CODE_39) || (encoder == EncodedTypes.CODE_93) || (encoder == EncodedTypes.CODE_128)) && _txtToEncode.Text.Length > MAX_CODE_LENGTH)
            {
                markError(Strings.descErrCodeLength);
                return false;
            }
            else if ((encoder == EncodedTypes.CODE_39 || encoder == EncodedTypes.CODE_93 || encoder == EncodedTypes.CODE_128) && HasNonASCIIChars(_txtToEncode.Text))
            {
                markError(Strings.descErrAsciiChars);
                return false;
            }

            // Data Matrix text must also be plain ASCII here.
            if ((encoder == EncodedTypes.CODE_128 || encoder == EncodedTypes.DATA_MATRIX) && HasNonASCIIChars(_txtToEncode.Text))
            {
                markError(Strings.descErrAsciiChars);
                return false;
            }
            
            //Only digits (encoder.VALUE in range [0, 9])
            if (encoder == EncodedTypes.EAN_8 ||
                encoder == EncodedTypes.EAN_13 ||
                encoder == EncodedTypes.ITF ||
                encoder == EncodedTypes.UPC_A ||
                encoder == EncodedTypes.PLESSEY ||
                encoder == EncodedTypes.CODABAR)
            {
                // All is true for empty text, so empty input passes this rule. This rule runs
                // before the length checks, so IsValidEan only ever parses digits.
                if (!_txtToEncode.Text.All(Char.IsDigit))
                {
                    markError(Strings.descErrOnlyDigts);
                    return false;
                }
            }

            //Check if digits length corresponds to the encoder
            int barcodeLength = 0;
            // Only EAN_8, EAN_13 and UPC_A have fixed lengths. Other types leave barcodeLength at
            // 0 and skip the block below.
            switch (encoder)
            {
                case EncodedTypes.EAN_8:
                    barcodeLength = 8;
                    break;
                case EncodedTypes.EAN_13:
                    barcodeLength = 13;
                    break;
                case EncodedTypes.UPC_A:
                    barcodeLength = 12;
                    break;
            }
            
            if (barcodeLength > 0)
            {
                // At full length the check digit is included and must match. One digit short is
                // accepted with no checksum test here. Any other length is an error naming both
                // lengths, for example "7" and "8" for EAN_8.
                if (_txtToEncode.Text.Length == barcodeLength)
                {
                    if (!IsValidEan(_txtToEncode.Text, barcodeLength))
                    {
                        markError(Strings.descErrInvalidChecksum);
                        return false;
                    }
                }
                else if (_txtToEncode.Text.Length != (barcodeLength - 1))
                {
                    markError(string.Format(Strings.descErrDigitsLength, barcodeLength - 1, barcodeLength));
                    return false;
                }
            }

            //The length of the ITF data must not exceed 80 characters
            if (encoder == EncodedTypes.ITF && _txtToEncode.Text.Length > MAX_CODE_LENGTH)
            {
                markError(Strings.descErrCodeLength);
                return false;
            }

            //Even length only for ITF
            if (encoder == EncodedTypes.ITF && _txtToEncode.Text.Length % 2 == 1)
            {
                markError(Strings.descErrEvenLength);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Shows the message in red, flags the text box through ContainsUserTextError and clears
        /// the preview. generateBarcode resets the flag and the message on its next call.
        /// </summary>
        private void markError(string errorMsg)
        {
            errMsg.Text = errorMsg;
            CustomProperties.SetContainsUserTextError(_txtToEncode, true);
            errMsg.Foreground = Brushes.Red;
            imageBarcodeEncoder.Source = null;
        }

        /// <summary>
        /// Renders the preview from the current text, or from text when given. A validation failure
        /// disables copy and save and returns before writing. Any exception while writing shows the
        /// generic message, logs it and disables both buttons. btnGrid is enabled only after a
        /// successful write.
        /// </summary>
        private void generateBarcode(string text = null)
        {
            try
            {
                // The error state from the previous attempt is cleared first, so text that is now
                // valid shows no stale message.
                errMsg.Text = string.Empty;
                CustomProperties.SetContainsUserTextError(_txtToEncode, false);
                
                if (!CheckIfValidBarcode())
                {
                    btnCopyClip.IsEnabled = btnSave.IsEnabled = false;
                    return;
                }
                btnCopyClip.IsEnabled = btnSave.IsEnabled = true;

                // A fresh writer for each preview keeps its size options apart from the full-size
                // writer used by GenerateFullBarcode.
                var writer = new BarcodeWriter();
                writer.Format = (BarcodeFormat)App.Prefs.CurrentType;
                int height = (int)(imageBarcodeEncoder.Parent as FrameworkElement).ActualHeight;
                int width = (int)(imageBarcodeEncoder.Parent as FrameworkElement).ActualWidth;

                writer.Options = new EncodingOptions();
                writer.Options.Hints.Add(EncodeHintType.CHARACTER_SET, "utf-8");
                var dpi = Convert.ToDouble(typeof(SystemParameters).GetProperty("DpiX", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                    .GetValue(null, null)) / 96.0;

                int realWidth = (int)(width * dpi);
                int realHeight = (int)(height * dpi);

                Bitmap img;

                switch (App.Prefs.CurrentType)
                {
                    case EncodedTypes.AZTEC:
                    case EncodedTypes.DATA_MATRIX:
                    case EncodedTypes.QR_CODE:
                        // Square codes use the smaller pixel side: 300 × 200 at factor 1 gives 200
                        // × 200. The image control is then set to 0.7 of the host in
                        // device-independent units.
                        var side = Math.Min(realHeight, realWidth);
                        writer.Options.Height = side;
                        writer.Options.Width = side;
                        imageBarcodeEncoder.Height = (int)(height * SCALING_FACTOR);
                        imageBarcodeEncoder.Width = (int)(width * SCALING_FACTOR);
                        break;

                    case EncodedTypes.CODABAR:
                    case EncodedTypes.CODE_39:
                    case EncodedTypes.CODE_93:
                    case EncodedTypes.CODE_128:
                    case EncodedTypes.EAN_8:
                    case EncodedTypes.EAN_13:
                    case EncodedTypes.ITF:
                    case EncodedTypes.UPC_A:
                    case EncodedTypes.MSI:
                    case EncodedTypes.PLESSEY:
                    {
                        writer.Options.Height = (int)(realHeight * SCALING_FACTOR);
                        writer.Options.Width = (int)(realWidth * SCALING_FACTOR);
                        imageBarcodeEncoder.Height = (int)(height * SCALING_FACTOR);
                        imageBarcodeEncoder.Width = (int)(width * SCALING_FACTOR);
                        break;
                    }
                    case EncodedTypes.PDF_417:
                        // PDF417 uses the full pixel width and 0.7 of the height, and leaves the
                        // image control's size as it was.
                        writer.Options.Width = realWidth;
                        writer.Options.Height = (int)(realHeight * SCALING_FACTOR);
                        break;

                    default:
                        writer.Options.Height = realHeight;
                        writer.Options.Width = realWidth;
                        break;
                }

                img = text == null ? writer.Write(_txtToEncode.Text) : writer.Write(text);
                imageBarcodeEncoder.Source = ImageEncoding.BitmapToImageSource(img);
                btnGrid.IsEnabled = true;
                // Generated records the type only after the bitmap is shown.
                Generated = App.Prefs.CurrentType;
            }
            catch (Exception e)
            {
                errMsg.Text = Strings.errGenericMsg;
                errMsg.Foreground = Brushes.Red;
                imageBarcodeEncoder.Source = null;
                Logging.PTLogExt("Barcode could not be generated: ", e.Message);
                btnCopyClip.IsEnabled = btnSave.IsEnabled = false;
            }
        }

        private void onTxtToEncodeChanged(object sender, TextChangedEventArgs e)
        {
            // Empty or whitespace-only text restores the help message in black and clears the
            // preview. This handler never renders; rendering comes from the key, paste and
            // type-change handlers.
            if (string.IsNullOrWhiteSpace(_txtToEncode.Text))
            {
                errMsg.Text = Strings.imgBarcodeDesc;
                errMsg.Foreground = Brushes.Black;
                imageBarcodeEncoder.Source = null;
                return;
            }
            // TextChange when typing single character: AddedLength = 1 etc; AddedLength > 1 when pasting
            else
            {
                if (e.Changes.Any(x => x.AddedLength > 1))
                {
                    // Multi-character insertions scroll the box to the line that holds the caret.
                    int line = _txtToEncode.GetLineIndexFromCharacterIndex(_txtToEncode.CaretIndex);
                    _txtToEncode.ScrollToLine(line);
                }
            }

            // Panel height changes by one unit per character: adding 5 characters and removing 2
            // raises Height by 3. Whitespace-only text returns above, so no height change happens
            // then.
            foreach (var change in e.Changes)
            {
                this.Height += change.AddedLength;
                this.Height -= change.RemovedLength;
            }
        }

        public void saveImageToFile(string filePath, BitmapSource imageToSave)
        {
            // Writes a single PNG frame, creating the file or overwriting it.
            using (var fileStream = new FileStream(filePath, FileMode.Create))
            {
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(imageToSave));
                encoder.Save(fileStream);
            }
        }


        private void onSaveBtnClick(object sender, RoutedEventArgs e)
        {
            saveTo();
        }

        private void saveTo()
        {            
            // The full-size image is built before the dialog opens. It is written only when the
            // user confirms and the chosen name ends in .png in any letter case. The action is
            // logged whether or not a file was written.
            BitmapSource imageToSave = GenerateFullBarcode(_txtToEncode.Text);
            var sfd = new SaveFileDialog();
            sfd.FileName = generateFileName();
            sfd.AddExtension = true;
            sfd.DefaultExt = "png";
            sfd.Filter = "PNG files (*.png)|*.png";
            bool? result = sfd.ShowDialog();
            if (result.Value)
            {
                if (Path.GetExtension(sfd.FileName).ToLower() == ".png")
                {
                    saveImageToFile(sfd.FileName, imageToSave);
                }
            }
            CEP.log(CEP.ACTION_START, new CEPDictionary { { "Action", "SaveImage" }, { "Prefs", App.Prefs.CurrentType } });
        }

        private void onCopyToClick(object sender, RoutedEventArgs e)
        {
            BitmapSource imageToSave = GenerateFullBarcode(_txtToEncode.Text);
          
            // The full-size image is always built, but it goes to the clipboard only while a
            // preview is shown.
            if (imageBarcodeEncoder.Source != null)
            {
                Clipboard.SetImage(imageToSave);
            }
            
            CEP.log(CEP.ACTION_START, new CEPDictionary { { "Action", "CopyImage" }, { "Prefs", App.Prefs.CurrentType } });
        }

        private void onGridRightBtnDown(object sender, MouseButtonEventArgs e)
        {
            // A new menu is built and attached on each right press while a preview exists.
            if (imageBarcodeEncoder.Source != null)
            {
                //context menu for copy & save image 
                ContextMenu cm = new ContextMenu();
                
                MenuItem mItemCopy = new MenuItem();
                mItemCopy.Header = Strings.copy;
                mItemCopy.Click  += onCopyMenuItemClick;
                cm.Items.Add(mItemCopy);

                MenuItem mItemSave = new MenuItem();
                mItemSave.Header = ToolboxCommon.Properties.Strings.save;
                mItemSave.Click += SaveMenuItemClick;
                cm.Items.Add(mItemSave);

                cm.PlacementTarget = imageBarcodeEncoder;
                imageBarcodeEncoder.ContextMenu = cm;
            }
        }

        private void onCopyMenuItemClick(object sender, RoutedEventArgs e)
        {
            // Copies the full-size image built from the current text.
            BitmapSource imageToSave = GenerateFullBarcode(_txtToEncode.Text);
            Clipboard.SetImage(imageToSave);

            CEP.log(CEP.ACTION_START, new CEPDictionary { { "Action", "CopyImage" }, { "Prefs", App.Prefs.CurrentType } });
        }

        private void SaveMenuItemClick(object sender, RoutedEventArgs e)
        {
            saveTo();
        }

        /// <summary>
        /// Saves the full-size PNG in the temp folder and drags it out as a file drop. DoDragDrop
        /// returns only when the drag ends, so the temp file is deleted after the drop finishes or
        /// is cancelled.
        /// </summary>
        private void dragDropImage()
        {
            CEP.log(CEP.ACTION_START, new CEPDictionary { { "Action", "DragImage" }, { "Prefs", App.Prefs.CurrentType } });

            BitmapSource imageToSave = GenerateFullBarcode(_txtToEncode.Text);
            string randomTempSavePath = Path.Combine(Path.GetTempPath(), generateFileName());
            saveImageToFile(randomTempSavePath, imageToSave);
           
            var fileList = new string[] { randomTempSavePath };

            DragDrop.DoDragDrop(imageBarcodeEncoder, new DataObject(DataFormats.FileDrop, fileList), DragDropEffects.All);

            FileUtils.safeDelete(randomTempSavePath);
        }

        private void imageBarcodeEncoder_MouseMove(object sender, MouseEventArgs e)
        {
            // Any mouse move with the left button held starts a drag.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                dragDropImage();
            }
        }

        private void imageBarcodeEncoder_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marks the press as handled so it is not routed any further. Dragging is started by
            // the move handler.
            e.Handled = true;
        }

        private void comboBox_KeyDown(object sender, KeyEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;

            // Return or Space opens the list, as a click would.
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                comboBox.IsDropDownOpen = true;
            }
        }

        private void onTxtToEncodeSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Positive when the box shrinks: going from 60 to 40 gives 20.
            var diff = e.PreviousSize.Height - e.NewSize.Height;
            OnTextSizeChanged?.Invoke(diff);
        }
    }
}
