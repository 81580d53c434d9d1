/*
 * Owns the single native core object and is the entry point for device lookup and creation. The
 * constructor hands this object to CreateMFCore as the IManagedCallback, through which native code
 * reports device list changes, raised as DeviceChanged, and errors, which are logged. Device lists
 * are rebuilt from the native side on each call.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using ToolboxCommon;

namespace MFCapture
{
	public class MFCore : IManagedCallback, System.IDisposable
	{
		#region Native part
		[DllImport("MFCaptureCore.dll", CallingConvention = CallingConvention.StdCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		private static extern IMFCore CreateMFCore(IntPtr callback);
		#endregion

		///= Constructor / Destructor
		public MFCore()
		{
			// The IUnknown reference added here is released once CreateMFCore returns.
			IntPtr callback = Marshal.GetIUnknownForObject(this);
			_native = CreateMFCore(callback);
			Marshal.Release(callback);
		}

		~MFCore()
		{
			Dispose();
		}

		static MFCore _instance = null;
		/// <summary>
		/// Created on first access and kept afterwards; CaptureDevice's constructor reaches native
		/// code through it.
		/// </summary>
		public static MFCore Instance
		{
			get
			{
				if (_instance == null)
					_instance = new MFCore();

				return _instance;
			}
		}

		public List<DeviceInfo> getVideoDevices()
		{
			// Refreshing first makes count, names and IDs come from one current list; zero devices
			// gives an empty list.
			_native.refreshVideoDeviceList();
			List<DeviceInfo> list = new List<DeviceInfo>();
			int count = _native.getVideoDevicesCount();
			for (int i = 0; i < count; i++)
			{
				list.Add(new DeviceInfo { Name = _native.getVideoDeviceName(i), ID = _native.getVideoDeviceID(i) });
			}
			return list;
		}

		public List<DeviceInfo> getAudioDevices()
		{
			_native.refreshAudioDeviceList();
			List<DeviceInfo> list = new List<DeviceInfo>();
			int count = _native.getAudioDevicesCount();
			for (int i = 0; i < count; i++)
			{
				list.Add(new DeviceInfo { Name = _native.getAudioDeviceName(i), ID = _native.getAudioDeviceID(i) });
			}
			return list;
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

		// starting camera
		public CameraDevice createCameraDevice(string camDeviceID)
		{
			ICameraDevice cam = _native.createCameraDevice(camDeviceID);
			if (cam == null)
				return null;

			return new CameraDevice(cam);
		}

		public IAudioDevice createAudioDevice(string audioDeviceID)
		{
			return _native.createAudioDevice(audioDeviceID);
		}

		internal ICaptureDevice createCaptureDevice(CameraDevice camera, AudioDevice audio)
		{
			return _native.createCaptureDevice(camera.NativePart, audio.NativePart);
		}

		#region Callbacks
		// Device list changed i.e. cable disconnected
		public event Action DeviceChanged;

		public void deviceListChanged()
		{
			DeviceChanged?.Invoke();
		}

		// generic exception
		public void onException(string error, int errorID, int hr)
		{
			// A non-failure hr gives no exception, so only hr in hex and the error ID are logged.
			Exception ex = Marshal.GetExceptionForHR(hr);
			if (ex != null)
			{
				Logging.PTLog("{0}, err={1}, hr={2}, details={3}", error, (MFCaptureErrors.CaptureErrors)errorID, hr, ex.Message);
			} else
				Logging.PTLog("{0:X}, err={1}", hr, (MFCaptureErrors.CaptureErrors)errorID);
		}
		#endregion

		#region Private
		private IMFCore _native;
		#endregion
	}
}
