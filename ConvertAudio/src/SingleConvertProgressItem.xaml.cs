/*
 * Shows one file's conversion as a row in a list. The row is either rebuilt from a saved
 * ConversionFile as an already finished entry, or driven live by a ConvertEngine. For a live row,
 * the engine's parsing, progress and state events update the dependency properties for name,
 * status text and time left. Completion or failure collapses the progress bar and marks the row
 * complete. Context menu actions open or reveal the file, and menu-open and action-button clicks
 * are passed on through events typed as IConvertItem.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Path = System.IO.Path;
using ConvertAudio.Properties;
using ConvertCommon;
using ToolboxCommon;
using ToolboxCommon.Controls;
using ToolboxCommon.Notifications;

namespace ConvertAudio {
	/// <summary>
	/// Interaction logic for SingleConvertProgressItem.xaml
	/// </summary>
	public partial class SingleConvertProgressItem : UserControl, INotifyPropertyChanged , IConvertItem
	{
		#region Public Members
		/// <summary>
		/// Raised with this row as the argument when its context menu opens.
		/// </summary>
		public event Action<IConvertItem> ContextMenuOpened;
		public event Action<IConvertItem> ActionButtonClick;
		#endregion

		#region Identifiers
		/// <summary>
		/// These dependency properties back IsComplete, AudioName, PercentValue and TimerValue;
		/// bindings must use the registered names, so ProgressProperty is bound as PercentValue.
		/// </summary>
		public static readonly DependencyProperty IsCompleteProp     = DependencyProperty.Register( "IsComplete", typeof( Boolean ), typeof( SingleConvertProgressItem ), new PropertyMetadata( false ) );
		public static readonly DependencyProperty AudioNameProperty  = DependencyProperty.Register( "AudioName", typeof( String ), typeof( SingleConvertProgressItem ) );
		public static readonly DependencyProperty ProgressProperty   = DependencyProperty.Register( "PercentValue", typeof(string), typeof(SingleConvertProgressItem) );
		public static readonly DependencyProperty TimerProperty      = DependencyProperty.Register( "TimerValue", typeof(string), typeof(SingleConvertProgressItem) );
		#endregion

		#region Private Members
		/// <summary>
		/// Stays null until parsing reaches the Parsing state and the conversion starts, and stays
		/// null for rows rebuilt from a saved ConversionFile.
		/// </summary>
		private EstimateTime    EstTime;
		/// <summary>
		/// Holds the engine for a live row; the ConversionFile constructor leaves it null.
		/// </summary>
		public  ConvertEngine   _converter;
		private int             _percent;
		#endregion

		#region Properties

		public String FilePath {
			get;
			set;
		}

		public Boolean IsInvalid {
			get;
			set;
		}
		
		public String Id {
			get;
			set;
		}

		public StringBuilder OutputData {
			get;
			set;
		}
		#endregion

		// Method used when app is closed and re-opened to re-create this element from memory.
		public SingleConvertProgressItem( ConversionFile conversionFile ) {
			InitializeComponent();
			// The saved status text is shown as it was stored; an invalid entry gets a red name
			// and keeps Open and Show in Explorer hidden.
			AudioName       = conversionFile.AudioName;
			FilePath        = conversionFile.AudioPath;
			PercentValue    = conversionFile.ConvertStatus;
			IsInvalid       = conversionFile.IsInvalid;

			thumbnail.Source = Utils.extractIcon(conversionFile.AudioPath , true);

			if( conversionFile.IsInvalid ) {
				txtAudioName.Foreground = System.Windows.Media.Brushes.Red;
			} else {
				menuOpen.Visibility               = Visibility.Visible;
				menuShowItemExplorer.Visibility   = Visibility.Visible;
			}

			changeItemToCompleted();
		}

		/// <summary>
		/// Sets the final layout for both finished and failed rows: progress bar collapsed,
		/// thumbnail shown, IsComplete set, and the row fixed at 50 units high.
		/// </summary>
		private void changeItemToCompleted() {
			hideProgress();
			thumbnail.Visibility    = Visibility.Visible;
			IsComplete              = true;
			Height                  = 50;
		}

		public SingleConvertProgressItem( ConvertEngine cve ) {
			
			// Name, status and path are set as dependency properties before InitializeComponent;
			// the thumbnail is read from FilePath, so FilePath must already hold the engine's
			// file.
			AudioName = new FileInfo( cve.VideoFile ).Name;
			PercentValue = ConvertCommon.Properties.Strings.initialPercentDesc;
			FilePath = cve.VideoFile;

			InitializeComponent();
			progressBar.IsIndeterminate = true;
			_converter = cve;
			Id = cve.Id;
			
			thumbnail.Source = Utils.extractIcon( FilePath , true );
			
			// Handlers are attached before parsing begins, so that no early event from the engine
			// is lost.
			cve.ParsingCompleted += onParsingCompleted;
			cve.ConversionProgress += UpdateProgress;
			cve.StateChanged += onStateChanged;
			
			// After you register, start parsing
			cve.ParseVideoParams(FilePath);
		}

		/// <summary>
		/// With an error, the toast reports failure with the given text. Otherwise it offers to
		/// open the destination. When iTunes is set, this is done by relaunching this executable
		/// with a notification flag and the quoted path; otherwise it opens the file, or its folder
		/// from the toast.
		/// </summary>
		public void showNotification(string text = null, Exception error = null, bool iTunes = false) {
			var n = new Notification(Properties.Strings.toolName , "pack://application:,,,/Images/appIcon.ico" );
			
			if( error != null ) {
				n.Title = Properties.Strings.errFailed;
				n.InformativeText = text;
			} else {
				n.Title = Properties.Strings.completeConversion;
				n.Argument = _converter.DestVideoPath;
				n.ActionButtonTitle = ToolboxCommon.Properties.Strings.openWithDots;
				n.OtherButtonTitle = ConvertCommon.Properties.Strings.close;
				n.Subtitle = text;
				

				if( iTunes ) {
					n.InformativeText = ConvertCommon.Properties.Strings.notifyTextiTunes;
					n.ButtonAction = new ExecuteAction( Path.GetFileName( Assembly.GetEntryAssembly().Location ) , "--notification-action \"" + _converter.DestVideoPath+"\"" );
					n.ToastAction = new ExecuteAction(Path.GetFileName( Assembly.GetEntryAssembly().Location ) , "--notification-toast \""+_converter.DestVideoPath+"\"");
				} else {
					n.InformativeText = ConvertCommon.Properties.Strings.notifyText;
					n.ToastAction = new OpenInFolderAction( _converter.DestVideoPath);
					n.ButtonAction = new OpenFileAction( _converter.DestVideoPath );
				}
			}
			
			n.show();
		}
		
		public void Cve_OnVideoAddedToITunes() {
			
			// FilePath is updated on the calling thread, while the name and the toast are set
			// inside the dispatcher call.
			FilePath = _converter.DestVideoPath;

			Utils.execInDispatcher( delegate() {
				var name = new FileInfo( _converter.DestVideoPath ).Name;
				
				AudioName = name;
				
				showNotification( name, null, true );
			} );
		}

		#region CONVERSION METHODS
		/// <summary>
		/// Handles the end of parsing. Error states mark the row invalid and finished, with a
		/// matching message. The Parsing state starts the conversion with the chosen location, the
		/// container taken from the extension and the custom folder (created if needed), then
		/// starts the time estimate.
		/// </summary>
		private void onParsingCompleted( ConvertCommon.ConvertEngine cve , ConvertCommon.ConvertEngine.ConversionState newState ) {
			switch(newState) {
				case ConvertCommon.ConvertEngine.ConversionState.Idle:
					PercentValue = ConvertCommon.Properties.Strings.initialPercentDesc;
					break;
				case ConvertCommon.ConvertEngine.ConversionState.ErrFileIsNotVideo:
					IsInvalid = true;
					PercentValue = ConvertCommon.Properties.Strings.errNotVideo;
					changeItemToCompleted();
					break;
				case ConvertCommon.ConvertEngine.ConversionState.ErrCorruptedVideo:
					IsInvalid = true;
					PercentValue = ConvertCommon.Properties.Strings.errCorruptedVideo;
					changeItemToCompleted();
					break;
				case ConvertCommon.ConvertEngine.ConversionState.NoAudioTrackFound:
					IsInvalid = true;
					PercentValue = Properties.Strings.errNoAudio;
					TimerValue = null;
					changeItemToCompleted();
					break;

				case ConvertCommon.ConvertEngine.ConversionState.Parsing:
					PercentValue = ConvertCommon.Properties.Strings.parsed;
					var chosenLocation = App.Prefs.Location;
					var container = cve.AudioContainerFromExt;
					var customFolder = ConvertAudioPrefs.FolderPrefs.getFolderPath( FolderCheckAction.CreateIfNeeded );
					cve.Start( new ConvertAudioPrefParams( chosenLocation , container, customFolder) );
					
					EstTime = new EstimateTime( DateTime.Now );
					TimerValue = EstTime.getTimeLeft();
					break;

				default:
					break;
			}
		}


		/// <summary>
		/// Unlike in the parsing handler, these errors also show a modal message box naming the
		/// file; Cancelled only marks the row invalid and finished.
		/// </summary>
		private void onStateChanged( ConvertCommon.ConvertEngine conversion , ConvertCommon.ConvertEngine.ConversionState newState ) {
			switch( newState ) {
				case ConvertCommon.ConvertEngine.ConversionState.Idle:
					PercentValue = ConvertCommon.Properties.Strings.initialPercentDesc;
					ToolTip = AudioName;
					break;
				case ConvertCommon.ConvertEngine.ConversionState.ErrCorruptedVideo:
				case ConvertCommon.ConvertEngine.ConversionState.ErrFileIsNotVideo:
					IsInvalid = true;
					MsgBox.showModal(string.Format(Properties.Strings.errFailConversion , conversion.VideoFile)
						, Properties.Strings.errFailConversionDesc, MsgBoxButton.OK
						, MsgBoxImage.Error );
					changeItemToCompleted();
					break;
				case ConvertCommon.ConvertEngine.ConversionState.NoAudioTrackFound:
					IsInvalid = true;
					MsgBox.showModal( string.Format( Properties.Strings.errNoAudio , conversion.VideoFile), Properties.Strings.toolName, MsgBoxButton.OK,MsgBoxImage.Error );
					changeItemToCompleted();
					break;
				case ConvertCommon.ConvertEngine.ConversionState.Cancelled:
					IsInvalid = true;
					PercentValue = ConvertCommon.Properties.Strings.errCancelled;
					changeItemToCompleted();
					break;
				case ConvertCommon.ConvertEngine.ConversionState.Converting:
					// Percent holds the last value set by UpdateProgress; for example, 42 is
					// formatted into the progress message.
					PercentValue = string.Format( Strings.conversionPercentMsg, Percent );
					break;
				case ConvertCommon.ConvertEngine.ConversionState.Completed:
					PercentValue = Properties.Strings.completeConversion;
					changeItemToCompleted();
					break;
				// ConversionCompleted shows the add-to-iTunes status text rather than the
				// completion text.
				case ConvertEngine.ConversionState.ConversionCompleted:
					PercentValue = ConvertCommon.Properties.Strings.addtoiTunes;
					changeItemToCompleted();
					break;
				case ConvertEngine.ConversionState.Parsing:
					break;
				default:
					break;
			}
		}

		// THIS IS NOT UI THREAD.
		public void Cve_OnConversionCompleted( object sender ) {
			// FilePath changes from the source file to the converted output, so later Open and
			// Show in Explorer act on the result.
			FilePath = _converter.DestVideoPath;
			Utils.execInDispatcher( delegate() {
				var name = new FileInfo( _converter.DestVideoPath ).Name;
				PercentValue = Strings.completeConversion;
				EstTime?.Stop();
				TimerValue = null;
				AudioName = name;
				// Clears any invalid flag set earlier, so the row counts as a valid result.
				IsInvalid = false;
				showNotification( name );
			} );
		}
		#endregion

		#region PROPERTIES

		/// <summary>
		/// A plain CLR property that raises PropertyChanged instead of being a dependency property;
		/// TotalProgress reads it when averaging running items.
		/// </summary>
		public int Percent {
			get { return _percent; }
			set {
				_percent = value;
				NotifyPropertyChange( "Percent" );
			}
		}

		public Boolean IsComplete {
			get { return (bool)GetValue( IsCompleteProp ); }
			set { SetValue(IsCompleteProp, value); }
		}

		public String AudioName {
			get { return GetValue( AudioNameProperty ) as String; }
			set { SetValue( AudioNameProperty , value ); }
		}

		public String PercentValue {
			get { return GetValue( ProgressProperty ) as String; }
			set { SetValue( ProgressProperty , value ); }
		}

		public String TimerValue {
			get { return GetValue( TimerProperty ) as String; }
			set { SetValue( TimerProperty , value ); }
		}
		#endregion


		private void hideProgress() {
			progressBar.Visibility  = Visibility.Collapsed;
		}

		#region UPDATE PROGRESS METHODS
		/// <summary>
		/// Callback for engine progress, run through the dispatcher: it stops the estimate timer,
		/// updates the bar, then sets the time-left text.
		/// </summary>
		private void UpdateProgress( ConvertEngine cve, int progressValue,long size ) {
			Utils.execInDispatcher( delegate() {
				EstTime?.Stop();
				SetProgress( progressValue );
				// Zero progress gives no basis for an estimate, so the calculating text is shown
				// instead. The bar's change above showed the previous estimate, so the new one is
				// shown once set.
				if( progressValue > 0 ) {
					EstTime.setEstimate( progressValue );
					TimerValue = EstTime.getTimeLeft();
				} else
					TimerValue = ConvertCommon.Properties.Strings.calculatingText;
			} );
		}

		private void SetProgress( int progressValue ) {
			// The first real value switches the bar off the indeterminate animation it has shown
			// since construction.
			progressBar.IsIndeterminate = false;
			Percent                     = progressValue;
		}

		// This is done because of TotalProgres() method.
		private void progressBar_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e ) {
			// Whenever the bar's value changes, this refreshes the time left, the status text and
			// the tooltip; the tooltip shows the status for invalid rows and the name otherwise.
			EstTime?.Stop();
			TimerValue   = EstTime.getTimeLeft();
			PercentValue = string.Format( Strings.conversionPercentMsg , Percent );
			ToolTip = IsInvalid ? PercentValue : AudioName;
		}
		#endregion


		/// <summary>
		/// The running state is read from the engine, so it has meaning only for rows built from a
		/// ConvertEngine.
		/// </summary>
		public Boolean IsRunning() {
			return _converter.IsRunning;
		}

		#region CONTEXT MENU ACTIONS
		private void menuShowItemExplorer_Click( object sender , RoutedEventArgs e ) {
			// A file that is missing, for example moved or deleted since the conversion, is
			// ignored silently.
			if( !File.Exists( FilePath ) ) {
				return;
			}
			Utils.showFileInExplorer(FilePath);
		}

		private void menuOpen_Click( object sender , RoutedEventArgs e ) {
			if( !File.Exists( FilePath ) ) {
				return;
			}

			Process myProcess = new Process();
			// Shell execute opens the file with the application registered for its type.
			myProcess.StartInfo = new ProcessStartInfo()   {FileName     = FilePath, UseShellExecute = true};
			myProcess.Start();
			// Disposing frees only this Process object; the application it started keeps running.
			myProcess.Dispose();
		}

		private void ContextMenu_Opened( object sender , RoutedEventArgs e ) {
			ContextMenuOpened?.Invoke(this);
		}

		private void onActionBtnClick( object sender , RoutedEventArgs e ) {
			ActionButtonClick?.Invoke( this );
		}

		#endregion

		/// <summary>
		/// Marks this row as a single-file item for code that holds it as an IConvertItem.
		/// </summary>
		public ConvertItemTypes ItemType => ConvertItemTypes.Single;
	}
}
