/*
 * Splits a finger image into segments through native calls and owns the resulting handle. The
 * constructor pins data only for the extraction call, then asks for the segment count and builds
 * one Segment per index, each holding this object. Dispose releases the native segments once and
 * then nulls the handle.
 */
using System;
using System.Linq;

namespace MelteVia.NET {

	public sealed class Segmentation : Disposable {

		int? m_Handle;

		public Segmentation(FingerSetId fingerSet, int width, int height, byte[] data, FingerId missingFingers) {
			int handle;
			using(var pin = new AutoPinHandle(data)) {
				Assert.Succeeded(SafeNativeMethods.TL_Segmentation_ExtractSegmentsFromImage(fingerSet, width, height, (IntPtr)pin, missingFingers, out handle));
			}
			// The handle is stored only after extraction succeeds, so a failed call leaves nothing
			// for Dispose to release.
			m_Handle = handle;

			int count;
			Assert.Succeeded(SafeNativeMethods.TL_Segmentation_GetSegmentsCount(handle, out count));
			Segments = Enumerable.Range(0, count).Select(index => new Segment(this, index)).ToArray();
		}

		protected override void Dispose(bool disposing) {
			if(IsDisposed) return;
			if(m_Handle.HasValue) {
				SafeNativeMethods.TL_Segmentation_ReleaseSegments(m_Handle.Value);
				m_Handle = null;
			}
			base.Dispose(disposing);
		}

		public int Handle {
			get {
				// After Dispose, m_Handle is null; this check throws ObjectDisposedException
				// before .Value would throw InvalidOperationException.
				if(IsDisposed) throw new ObjectDisposedException(typeof(Segmentation).Name);
				return m_Handle.Value;
			}
		}

		public Segment[] Segments { get; private set; }

	}

}
