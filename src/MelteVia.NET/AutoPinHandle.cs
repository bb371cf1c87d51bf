/*
 * Pins an object with a GCHandle so its address stays fixed, and the explicit IntPtr cast returns
 * that address, valid until Dispose unpins it.
 */
using System;
using System.Runtime.InteropServices;

namespace MelteVia.NET {

	sealed class AutoPinHandle : IDisposable {

		readonly GCHandle m_Handle;

		public AutoPinHandle(object obj) {
			m_Handle = GCHandle.Alloc(obj, GCHandleType.Pinned);
		}

		public void Dispose() {
			if(m_Handle.IsAllocated) m_Handle.Free();
		}

		public static explicit operator IntPtr(AutoPinHandle instance) {
			return instance.m_Handle.AddrOfPinnedObject();
		}

	}

}
