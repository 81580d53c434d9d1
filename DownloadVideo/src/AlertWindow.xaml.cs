/*
 * Modal chooser that records which conversion option the user picked. Each option button carries a
 * ConvertOptions value in its Tag, and btnClick copies that value into ChosenOption. Escape closes
 * the window, and dragging anywhere on it moves it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ToolboxCommon;

using Strings = DownloaderCommon.Properties.Strings;

using DownloaderCommon;
using ToolboxCommon.License;
using ToolboxCommon.Communication;

using DownloadVideo.Properties;

namespace DownloadVideo
{
	/// <summary>
	/// Interaction logic for AlertWindow.xaml
	/// </summary>
	public partial class AlertWindow : Window
	{
		internal ConvertOptions ChosenOption { get; private set; }

		public AlertWindow()
		{
			InitializeComponent();
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				Close();
			}
		}

		private void btnClick(object sender, RoutedEventArgs e)
		{
			// The cast only works for Button senders whose Tag holds a ConvertOptions. Setting
			// DialogResult to true closes the dialog, so the caller gets true from ShowDialog and
			// can then read ChosenOption. Escape closes without setting it.
			ChosenOption = (ConvertOptions)(sender as Button).Tag;
			DialogResult = true;
		}


		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

	}
}
