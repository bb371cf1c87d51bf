/*
 * Gives each instance a normal GCHandle, allocated in the constructor and freed on Dispose, whose
 * IntPtr form serves as a context pointer that native callbacks can map back to the object; the
 * handle keeps the object reachable until then. Context throws once disposed. CallbackFailed lets
 * subclasses report exceptions caught while handling callbacks instead of letting them escape.
 */
using System;
using System.Runtime.InteropServices;

namespace MelteVia.NET {

	public abstract class ContextObject : Disposable {

		GCHandle m_Handle;

		public ContextObject() {
			m_Handle = GCHandle.Alloc(this);
		}

		protected override void Dispose(bool disposing) {
			if(IsDisposed) return;
			if(m_Handle.IsAllocated) m_Handle.Free();
			base.Dispose(disposing);
		}

		public IntPtr Context {
			get {
				if(IsDisposed) throw new ObjectDisposedException(null);
				return (IntPtr)m_Handle;
			}
		}

		public event EventHandler<CallbackFailedEventArgs> CallbackFailed;

		protected void OnCallbackFailed(CallbackFailedEventArgs e) {
			var handler = CallbackFailed;
			if(handler == null) return;
			handler(this, e);
		}

	}

	public sealed class CallbackFailedEventArgs : EventArgs {

		internal CallbackFailedEventArgs(Exception exception) {
			Exception = exception;
		}

		public Exception Exception { get; private set; }

	}

}
