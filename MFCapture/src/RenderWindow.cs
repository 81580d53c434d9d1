/*
 * A WPF Image that shows a camera's live preview. attachCamera subscribes to the camera's
 * PreviewFrame and builds a WriteableBitmap from its CurrentFormat, and each preview sample is
 * then copied by native code straight into the bitmap's back buffer.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Windows;

namespace MFCapture
{
	public class RenderWindow : Image
	{
		// Created at runtime from XAML
		public RenderWindow()
		{
		}

		///= Public Interface
		// attach the video capture device to be rendered in this widget
		public void attachCamera(CameraDevice camera)
		{
			// The old camera is unsubscribed so only one camera drives this bitmap.
			if (_camera != null)
			{
				_camera.PreviewFrame -= onPreviewFrame;
			}
			_camera = camera;
			createBitmap();
			_camera.PreviewFrame += onPreviewFrame;
		}


		///= Internals
		// called by the CameraDevice when new frame is available
		private void onPreviewFrame(IntPtr sample)
		{
			// skip if pointer is null
			if (sample == IntPtr.Zero)
				return;

			// the format may have become valid only after attachCamera
			if (_bmp == null)
				createBitmap();
			// Still no valid format, so the frame is skipped.
			if (_bmp == null)
				return;

			// copy frame into bitmap
			CaptureFormat format = _camera.CurrentFormat;
			try
			{
				// The back buffer may only be written while locked; Unlock in finally keeps the
				// bitmap usable if the copy throws, and then shows the dirty area.
				_bmp.Lock();

				_camera.copySampleData(_bmp.BackBuffer, _bmp.BackBufferStride, sample);

				// specify the area of the bitmap that changed
				_bmp.AddDirtyRect(new Int32Rect(0, 0, format.width, format.height));
			}
			finally
			{
				// release the bitmap
				_bmp.Unlock();
			}
		}

		///. Create bitmap to match incoming frames
		private void createBitmap()
		{
			// No bitmap is built until native code reports a nonzero stride.
			if (_camera == null || !_camera.CurrentFormat.IsValid)
				return;

			// create a writeable bitmap matching the capture format
			CaptureFormat format = _camera.CurrentFormat;
			// 96 DPI makes one bitmap pixel one device-independent unit.
			_bmp = new WriteableBitmap(format.width, format.height,
				96.0, 96.0, format.wpfFormat, null);
			Source = _bmp;
		}

		[DllImport("kernel32.dll", EntryPoint = "CopyMemory", SetLastError = true)]
		public static extern void CopyMemory(IntPtr dest, IntPtr src, int count);

		private WriteableBitmap _bmp = null;
		private CameraDevice _camera = null;
	}
}
