/*
 * Wraps a native audio device COM object so it can be handed to capture device creation, and
 * releases it once; Dispose nulls the reference so repeat calls do nothing.
 */
using System.Runtime.InteropServices;

namespace MFCapture
{
	public class AudioDevice : System.IDisposable
	{
		public AudioDevice(IAudioDevice native)
		{
			_native = native;
		}

		~AudioDevice()
		{
			Dispose();
		}

		///= Internals
		internal IAudioDevice NativePart { get { return _native; } }
		private IAudioDevice _native;

		///= IDisposable
		public void Dispose()
		{
			if (_native != null)
			{
				Marshal.ReleaseComObject(_native);
				_native = null;
			}
		}
	}
}
