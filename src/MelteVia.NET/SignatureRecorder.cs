/*
 * Records a signature on a scanner and turns the native preview and scan callbacks into .NET
 * events. The constructor sets the sign rectangle and registers both static callbacks with
 * Context. Each callback turns that context back into its recorder through GCHandle.FromIntPtr.
 * StartRecord, StopRecord and ResetRecord each forward to one native call on the scanner's handle.
 * Dispose unregisters both callbacks by passing zero pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace MelteVia.NET {

	public sealed class SignatureImageAvailableEventArgs : EventArgs {

		internal SignatureImageAvailableEventArgs(Image image, TouchAction action, float x, float y, uint time) {
			Image = image;
			Action = action;
			X = x;
			Y = y;
			Time = time;
		}

		public Image Image { get; private set; }
		public TouchAction Action { get; private set; }
		public float X { get; private set; }
		public float Y { get; private set; }
		public uint Time { get; private set; }

	}

	public sealed class SignatureRecorder : ContextObject {

		readonly Scanner m_Scanner;
		/// <summary>
		/// The delegates are kept in fields for the recorder's lifetime, so the function pointers
		/// handed to native code keep their delegates from being collected while native code can
		/// call them.
		/// </summary>
		readonly SafeNativeMethods.TL_CallbackSignaturePreviewAvailable m_PreviewImageAvailableCallback = OnPreviewImageAvailableCallback;
		readonly SafeNativeMethods.TL_CallbackSignatureScanAvailable m_ScanImageAvailableCallback = OnScanImageAvailableCallback;

		internal SignatureRecorder(Scanner scanner, int signRectX, int signRectY, int signRectWidth, int signRectHeight, int previewImageWidth, int previewImageHeight, int previewImagePenWidth, int scanImageWidth, int scanImageHeight, int scanImagePenWidth) {
			if(scanner == null) throw new ArgumentNullException("scanner");
			m_Scanner = scanner;
			int handle = scanner.Handle;
			Assert.Succeeded(SafeNativeMethods.TL_Signature_SetSignRect(handle, signRectX, signRectY, signRectWidth, signRectHeight));
			Assert.Succeeded(SafeNativeMethods.TL_Signature_RegisterCallbackPreviewImage(handle, Marshal.GetFunctionPointerForDelegate(m_PreviewImageAvailableCallback), Context, previewImageWidth, previewImageHeight, previewImagePenWidth));
			Assert.Succeeded(SafeNativeMethods.TL_Signature_RegisterCallbackScanImage(handle, Marshal.GetFunctionPointerForDelegate(m_ScanImageAvailableCallback), Context, scanImageWidth, scanImageHeight, scanImagePenWidth));
		}

		protected override void Dispose(bool disposing) {
			if(IsDisposed) return;
			// Unregistering needs the scanner's handle, so it is skipped once the scanner is
			// disposed. Any failure is swallowed so that Dispose, even from the finalizer, still
			// reaches base.Dispose.
			try {
				if(!m_Scanner.IsDisposed) {
					int handle = m_Scanner.Handle;
					SafeNativeMethods.TL_Signature_RegisterCallbackPreviewImage(handle, IntPtr.Zero, IntPtr.Zero, 0, 0, 0);
					SafeNativeMethods.TL_Signature_RegisterCallbackScanImage(handle, IntPtr.Zero, IntPtr.Zero, 0, 0, 0);
				}
			} catch { }
			base.Dispose(disposing);
		}

		public event EventHandler<SignatureImageAvailableEventArgs> PreviewImageAvailable;
		public event EventHandler<SignatureImageAvailableEventArgs> ScanImageAvailable;

		public void StartRecord() {
			Assert.Succeeded(SafeNativeMethods.TL_Signature_StartRecord(m_Scanner.Handle));
		}

		public void StopRecord() {
			Assert.Succeeded(SafeNativeMethods.TL_Signature_StopRecord(m_Scanner.Handle));
		}

		public void ResetRecord() {
			Assert.Succeeded(SafeNativeMethods.TL_Signature_ResetRecord(m_Scanner.Handle));
		}

		/// <summary>
		/// A context whose target is not a SignatureRecorder is ignored. Exceptions from converting
		/// the image or from handlers go to OnCallbackFailed instead of propagating into the native
		/// caller.
		/// </summary>
		static void OnPreviewImageAvailableCallback(IntPtr context, int image, TouchAction action, float x, float y, uint time) {
			var listener = GCHandle.FromIntPtr(context).Target as SignatureRecorder;
			if(listener == null) return;
			try {
				var e = new SignatureImageAvailableEventArgs(Image.FromImageHandle(image), action, x, y, time);
				var handler = listener.PreviewImageAvailable;
				if(handler != null) handler(listener, e);
			}
			catch(Exception ex) {
				listener.OnCallbackFailed(new CallbackFailedEventArgs(ex));
			}
		}

		static void OnScanImageAvailableCallback(IntPtr context, int image) {
			var listener = GCHandle.FromIntPtr(context).Target as SignatureRecorder;
			if(listener == null) return;
			try {
				// The scan callback carries no touch data, so the args get TouchAction.NONE and
				// zeros for X, Y and Time.
				var e = new SignatureImageAvailableEventArgs(Image.FromImageHandle(image), TouchAction.NONE, 0, 0, 0);
				var handler = listener.ScanImageAvailable;
				if(handler != null) handler(listener, e);
			}
			catch(Exception ex) {
				listener.OnCallbackFailed(new CallbackFailedEventArgs(ex));
			}
		}

	}

}
