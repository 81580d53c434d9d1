/*
 * Represents one file row in the image list, showing its name and icon. It raises ImageClosed when
 * the remove button is clicked so the owner can drop the row. It can also reveal the file in
 * Explorer or open it with its default program.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ToolboxCommon;

namespace ResizeImages.UserControls
{
	/// <summary>
	/// Interaction logic for SingleImageItem.xaml
	/// </summary>
	public partial class SingleImageItem : ColorizedListViewItem
	{
		public delegate void OnImageCloseHandler(SingleImageItem sender);
		public event OnImageCloseHandler ImageClosed;

		public static readonly DependencyProperty FileNameProperty =
			   DependencyProperty.Register("FileName",
			   typeof(string),
			   typeof(SingleImageItem),
			   new UIPropertyMetadata(string.Empty));

		public static readonly DependencyProperty ItemPathProperty =
			   DependencyProperty.Register("ItemPath",
			   typeof(string),
			   typeof(SingleImageItem),
			   new UIPropertyMetadata(string.Empty));

		public SingleImageItem(string item, ImageSource source)
		{
			InitializeComponent();
			// Only the name is kept, e.g. C:\pics\a.jpg gives a.jpg. ItemPath is not set here and
			// must be assigned by the caller for the show and open actions to work.
			FileName = Path.GetFileName(item);
			fileIcon.Source = source;
		}

		public string FileName
		{
			get { return (string)GetValue(FileNameProperty); }
			set { SetValue(FileNameProperty, value); }
		}

		public string ItemPath
		{
			get { return (string)GetValue(ItemPathProperty); }
			set { SetValue(ItemPathProperty, value); }
		}

		private void removeFileBtn_Click(object sender, RoutedEventArgs e)
		{
			ImageClosed?.Invoke(this);
		}

		private void menuShowItemExplorer_Click(object sender, RoutedEventArgs e)
		{
			if (File.Exists(ItemPath))
			{
				Utils.showFileInExplorer(ItemPath);
			}
		}

		private void _this_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// UseShellExecute opens the file with the program associated with its type; nothing
			// happens if the path is unset or the file no longer exists.
			if (!string.IsNullOrEmpty(ItemPath) && File.Exists(ItemPath))
			{
				var process = new Process();
				process.StartInfo = new ProcessStartInfo()
				{
					FileName = ItemPath,
					UseShellExecute = true
				};
				process.Start();
			}
		}
	}
}
