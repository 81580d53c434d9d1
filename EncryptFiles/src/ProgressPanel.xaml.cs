/*
 * Shows the progress of one SevenZWrapper run, on the panel and on the main window's taskbar, and
 * turns its finish into an OnCompleted call. ProgressChanged events drive the bar, the percent
 * text and the taskbar. If a run finishes OK without ever reporting progress, a half-second timer
 * shows a short climb to 100% before completing; otherwise CompleteProcess maps the status and
 * exit code to an error message or null. Cancel stops a running wrapper and raises OnCancelled.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using System.Windows.Threading;

using ToolboxCommon;
using ArchiveCommon;
using EncryptFiles.Properties;

namespace EncryptFiles
{
	/// <summary>
	/// Interaction logic for ProgressPanel.xaml
	/// </summary>
	public partial class ProgressPanel : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Created only for the simulated progress, and stopped by its own last tick.
		/// </summary>
		private DispatcherTimer SlowDownProgress;
		private int percent;
		private SevenZWrapper Encryptor;
		/// <summary>
		/// Set by the first real progress event; after that, Finished goes straight to
		/// CompleteProcess.
		/// </summary>
		private bool progressReported;
		/// <summary>
		/// Counts simulated ticks up to MAX_TICKS; see SlowDownProgress_Tick.
		/// </summary>
		private int ticksElapsed = 0;
		private const int MAX_TICKS = 2;
		private StringsKeeper Strings;

		/// <summary>
		/// Backing stores for the text bound by the XAML; each starts as an empty string.
		/// </summary>
		public static readonly DependencyProperty FileNameProp = DependencyProperty.Register("FileName", typeof(string), typeof(ProgressPanel), new PropertyMetadata(string.Empty));

		public static readonly DependencyProperty PercentValueProp = DependencyProperty.Register("PercentValue", typeof(string), typeof(ProgressPanel), new PropertyMetadata(string.Empty));

		public static readonly DependencyProperty FileSizeProp = DependencyProperty.Register("FileSize", typeof(string), typeof(ProgressPanel), new PropertyMetadata(string.Empty));

		public event Action<SevenZWrapper, string> OnCompleted;

		public event Action<SevenZWrapper> OnCancelled;

		public string FileName
		{
			get { return (string)GetValue(FileNameProp); }
			set { SetValue(FileNameProp, value); }
		}

		public string PercentValue
		{
			get { return (string)GetValue(PercentValueProp); }
			set { SetValue(PercentValueProp, value); }
		}

		public string FileSize
		{
			get { return (string)GetValue(FileSizeProp); }
			set { SetValue(FileSizeProp, value); }
		}

		/// <summary>
		/// A plain field that raises PropertyChanged, so bindings to Percent get its updates.
		/// </summary>
		public int Percent
		{
			get { return percent; }
			set
			{
				percent = value;
				NotifyPropertyChange("Percent");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChange(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public ProgressPanel()
		{
			InitializeComponent();
			DataContext = _this;
		}

		[SuppressMessage("ReSharper", "DoNotCall.1")]
		public ProgressPanel(SevenZWrapper encryptor, string title, StringsKeeper strings)
		{
			InitializeComponent();
			DataContext				= _this;
			Encryptor				= encryptor;
			Strings					= strings;
			ToolTip					= encryptor.TargetPath;
			FileName				= Path.GetFileName(title);
			// Clears any taskbar progress left over from an earlier run.
			App.MainWnd.reportProgress(TaskbarItemProgressState.None, 0);

			// subscribe for progress & complete events
			Encryptor.ProgressChanged += args =>
			{
				progressReported	= true;  
				progressBar.IsIndeterminate = false;
				Percent				= args.progress;
				PercentValue		= string.Format(strings.getByEnum(CommonStrings.cPrcentValue), Percent);
				App.MainWnd.reportProgress(TaskbarItemProgressState.Normal, Percent);
			};

			Encryptor.Finished += p =>
			{
				// The timer runs only for a successful run that reported no progress. Any other
				// finish completes at once.
				if(!progressReported && p.Status == SevenZWrapper.FinishStatus.OK)
				{
					SlowDownProgress				= new DispatcherTimer();
					SlowDownProgress.Interval = TimeSpan.FromSeconds(.5);
					SlowDownProgress.Tick			+= SlowDownProgress_Tick;
					SlowDownProgress.Start();
				}
				else
				{
					CompleteProcess(p);
				}
			};
		}

		private void CompleteProcess(SevenZWrapper.FinishedEventArgs p)
		{
			// The main window is null-checked here, because completion can arrive while the window
			// is gone.
			App.MainWnd?.reportProgress(TaskbarItemProgressState.None, 0);
			PercentValue		= p.getStatusText(Encryptor.TargetPath, Strings);

			// Cancelled, Worklist and JobFreeze only show their status text and do not raise
			// OnCompleted.
			switch (p.Status) {
				case SevenZWrapper.FinishStatus.Cancelled:
				case SevenZWrapper.FinishStatus.Worklist:
				case SevenZWrapper.FinishStatus.JobFreeze:
					return;
			}

			// A nonzero exit with status Encrypted gives the wrong-password message; any other
			// nonzero exit gives the source-archive message; exit code 0 passes null to mean
			// success.
			if (p.ExitCode != 0) {
				if(p.Status == SevenZWrapper.FinishStatus.Encrypted)
				{
					OnCompleted?.Invoke(Encryptor, string.Format(Strings.getByEnum(CommonStrings.cPasswordIncorrect), Encryptor.TargetName));
				}
				else
				{
					OnCompleted?.Invoke(Encryptor, string.Format(Strings.getByEnum(CommonStrings.cSourceArchiveError), Encryptor.TargetName));
				}
			}
			else
			{
				OnCompleted?.Invoke(Encryptor, null);
			}
		}

		private void SlowDownProgress_Tick(object sender, EventArgs e)
		{
			// The post-increment compares before counting. Tick 1 shows 50%, tick 2 shows 100%,
			// and tick 3 (2 == MAX_TICKS) completes, about 1.5 seconds after Finished.
			if (ticksElapsed++ == MAX_TICKS)
			{
				progressReported = true;
				App.MainWnd.reportProgress(TaskbarItemProgressState.None, 0);
				OnCompleted?.Invoke(Encryptor, null);
				SlowDownProgress.Stop();
				return;
			}

			progressBar.IsIndeterminate = false;
			Percent = (int)((ticksElapsed / (double)MAX_TICKS) * 100);
			PercentValue = string.Format(Strings.getByEnum(CommonStrings.cPrcentValue), Percent);
			App.MainWnd.reportProgress(TaskbarItemProgressState.Normal, Percent);
		}

		private void changeItemToCompleted()
		{
			Encryptor.OpenResultPath();
		}

		private void cancelBtn_Click(object sender, RoutedEventArgs e)
		{
			Cancel();
		}

		[SuppressMessage("ReSharper", "UnusedParameter.Local")]
		internal void Cancel()
		{
			// OnCancelled is raised even when the wrapper had already stopped.
			if (Encryptor.IsRunning) {
				Encryptor.Cancel();
			}

			OnCancelled?.Invoke(Encryptor);
		}
	}
}
