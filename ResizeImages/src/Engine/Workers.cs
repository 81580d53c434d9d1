/*
 * Background jobs of the resizing engine, all built on EngineWorker. Start runs the job's run
 * method on a pool thread through Task.Run; an exception that escapes run is logged and turned
 * into a call to failed, which only Resize overrides. Every loop checks IsCancelled before each
 * image, so Cancel stops a job between images and never inside one. All jobs work on InputBitmaps:
 * LoadImage fills it, LoadSize and Recalculation write NewSize estimates, and Resize writes the
 * files.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ResizeImages
{
	/// <summary>A job of the engine on a pool thread; its events are raised on that thread.</summary>
	public abstract class EngineWorker
	{
		readonly CancellationTokenSource _cancel = new CancellationTokenSource();

		protected bool IsCancelled => _cancel.IsCancellationRequested;

		/// <summary>
		/// Returns at once without exposing the task, so callers learn of the end only through the
		/// job's events.
		/// </summary>
		public void Start() => Task.Run(() =>
		{
			try
			{
				run();
			}
			catch (Exception ex)
			{
				ToolboxCommon.Logging.PTLog("{0} failed: {1}", GetType().Name, ex);
				failed();
			}
		});

		public void Cancel() => _cancel.Cancel();

		protected abstract void run();

		protected virtual void failed()
		{
		}
	}

	/// <summary>Reads the dropped images one by one.</summary>
	public class LoadImage : EngineWorker
	{
		readonly List<string> _files;

		public event Action<string, InputBitmap> OnImageLoaded;
		public event Action OnAllImagesLoadCompleted;

		/// <summary>
		/// Copies the list, so changes the caller makes afterwards do not reach the running job.
		/// </summary>
		public LoadImage(List<string> files) => _files = new List<string>(files);

		protected override void run()
		{
			foreach (string file in _files)
			{
				// A cancelled load returns without raising OnAllImagesLoadCompleted.
				if (IsCancelled)
					return;
				var bitmap = InputBitmaps.add(file);
				OnImageLoaded?.Invoke(file, bitmap);
			}
			OnAllImagesLoadCompleted?.Invoke();
		}
	}

	/// <summary>The first estimate of the outputs' sizes once images are loaded: the originals', or those in the chosen format or file size.</summary>
	public class LoadSize : EngineWorker
	{
		readonly ResizeSettings _settings;
		readonly LoadType _loadType;

		public event Action LoadSizeCompletedCallback;

		public LoadSize(ResizeImageFormat format, LoadType loadType, ResizingMode mode, bool keepMetadata, int sizeInKb)
		{
			_loadType = loadType;
			_settings = new ResizeSettings { Format = format, Mode = mode, KeepMetadata = keepMetadata, SizeInKb = sizeInKb };
		}

		protected override void run()
		{
			foreach (var bitmap in InputBitmaps.Valid)
			{
				if (IsCancelled)
					return;
				// Example: with LoadWithOriginal in ResizingMode.ImageSize, the original size is
				// kept unchanged; any other load type or mode goes through estimateSize.
				bitmap.NewSize = _loadType == LoadType.LoadWithOriginal && _settings.Mode == ResizingMode.ImageSize
					? bitmap.Size : ResizeEngine.estimateSize(bitmap, _settings);
			}
			LoadSizeCompletedCallback?.Invoke();
		}
	}

	/// <summary>Estimates the outputs' sizes again after a setting changed.</summary>
	public class Recalculation : EngineWorker
	{
		readonly ResizeSettings _settings;

		public event Action OnRecalculatedImage;
		public event Action OnRecalculationComplete;

		public Recalculation(ResizeImageFormat format, bool keepProportions, int height, int width, int sizeInKb, bool keepMetadata, ResizingMode mode)
		{
			_settings = new ResizeSettings { Format = format, KeepProportions = keepProportions, Height = height, Width = width, SizeInKb = sizeInKb, KeepMetadata = keepMetadata, Mode = mode };
		}

		protected override void run()
		{
			foreach (var bitmap in InputBitmaps.Valid)
			{
				// A cancelled recalculation raises neither the per-image event nor the completion
				// event for the images left.
				if (IsCancelled)
					return;
				bitmap.NewSize = ResizeEngine.estimateSize(bitmap, _settings);
				OnRecalculatedImage?.Invoke();
			}
			OnRecalculationComplete?.Invoke();
		}
	}

	/// <summary>Writes every image's output into the run's folder (ResizeEngine.GetConvertedImagesFolder).</summary>
	public class Resize : EngineWorker
	{
		readonly ResizeSettings _settings;
		readonly string _folder;

		public event Action OnConversionCancelled;
		public event Action OnConversionFailed;
		public event Action ResizeCompleted;
		/// <summary>Percent of the images done.</summary>
		public event Action<int> ProgressChanged;

		public Resize(bool keepProportions, ResizeImageFormat format, int width, int height, bool keepMetadata, ResizingMode mode, int sizeInKb)
		{
			_settings = new ResizeSettings { KeepProportions = keepProportions, Format = format, Width = width, Height = height, KeepMetadata = keepMetadata, Mode = mode, SizeInKb = sizeInKb };
			// Taken here, on the caller's thread, before the caller's ResetCurrentConvertFolder
			_folder = ResizeEngine.beginConversion();
		}

		/// <summary>The files written so far.</summary>
		public List<string> Results { get; } = new List<string>();

		protected override void run()
		{
			var bitmaps = InputBitmaps.Valid;
			for (int i = 0; i < bitmaps.Count; i++)
			{
				if (IsCancelled)
				{
					OnConversionCancelled?.Invoke();
					return;
				}
				try
				{
					// If one image fails, the failure is logged, that image is skipped, and the
					// rest are still written.
					Results.Add(ResizeEngine.resizeToFolder(bitmaps[i], _settings, _folder));
				}
				catch (Exception ex)
				{
					ToolboxCommon.Logging.PTLog("Failed to resize {0}: {1}", bitmaps[i].Path, ex.Message);
				}
				// Reports an integer percent after each image, whether it failed or not: with 3
				// images it reports 33, 66, then 100.
				ProgressChanged?.Invoke((i + 1) * 100 / bitmaps.Count);
			}

			// When no files were written, including when there were no valid images at all, the
			// job reports failure rather than completion.
			if (Results.Count == 0)
				OnConversionFailed?.Invoke();
			else
				ResizeCompleted?.Invoke();
		}

		/// <summary>
		/// An exception that escapes run also ends in OnConversionFailed, whatever was already
		/// written.
		/// </summary>
		protected override void failed() => OnConversionFailed?.Invoke();
	}
}
