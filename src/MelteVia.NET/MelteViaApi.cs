/*
 * Static entry points into the native TL_ functions. Most methods call one native function and
 * hand its status to Assert.Succeeded before building the result. Strings come back through
 * StringBuilders sized TL_MAX_STRING_SIZE + 1. GetLastError reads the last native error into an
 * Error, and OpenScanner wraps the returned handle in a Scanner.
 */
using System;
using System.Text;

namespace MelteVia.NET {

	public static class MelteViaApi {

		static readonly LocalLicenseManager s_LocalLicenseManager = new LocalLicenseManager();

		public static LocalLicenseManager LocalLicenseManager {
			get { return s_LocalLicenseManager; }
		}

		public static Error GetLastError() {
			ErrorType type;
			int code;
			// The extra character leaves room for the terminating null after a message of
			// TL_MAX_STRING_SIZE characters.
			var message = new StringBuilder(SafeNativeMethods.TL_MAX_STRING_SIZE + 1);
			SafeNativeMethods.TL_GetLastError(out type, message, out code);
			return new Error() { ErrorType = type, Message = message.ToString(), Code = code };
		}

		public static void Initialize() {
			Assert.Succeeded(SafeNativeMethods.TL_Initialize());
		}

		public static string[] GetScannerList() {
			IntPtr ptrList = IntPtr.Zero;
			// The finally frees the native list even when Assert.Succeeded or the read throws. The
			// zero check skips freeing when the call never set a pointer.
			try {
				Assert.Succeeded(SafeNativeMethods.TL_GetScannerList(out ptrList));
				return new MarshalReader(ptrList).ReadStringAnsiArray();
			} finally {
				if(ptrList != IntPtr.Zero) {
					SafeNativeMethods.TL_FreeScannerList(ptrList);
				}
			}
		}

		public static ScannerType GetScannerType(string serial) {
			ScannerType type;
			Assert.Succeeded(SafeNativeMethods.TL_GetScannerType(serial, out type));
			return type;
		}

		public static string GetScannerTypeName(ScannerType type) {
			var name = new StringBuilder(SafeNativeMethods.TL_MAX_STRING_SIZE + 1);
			// ident is filled by the native call, but only name is returned.
			var ident = new StringBuilder(SafeNativeMethods.TL_MAX_STRING_SIZE + 1);
			Assert.Succeeded(SafeNativeMethods.TL_GetScannerTypeInformation(type, name, ident));
			return name.ToString();
		}

		public static Scanner OpenScanner(string serial) {
			int handle;
			Assert.Succeeded(SafeNativeMethods.TL_OpenScanner(out handle, serial));
			return new Scanner(handle);
		}

	}

}
