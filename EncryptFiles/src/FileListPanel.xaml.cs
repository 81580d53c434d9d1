using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace EncryptFiles
{
	/// <summary>The whole list of the files and folders to encrypt, opened from their count.</summary>
	public partial class FileListPanel : UserControl
	{
		public ObservableCollection<FileItemInfo> Files { get; set; }

		public FileListPanel()
		{
			InitializeComponent();
		}

		internal void updateView()
		{
			_list.ItemsSource = Files;
		}

		private void backClicked(object sender, RoutedEventArgs e)
		{
			for (DependencyObject p = Parent; p != null; p = (p as FrameworkElement)?.Parent)
			{
				if (p is EncryptPanel panel)
				{
					panel.showFilesPanel(false);
					return;
				}
			}
		}
	}
}
