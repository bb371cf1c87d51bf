/*
 * Drives the scanner's touch display: a background image, touch buttons and monitoring of those
 * buttons, each a native call on the scanner's handle. RegisterButton wraps the caller's Action in
 * a delegate that sends exceptions to OnCallbackFailed. It keeps that delegate in
 * m_ButtonCallbacks until UnregisterButtons clears the list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MelteVia.NET {

	public sealed class TouchDisplay : ContextObject {

		readonly Scanner m_Scanner;
		// Keeps the callback of each registered button alive while the scanner can call it.
		readonly List<SafeNativeMethods.TL_CallbackButtonTouched> m_ButtonCallbacks = new List<SafeNativeMethods.TL_CallbackButtonTouched>();

		internal TouchDisplay(Scanner scanner) {
			if(scanner == null) throw new ArgumentNullException("scanner");
			m_Scanner = scanner;
		}

		public void SetBackgroundImage(string path) {
			Assert.Succeeded(SafeNativeMethods.TL_TouchDisplay_SetBackgroundImage(m_Scanner.Handle, path));
		}

		public void RegisterButton(int x, int y, int width, int height, Action touched) {
			// The closure captures touched; the native context argument is not used.
			SafeNativeMethods.TL_CallbackButtonTouched callback = context => {
				try {
					touched();
				}
				catch(Exception ex) {
					OnCallbackFailed(new CallbackFailedEventArgs(ex));
				}
			};
			Assert.Succeeded(SafeNativeMethods.TL_TouchDisplay_RegisterButton(m_Scanner.Handle, x, y, width, height, Marshal.GetFunctionPointerForDelegate(callback), Context));
			// The delegate is listed only after Assert.Succeeded returns for the registration.
			m_ButtonCallbacks.Add(callback);
		}

		public void StartButtonMonitoring() {
			Assert.Succeeded(SafeNativeMethods.TL_TouchDisplay_StartButtonMonitoring(m_Scanner.Handle));
		}

		public void StopButtonMonitoring() {
			Assert.Succeeded(SafeNativeMethods.TL_TouchDisplay_StopButtonMonitoring(m_Scanner.Handle));
		}

		public void UnregisterButtons() {
			Assert.Succeeded(SafeNativeMethods.TL_TouchDisplay_UnregisterButtons(m_Scanner.Handle));
			// The list is cleared only after the native unregister call passes Assert.Succeeded,
			// so the delegates stay referenced if that call fails.
			m_ButtonCallbacks.Clear();
		}

	}

}
