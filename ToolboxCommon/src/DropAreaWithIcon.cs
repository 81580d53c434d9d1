/*
 * Builds its whole tree in code. The invitation panel and the file panel share one Grid cell and
 * only one is visible at a time, while the border's brush signals normal, drag-over or error. The
 * owner drives it: it sets FileIcon and FileName, calls switchDropGridUI once a file is taken, and
 * handles ButtonClick and FileNameClicked, which the Open button and the file name raise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TS = ToolboxCommon.Properties.Strings;

namespace ToolboxCommon
{
    /// <summary>
    /// The area a file is dropped on: before a file, an invitation and an Open button; after
    /// <see cref="switchDropGridUI"/>, the file's icon and name. A drag over it is highlighted, and
    /// a drag it refuses shows the error text.
    /// </summary>
    public class DropAreaWithIcon : UserControl
    {
        /// <summary>
        /// These brushes are static and shared by every instance; an alpha of 60 out of 255 makes
        /// the normal border faint.
        /// </summary>
        static readonly Brush NormalBorder = new SolidColorBrush(Color.FromArgb(60, 51, 51, 51));
        static readonly Brush DragBorder = new SolidColorBrush(Color.FromRgb(0, 120, 215));
        static readonly Brush ErrorBorder = new SolidColorBrush(Color.FromRgb(255, 0, 36));

        readonly Border _border;
        readonly StackPanel _dropGrid;
        readonly StackPanel _fileGrid;
        readonly TextBlock _dropText;
        readonly Button _actionButton;

        public event Action ButtonClick;
        public event Action FileNameClicked;

        public Image FileIconImg { get; }
        public TextBlock FileTextBlock { get; }

        public ImageSource FileIcon
        {
            set
            {
                FileIconImg.Source = value;
                // A null icon collapses the image so the name moves up alone.
                FileIconImg.Visibility = value == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string FileName
        {
            set => FileTextBlock.Text = value;
        }

        public DropAreaWithIcon()
        {
            _dropText = new TextBlock { Text = TS.dropFileHere, TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap };
            _actionButton = new Button { Content = TS.open, Margin = new Thickness(0, 10, 0, 0), Padding = new Thickness(12, 2, 12, 2), HorizontalAlignment = HorizontalAlignment.Center };
            _actionButton.Click += (s, e) => ButtonClick?.Invoke();
            _dropGrid = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            _dropGrid.Children.Add(_dropText);
            _dropGrid.Children.Add(_actionButton);

            FileIconImg = new Image { Width = 32, Height = 32, Visibility = Visibility.Collapsed };
            // No wrapping is set, so a name wider than 220 stays on one line and is cut.
            FileTextBlock = new TextBlock { MaxWidth = 220, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 6, 0, 0), Cursor = Cursors.Hand };
            FileTextBlock.MouseLeftButtonUp += (s, e) => FileNameClicked?.Invoke();
            // The file panel starts collapsed; switchDropGridUI or switchDragErr toggles the two
            // panels.
            _fileGrid = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed };
            _fileGrid.Children.Add(FileIconImg);
            _fileGrid.Children.Add(FileTextBlock);

            var grid = new Grid();
            grid.Children.Add(_dropGrid);
            grid.Children.Add(_fileGrid);
            _border = new Border { BorderThickness = new Thickness(2), BorderBrush = NormalBorder, CornerRadius = new CornerRadius(4), Padding = new Thickness(12), MinHeight = 120, Child = grid };
            Content = _border;
        }

        public void startDragAnimation() => _border.BorderBrush = DragBorder;

        /// <summary>
        /// Resets to the normal brush, so it also clears an error border left by
        /// switchDragErr(true).
        /// </summary>
        public void stopDragAnimation() => _border.BorderBrush = NormalBorder;

        /// <summary>Shows the loaded file in place of the invitation.</summary>
        public void switchDropGridUI()
        {
            _dropGrid.Visibility = Visibility.Collapsed;
            _fileGrid.Visibility = Visibility.Visible;
        }

        /// <summary>Shows, or takes back, the error for a drag that cannot be taken (a folder or several files).</summary>
        public void switchDragErr(bool error)
        {
            _border.BorderBrush = error ? ErrorBorder : NormalBorder;
            _dropText.Text = error ? TS.dragError : TS.dropFileHere;
            // Only an error changes the panels; switchDragErr(false) restores the text and border
            // but leaves a loaded file showing.
            if (error)
            {
                _dropGrid.Visibility = Visibility.Visible;
                _fileGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The button stays hidden from then on; nothing here shows it again.
        /// </summary>
        public void hideActionBtn() => _actionButton.Visibility = Visibility.Collapsed;
    }
}
