/*
 * Declares the COM contracts between this library and MFCaptureCore.dll. IMFCore, ICameraDevice,
 * IAudioDevice and ICaptureDevice are native objects called from C#, while IManagedCallback and
 * IRequestFrameCallback are implemented by MFCore and CameraDevice and called by native code.
 * These interfaces derive only from IUnknown, so method order sets the vtable slots and must match
 * the native side, as must the GUIDs. PreserveSig int results are HRESULTs with 0 meaning success,
 * which CameraDevice.setupFormat checks.
 */
using System.Runtime.InteropServices;

namespace MFCapture
{
	// only supporting those for now
	public enum WpfSupportedFormats
	{
		/// <summary>
		/// These numbers are what native code writes into CaptureFormat.format; validateFormats
		/// maps each to a WPF PixelFormat.
		/// </summary>
		FMT_RGB555 = 0,
		FMT_RGB565 = 1,
		FMT_RGB24 = 2,
		FMT_RGB32 = 3,
		FMT_ARGB32 = 4
	}

	/// <summary>
	/// COM access
	/// </summary>
	[ComImport]
	[Guid("32414394-1457-49E8-8B5A-9A74304C431A")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICameraDevice
	{
		/// <summary>Setup capture format, this should be done just after initialization
		/// If format change occurs during capture, we only signal that format was changed and current frame can't be used.
		/// Expect it in the next frame</summary>
		/// <param name="width">Width in pixels</param>
		/// <param name="height">Height in pixels</param>
		/// <param name="outFmt">Struct to receive new format</param>
		[PreserveSig]
		int setupFormat(int width, int height, ref CaptureFormat outFmt);

		/// <summary>Implemented in C#! Other end of this connection</summary>
		/// <param name="handler">IRequestFrameCallback</param>
		[PreserveSig]
		int setCallback(System.IntPtr handler);

		/// <summary>Request frame to be grabbed from stream</summary>
		[PreserveSig]
		int requestFrame();

		/// <summary>
		/// Stops the native stream; CameraDevice sets its state to None before calling it.
		/// </summary>
		[PreserveSig]
		int stop();

		//*** Frame Preview

		/// <summary> Copies the data of a preview sample into the destination buffer </summary>
		[PreserveSig]
		int copySampleData(System.IntPtr destination, int destinationStride, System.IntPtr sourceSample);

		/// <summary> Frees a preview sample allocated on the native side </summary>
		[PreserveSig]
		int freeLockedSample(System.IntPtr sample);
	}


	/// <summary>
	/// COM access. No member is called from managed code; the IID has to be the one MFCaptureCore.dll
	/// gives its audio device (not in this repository), so the value here is a placeholder.
	/// </summary>
	[ComImport]
	[Guid("4C1B7E52-9A3D-4F61-8E27-B5D0C93A6F14")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IAudioDevice
	{
	}

	/// <summary>
	/// Recorder made by IMFCore.createCaptureDevice from a camera and an audio device; the file
	/// name is marshalled as a UTF-16 string.
	/// </summary>
	[ComImport]
	[Guid("6064F7B6-834F-40EC-ADDC-2FCC80A7542C")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICaptureDevice
	{
		/// <summary>
		///  we are recording everything available on a device, 
		/// </summary>
		[PreserveSig]
		void startCapture([MarshalAs(UnmanagedType.LPWStr)]string fileName);

		[PreserveSig]
		void stop();
	}


	/// <summary>
	/// Root native object, returned by CreateMFCore. The refresh methods rebuild the device lists,
	/// and the index for the name and ID getters runs from 0 to count minus one.
	/// </summary>
	[ComImport]
	[Guid("08D3598F-B32E-47D7-A36D-1D1389A182B9")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMFCore
	{
		/// <summary> Number of video devices on the system</summary>
		[PreserveSig]
		int getVideoDevicesCount();

		/// <summary> Single video device </summary>
		[PreserveSig]
		string getVideoDeviceName(int idx);

		[PreserveSig]
		string getVideoDeviceID(int idx);

		[PreserveSig]
		void refreshVideoDeviceList();

		/// <summary>
		/// Returns null when no camera can be created, which MFCore.createCameraDevice passes on as
		/// null.
		/// </summary>
		[PreserveSig]
		ICameraDevice createCameraDevice(string camDeviceID);

		//******* Audio

		/// <summary> Number of audio devices on the system</summary>
		[PreserveSig]
		int getAudioDevicesCount();

		/// <summary> Single audio device </summary>
		[PreserveSig]
		string getAudioDeviceName(int idx);

		[PreserveSig]
		string getAudioDeviceID(int idx);

		[PreserveSig]
		void refreshAudioDeviceList();

		[PreserveSig]
		IAudioDevice createAudioDevice(string audioDeviceID);

		/// <summary>
		/// Takes the native parts of both wrappers, so a disposed wrapper would pass null.
		/// </summary>
		[PreserveSig]
		ICaptureDevice createCaptureDevice(ICameraDevice camera, IAudioDevice audio);
	};


	/// <summary>
	/// COM access
	/// </summary>
	[ComImport]
	[ComVisible(true)]
	[Guid("ADC40E78-BF75-4004-9C2C-8DD338A31579")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IManagedCallback
	{
		/// <summary>Device list changed </summary>
		void deviceListChanged();

		/// <summary>Unrecoverable error, we can only retry </summary>
		void onException([MarshalAs(UnmanagedType.LPStr)] string error, int errorID, int hr);
	}

	/// <summary>
	/// COM access
	/// </summary>
	[ComImport]
	[ComVisible(true)]
	[Guid("A094479C-DD62-4301-83C5-0CE30F0C808B")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IRequestFrameCallback
	{
		/// <param name="buffer">Array of bytes ( or null when stopped )</param>
		/// <param name="stride">Distance between rows in pixels</param>
		/// <param name="bufferSize">Total size of the array</param>
		void frameComplete(System.IntPtr buffer, int stride, int bufferSize);

		/// <summary>Unrecoverable error, we can only retry </summary>
		void onError(int error);

		/// <summary>New capture device might start ok </summary>
		void startStreamError();

		/// <summary>new sample for preview </summary>
		void preview(System.IntPtr previewSample);
	};
}
