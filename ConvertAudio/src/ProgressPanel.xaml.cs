/*
 * Lists running conversions in one stack and finished ones in another, each shown as a single-file
 * or multi-file progress item. TotalProgress averages the percent of running conversions into a
 * fraction from 0 to 1. ClearAllAction empties the finished list, removes the matching entries
 * from saved preferences and releases their converters, then raises OnClickAllClicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ConvertCommon;
using ToolboxCommon;
using ToolboxCommon.Properties;

namespace ConvertAudio {
	/// <summary>
	/// Interaction logic for ProgressPanel.xaml
	/// </summary>
	public partial class ProgressPanel : UserControl
	{
		public event Action OnClickAllClicked;

		/// <summary>
		/// When load is true, the finished-conversions header starts out visible.
		/// </summary>
		public ProgressPanel( bool load ) {
			InitializeComponent();
			if( load )
				pastConversionsHeader.Visibility = Visibility.Visible;
		}

		public double TotalProgress() {
			int    totalProgress   = 0;
			int    runningCount    = 0;

			// Every child is taken to be a single or a multi item; anything that is not a single
			// item is cast to multi.
			foreach( UIElement element in spConvertingVideoItems.Children ) {
				// Because I used StackPanel that's the only way for now.
				if( element is SingleConvertProgressItem ) {
					SingleConvertProgressItem singleItem = (SingleConvertProgressItem)element;
					if( singleItem.IsRunning() ) {
						totalProgress = totalProgress + singleItem.Percent;
						runningCount  = runningCount + 1;
					}
				} else {
					MultiConvertProgressItem multiItem = (MultiConvertProgressItem)(element);
					foreach( ConvertEngine cve in multiItem.MultiConversionsInfo.conversions ) {
						if( cve.IsRunning ) {
							totalProgress = totalProgress + cve.Percent;
							runningCount  = runningCount + 1;
						}
					}
				}
			}

			// With nothing running, 0 is returned, which avoids dividing by zero.
			if( runningCount == 0 )
				return 0;

			// The first division is integer division, done before scaling: percents 30 and 45 give
			// 75 / 2 = 37, then 0.37.
			return totalProgress / runningCount / 100.0;
		}

		internal void ClearAllAction( object sender, RoutedEventArgs e ) {
			var conversionsManager = new ConversionsManager();
			foreach( UIElement element in spPastConversions.Children ) {
				// Single items match saved entries by file path, and multi items match by folder
				// path.
				string finalPath = ( element is SingleConvertProgressItem ) ? ( (SingleConvertProgressItem)( element ) ).FilePath : ( (MultiConvertProgressItem)( element ) ).FolderPath;


				//Remove from preferences
				App.Prefs.PastConversions.RemoveAll(
					delegate( ConversionFile x ) {
						return x.AudioPath == finalPath;
					} );

				// Remove from grabbers
				if( element is SingleConvertProgressItem ) {
					if( ( (SingleConvertProgressItem)( element ) )._converter != null )
						conversionsManager.RemoveGrabber( ( (SingleConvertProgressItem)( element ) )._converter );
				} else {
					MultiConvertProgressItem multi = (MultiConvertProgressItem)( element );
					if( multi.MultiConversionsInfo != null )
						conversionsManager.RemoveGrabbers( multi.MultiConversionsInfo.conversions );
				}
			}

			// The children are cleared only after the loop, so the collection is not changed while
			// it is being enumerated.
			spPastConversions.Children.Clear();
			pastConversionsHeader.Visibility = Visibility.Collapsed;
			OnClickAllClicked?.Invoke();
		}

		public void AddToCompletedConversion( SingleConvertProgressItem scpi ) {
			pastConversionsHeader.Visibility = Visibility.Visible;
			// An invalid item keeps its collapsed menu entries and its current height.
			if( !scpi.IsInvalid ) {
				scpi.menuOpen.Visibility              = Visibility.Visible;
				scpi.menuRemoveFromlist.Header        = Strings.removeFromList;
				scpi.menuShowItemExplorer.Visibility  = Visibility.Visible;
				scpi.Height                           = 50;
			}

			// Inserting at index 0 keeps the newest finished item at the top.
			spPastConversions.Children.Insert( 0, scpi );
		}

		public void AddToCompletedConversion( MultiConvertProgressItem mcp ) {
			pastConversionsHeader.Visibility    = Visibility.Visible;
			mcp.menuOpen.Visibility             = Visibility.Visible;
			mcp.menuRemoveFromlist.Header       = Strings.removeFromList;
			mcp.menuShowItemExplorer.Visibility = Visibility.Visible;
			mcp.Height                          = 50;
			spPastConversions.Children.Insert( 0, mcp );
		}
	}
}
