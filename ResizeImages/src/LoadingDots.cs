/*
 * Drives a three-step dots animation for the size calculation with a 400 ms DispatcherTimer.
 */
using System;
using System.Windows.Threading;

namespace ResizeImages
{
	/// <summary>"." ".." "..." in turn while sizes are calculated, ticking on the UI thread.</summary>
	public class LoadingDots
	{
		readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
		int _count;

		public event Action<string> OnTimerTicked;

		public LoadingDots()
		{
			_timer.Tick += (s, e) =>
			{
				// Counts 1, 2, 3, then back to 1.
				_count = _count % 3 + 1;
				OnTimerTicked?.Invoke(new string('.', _count));
			};
		}

		public bool IsEnabled => _timer.IsEnabled;

		/// <summary>
		/// Posted to the timer's dispatcher, so worker threads can call start and stop.
		/// </summary>
		public void start() => _timer.Dispatcher.BeginInvoke(new Action(_timer.Start));

		public void stop() => _timer.Dispatcher.BeginInvoke(new Action(_timer.Stop));
	}
}
