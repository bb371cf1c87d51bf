/*
 * Copies native images into managed Image objects and carries them, with scan feedback and
 * evaluation, in event args. Both factory methods read width, height and the data pointer, copy
 * the pixel bytes into a new array, and release the native image in finally, so the handle is
 * released whether the copy succeeds or throws; a failed release is only written to debug output.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace MelteVia.NET {
	public sealed class Image {

		/// <summary>
		/// Takes the data array as given; the factory methods size it from width, height and
		/// format.
		/// </summary>
		public Image(int width, int height, byte[] data, ImageFormat format) {
			Width = width;
			Height = height;
			Data = data;
			Format = format;
		}
		public int Width { get; private set; }
		public int Height { get; private set; }
		public byte[] Data { get; private set; }
		public ImageFormat Format { get; private set; }

		/// <summary>
		/// Assumes GRAY8, one byte per pixel, without asking native code for the format.
		/// </summary>
		internal static Image FromGrayscaleImageHandle(int handle) {
			try {
				int width;
				Assert.Succeeded(SafeNativeMethods.TL_GrayscaleImage_GetWidth(handle, out width));
				int height;
				Assert.Succeeded(SafeNativeMethods.TL_GrayscaleImage_GetHeight(handle, out height));
				IntPtr ptrData;
				Assert.Succeeded(SafeNativeMethods.TL_GrayscaleImage_GetData(handle, out ptrData));
				byte[] data = new byte[width * height];
				Marshal.Copy(ptrData, data, 0, data.Length);
				return new Image(width, height, data, ImageFormat.GRAY8);
			}
			finally {
				if(!SafeNativeMethods.TL_GrayscaleImage_Release(handle)) Debug.WriteLine("Failed to release image");
			}
		}

		internal static Image FromImageHandle(int handle) {
			try {
				int width;
				Assert.Succeeded(SafeNativeMethods.TL_Image_GetWidth(handle, out width));
				int height;
				Assert.Succeeded(SafeNativeMethods.TL_Image_GetHeight(handle, out height));
				IntPtr ptrData;
				Assert.Succeeded(SafeNativeMethods.TL_Image_GetData(handle, out ptrData));
				ImageFormat format;
				Assert.Succeeded(SafeNativeMethods.TL_Image_GetFormat(handle, out format));
				int dataByteCount = 0;
				// Byte count depends on format: one byte per pixel for GRAY8, four for ARGB32, so
				// a 100 by 50 ARGB32 image copies 20000 bytes; any other format throws
				// NotSupportedException.
				switch(format) {
					case ImageFormat.GRAY8: dataByteCount = width * height; break;
					case ImageFormat.ARGB32: dataByteCount = width * height * 4; break;
					default: throw new NotSupportedException();
				}
				byte[] data = new byte[dataByteCount];
				Marshal.Copy(ptrData, data, 0, data.Length);
				return new Image(width, height, data, format);
			}
			finally {
				if(!SafeNativeMethods.TL_Image_Release(handle)) Debug.WriteLine("Failed to release image");
			}
		}

	}

	public sealed class ImageAvailableEventArgs : EventArgs {

		internal ImageAvailableEventArgs(Image image, ImageContentFeedback feedback, Evaluation evaluation) {
			Image = image;
			Feedback = feedback;
			Evaluation = evaluation;
		}

		public Image Image { get; private set; }

		public ImageContentFeedback Feedback { get; private set; }

		public Evaluation Evaluation { get; private set; }

	}

}
