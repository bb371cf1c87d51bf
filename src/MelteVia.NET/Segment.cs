/*
 * Describes one segment of a segmentation result: the constructor reads its finger set, origin and
 * image size through the owning Segmentation's Handle and caches them, and GetData later fetches
 * and copies the pixel bytes. The Segmentation reference is kept so GetData can query the same
 * index again.
 */
using System;
using System.Runtime.InteropServices;

namespace MelteVia.NET {
	public sealed class Segment {

		readonly Segmentation m_Segmentation;
		readonly int m_Index;

		internal Segment(Segmentation segmentation, int index) {

			if (segmentation == null) throw new ArgumentNullException("segmentation");
			
			m_Segmentation = segmentation;
			m_Index = index;

			int handle = m_Segmentation.Handle;

			FingerSetId fingerSet;
			Assert.Succeeded(SafeNativeMethods.TL_Segmentation_GetFingerSet(handle, index, out fingerSet));

			int originX, originY;
			Assert.Succeeded(SafeNativeMethods.TL_Segmentation_GetSegmentOrigin(handle, index, out originX, out originY));

			int width;
			Assert.Succeeded(SafeNativeMethods.TL_Segmentation_GetImageWidth(handle, index, out width));

			int height;
			Assert.Succeeded(SafeNativeMethods.TL_Segmentation_GetImageHeight(handle, index, out height));

			FingerSet = fingerSet;
			OriginX = originX;
			OriginY = originY;
			Width = width;
			Height = height;

		}

		public FingerSetId FingerSet { get; private set; }
		public int OriginX { get; private set; }
		public int OriginY { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }

		/// <summary>
		/// Copies Width * Height bytes, one per pixel, from the native buffer into a new array on
		/// every call; a 200 by 300 segment yields 60000 bytes.
		/// </summary>
		public byte[] GetData() {
			IntPtr ptrData;
			Assert.Succeeded(SafeNativeMethods.TL_Segmentation_GetImageData(m_Segmentation.Handle, m_Index, out ptrData));
			var result = new byte[Width * Height];
			Marshal.Copy(ptrData, result, 0, result.Length);
			return result;
		}

	}
}
