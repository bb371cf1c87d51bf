/*
 * Lists, adds and deletes licenses through native calls, either stored locally or on one scanner
 * whose Handle is passed to each call. GetLicenses receives a native license array, copies it into
 * managed License values with MarshalReader, and frees the native array in finally whenever a
 * pointer came back, including when reading throws.
 */
using System;

namespace MelteVia.NET {
	public sealed class LocalLicenseManager {

		internal LocalLicenseManager() {
		}

		public License[] GetLicenses() {
			IntPtr ptrLicenseArray = IntPtr.Zero;
			try {
				Assert.Succeeded(SafeNativeMethods.TL_License_GetLocalLicenses(out ptrLicenseArray));
				return new MarshalReader(ptrLicenseArray).ReadPtrArray<License>();
			} finally {
				if(ptrLicenseArray != IntPtr.Zero) {
					SafeNativeMethods.TL_License_FreeLicenses(ptrLicenseArray);
				}
			}
		}

		/// <summary>
		/// The path goes to native code unchanged; any failure surfaces as MelteViaException.
		/// </summary>
		public void AddLicense(string path) {
			Assert.Succeeded(SafeNativeMethods.TL_License_AddLocalLicense(path));
		}

		public void DeleteLicense(License license) {
			Assert.Succeeded(SafeNativeMethods.TL_License_DeleteLocalLicense(ref license));
		}

	}

	/// <summary>
	/// Every call reads Scanner.Handle, so use after the scanner is disposed throws
	/// ObjectDisposedException.
	/// </summary>
	public sealed class ScannerLicenseManager {

		readonly Scanner m_Scanner;

		internal ScannerLicenseManager(Scanner scanner) {
			if(scanner == null) throw new ArgumentNullException("scanner");
			m_Scanner = scanner;
		}

		public License[] GetLicenses() {
			IntPtr ptrLicenseArray = IntPtr.Zero;
			try {
				Assert.Succeeded(SafeNativeMethods.TL_License_GetScannerLicenses(m_Scanner.Handle, out ptrLicenseArray));
				return new MarshalReader(ptrLicenseArray).ReadPtrArray<License>();
			}
			finally {
				if(ptrLicenseArray != IntPtr.Zero) {
					SafeNativeMethods.TL_License_FreeLicenses(ptrLicenseArray);
				}
			}
		}

		public void AddLicense(string path) {
			Assert.Succeeded(SafeNativeMethods.TL_License_AddScannerLicense(m_Scanner.Handle, path));
		}

		public void DeleteLicense(License license) {
			Assert.Succeeded(SafeNativeMethods.TL_License_DeleteScannerLicense(m_Scanner.Handle, ref license));
		}

	}

}
