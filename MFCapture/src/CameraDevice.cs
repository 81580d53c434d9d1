/*
 * Wraps a native camera COM object and drives its frame loop. startCapture registers this object
 * as the native frame callback, sets the state and requests a frame, and each frameComplete
 * requests the next one through the dispatcher. The state decides whether a completed frame
 * reaches NewFrame subscribers: Capture and ForceNewFrame deliver one frame and fall back to
 * Preview. Preview samples arrive separately through preview, are raised as PreviewFrame on the
 * dispatcher and then freed. Native calls are made under _syncObject, so Dispose can null _native
 * while callbacks run.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Windows;
using ToolboxCommon;

namespace MFCapture
{
	public class CameraDevice : IRequestFrameCallback, System.IDisposable
	{
		///////////////////////////////////////
		#region STATE
		///. we are only interested during preview
		///. in capturing a frame
		///. so we just tell camera what state we are in
		///. and that's it

		#region public
		public enum States
		{
			None,
			Preview, // copy incoming frames to local buffer
			Capture, // copy single frame that was requested by tap action

			// after camera is handed off to C# player, we need to pull frames from native code
			// but, the target can be defined while already pulling preview frames,
			// since we don't want to wait for the frame to complete, we just switch state without waiting for frame
			// 'forceNewFrame' will make sure we wait for the 'min_frame' before proceeding with recording
			// subsequent codec initialization will wait for valid data in the buffer
			ForceNewFrame,
			/// <summary>
			/// Same value as ForceNewFrame, so every switch case on ForceNewFrame also handles it.
			/// </summary>
			PreviewCapturePhoto = ForceNewFrame // start of a preview that waits for its first frame (TakePhoto)
		};
		#endregion
		private States _state = States.None;

		#endregion

		#region public
		public delegate void NewFrameDelegate(IntPtr data, int stride, int dataSize);
		// used when we want to store the video or create some additional processing
		public event NewFrameDelegate NewFrame = null;

		// called when preview frame is captured, the callback will release the sample after the code is processed
		// callback is in native format, and it is up to the target / receiver to copy needed data
		public event Action<IntPtr>						PreviewFrame;
		public event Action								VideoError;
		public event Action								StartCaptureError;
		#endregion

		private ICameraDevice	_native;

		///= Constructor / Destructor
		public CameraDevice(ICameraDevice native)
		{
			_native = native;
		}

		~CameraDevice()
		{
			Dispose();
		}

		///= IDisposable
		public void Dispose()
		{
			lock (_syncObject)
			{
				if (_native != null)
				{
					Marshal.ReleaseComObject(_native);
					_native = null;
				}
			}
		}

		///= Public interface
		public bool setupFormat(int width, int height)
		{
			// Zeroes width, height and stride so IsValid stays false unless native code writes a
			// nonzero stride.
			_captureFormat.reset();
			// Native code fills _captureFormat in place; 0 means success, and only then is the
			// pixel format code mapped to a WPF PixelFormat.
			if (_native.setupFormat(width, height, ref _captureFormat) == 0)
			{
				_captureFormat.validateFormats();
				return true;
			}
			return false;
		}
		private CaptureFormat	_captureFormat;
		public CaptureFormat	CurrentFormat { get { return _captureFormat; } }

		public void startCapture(States state)
		{
			// GetIUnknownForObject adds a reference; Release drops it after setCallback, leaving
			// only references the native side keeps.
			IntPtr callback = Marshal.GetIUnknownForObject(this);
			_native.setCallback(callback);
			Marshal.Release(callback);
			// Set before the first request so the first completed frame is judged by this state.
			_state = state;

			// request frames
			_native.requestFrame();
		}

		public void forceSetState(States state)
		{
			_state = state;
		}

		///////////////////////////////////////
		#region IRequestFrameCallback
		private bool _requested = false;
		// called by MFCapture when frame is grabbed
		public void frameComplete(IntPtr data, int stride, int bufferSize)
		{
			// Cleared first so the getNextFrame call at the end always issues a new request.
			_requested = false;

			// check if _state allows frame grab to be processed
			if (data != IntPtr.Zero)
			{
				// Frames with data reach NewFrame only in Capture or ForceNewFrame, and both
				// switch back to Preview first, so one frame is delivered per such state; None and
				// Preview frames are dropped.
				switch (_state)
				{
					case States.Preview:
						break;

					case States.Capture:
					case States.ForceNewFrame:
						_state = States.Preview;
						processFrame(data, stride, bufferSize);
						break;
				}
			}
			else
			{
				// when we run for the first time, we may not be initialized
				// but this setting works for us
				if (_state == States.ForceNewFrame)
				{
					// With no data only ForceNewFrame is resolved, and the zero pointer is still
					// passed on, so NewFrame handlers must accept IntPtr.Zero.
					_state = States.Preview;
					processFrame(data, stride, bufferSize);
				}
			}
			// get next frame
			getNextFrame();
		}

		private void processFrame(IntPtr data, int stride, int bufferSize)
		{
			NewFrame?.Invoke(data, stride, bufferSize);
		}

		public bool isSetOnNewFrame() { return NewFrame != null; }

		private void getNextFrame()
		{
			// _requested stays true until the next frameComplete, so a takePhoto during an
			// outstanding request does not queue a second one.
			if (!_requested)
			{
				_requested = true;
				Utils.execInDispatcher(nextFrame);
			}
		}

		private void nextFrame()
		{
			lock (_syncObject)
			{
				// After Dispose _native is null and no request is made, which ends the frame loop.
				_native?.requestFrame();
			}
		}

		public void stop()
		{
			// State goes to None before the native stop, so a frame completing meanwhile is not
			// delivered.
			_state = States.None;
			lock (_syncObject)
			{
				_native?.stop();
			}
		}
		#endregion

		public void takePhoto()
		{
			// The next completed frame goes once through NewFrame, then the state returns to
			// Preview.
			_state = States.Capture;
			getNextFrame();
		}


		///= Internals
		internal ICameraDevice NativePart { get { return _native; } }
		private object _syncObject = new object();

		// Callback: handle error
		public void onError(int error)
		{
			// error is an HRESULT, turned into an exception only for its log text.
			Exception ex = Marshal.GetExceptionForHR(error);
			Logging.LOG($"MF error: {ex}");
			VideoError?.Invoke();
		}

		// Callback: start stream failed, setup new device
		public void startStreamError()
		{
			StartCaptureError?.Invoke();
		}

		// Callback: we downloaded a new preview frame
		public void preview(IntPtr previewSample)
		{
			Dispatcher dispatcher = Application.Current?.Dispatcher;
			// check if application is shutting down, if so don't attempt to access camera or it will hang up forever
			if ((dispatcher == null) || dispatcher.HasShutdownStarted)
			{
				// Every sample given to preview must be freed exactly once; this path frees it
				// without raising PreviewFrame.
				freeNativeSample(previewSample);
				return;
			}

			// move to the main thread
			Utils.execInDispatcher(() => performPreview(previewSample));
		}

		private void performPreview(IntPtr previewSample)
		{
			PreviewFrame?.Invoke(previewSample);
			// Freed as soon as handlers return, so PreviewFrame handlers must copy what they need
			// synchronously, as RenderWindow does through copySampleData.
			freeNativeSample(previewSample);
		}

		///. Free IMFSample - we allocate it in MFDevice
		private void freeNativeSample(IntPtr sample)
		{
			lock(_syncObject)
			{
				_native?.freeLockedSample(sample); // safe to call even if null
			}
		}

		/// <summary>
		/// Copies a preview sample into the caller's buffer at the given stride; does nothing once
		/// disposed.
		/// </summary>
		public void copySampleData(IntPtr destination, int stride, IntPtr sample)
		{
			lock (_syncObject)
			{
				_native?.copySampleData(destination, stride, sample);
			}
		}
	}
}
