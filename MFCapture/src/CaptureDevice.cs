/*
 * Builds a native recorder from a camera and an audio wrapper through MFCore.Instance and forwards
 * start and stop to it; startCapture takes the output file name, and Dispose releases the COM
 * object once.
 */
using System;
using System.Runtime.InteropServices;

namespace MFCapture
{
	public class CaptureDevice : System.IDisposable
	{
		#region interface

		///= Constructor / Destructor
		public CaptureDevice(CameraDevice camera, AudioDevice audio)
		{
			_native = MFCore.Instance.createCaptureDevice(camera, audio);
		}

		~CaptureDevice()
		{
			Dispose();
		}

		public void startCapture(string fileName)
		{
			_native.startCapture(fileName);
		}

		public void stopCapture()
		{
			_native.stop();
		}

		///= IDisposable
		public void Dispose()
		{
			if (_native != null)
			{
				Marshal.ReleaseComObject(_native);
				_native = null;
			}
		}
		#endregion

		private ICaptureDevice _native;
	}
}
