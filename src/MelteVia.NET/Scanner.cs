/*
 * Wraps an open native scanner handle: the constructor reads name, firmware and capabilities,
 * registers preview and scan image callbacks, and builds the display, touch display and license
 * manager wrappers. Public operations forward Handle to native calls, and a false result becomes a
 * MelteViaException. Native code calls static methods with the Context pointer, which is turned
 * back into this Scanner, wrapped in event args and raised as events; exceptions there go to
 * CallbackFailed. Dispose unregisters both image callbacks before closing the handle. Static
 * helpers turn native finger sets into FingerPositions flags.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;

namespace MelteVia.NET {

	/// <summary>
	/// Carries whether a start or end screen animation was aborted, as reported by the native
	/// callback.
	/// </summary>
	public sealed class AnimationFinishedEventArgs : EventArgs {

		internal AnimationFinishedEventArgs(bool aborted) {
			Aborted = aborted;
		}

		public bool Aborted { get; private set; }

	}

	public sealed class Scanner : ContextObject {

		/// <summary>
		/// Set to null once Dispose closes the native scanner, so the close runs at most once.
		/// </summary>
		int? m_Handle;
		/// <summary>
		/// Holding the delegates in instance fields keeps them reachable as long as this Scanner
		/// is, which the function pointers given to native code depend on. All four target static
		/// methods, so none captures an instance; the Scanner is found through the context pointer.
		/// </summary>
		readonly SafeNativeMethods.TL_CallbackAnimationFinished m_StartScreenAnimationFinishedCallback = OnStartScreenAnimationFinishedCallback;
		readonly SafeNativeMethods.TL_CallbackAnimationFinished m_EndScreenAnimationFinishedCallback = OnEndScreenAnimationFinishedCallback;
		readonly SafeNativeMethods.TL_CallbackImageAvailableCallback m_PreviewImageAvailableCallback = OnPreviewImageAvailableCallback;
		readonly SafeNativeMethods.TL_CallbackScanImageAvailableCallback m_ScanImageAvailableCallback = OnScanImageAvailableCallback;

		/// <summary>
		/// The base constructor has allocated the GCHandle before this body runs, so Context is
		/// already valid when the callbacks are registered.
		/// </summary>
		internal Scanner(int handle) {
			m_Handle = handle;

			// Capacity is one more than TL_MAX_STRING_SIZE, room for the string plus its
			// terminating null.
			StringBuilder sbName = new StringBuilder(SafeNativeMethods.TL_MAX_STRING_SIZE + 1);
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_GetName(handle, sbName));
			Name = sbName.ToString();

			StringBuilder sbFirmware = new StringBuilder(SafeNativeMethods.TL_MAX_STRING_SIZE + 1);
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_GetFirmwareVersion(handle, sbFirmware));
			Firmware = sbFirmware.ToString();

			ScannerCapabilities capabilities;
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_GetCapabilities(handle, out capabilities));
			Capabilities = capabilities;

			// Both image callbacks are registered once, with this object's Context; start and end
			// screen callbacks are instead passed with each call.
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_RegisterCallbackPreviewImage(handle, Marshal.GetFunctionPointerForDelegate(m_PreviewImageAvailableCallback), Context));
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_RegisterCallbackScanImageAvailable(handle, Marshal.GetFunctionPointerForDelegate(m_ScanImageAvailableCallback), Context));
			// One Display is made per display part native code reports; the list is read once here
			// and not refreshed.
			Displays = new ReadOnlyCollection<Display>(GetSupportedDisplayParts(handle).Select(x => new Display(this, x)).ToList());
			TouchDisplay = new TouchDisplay(this);
			LicenseManager = new ScannerLicenseManager(this);
		}

		/// <summary>
		/// Callbacks are unregistered with zero pointers before the scanner is closed and before
		/// base.Dispose frees the GCHandle they resolve Context through. Exceptions from these
		/// native calls are swallowed so base disposal still runs.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(IsDisposed) return;
			try {
				if(m_Handle.HasValue) {
					int handle = m_Handle.Value;
					SafeNativeMethods.TL_Scanner_RegisterCallbackScanImageAvailable(handle, IntPtr.Zero, IntPtr.Zero);
					SafeNativeMethods.TL_Scanner_RegisterCallbackPreviewImage(handle, IntPtr.Zero, IntPtr.Zero);
					SafeNativeMethods.TL_CloseScanner(handle);
					m_Handle = null;
				}
			} catch { }
			base.Dispose(disposing);
		}

		/// <summary>
		/// Throws ObjectDisposedException after disposal; the native calls below all read the
		/// handle through this getter.
		/// </summary>
		public int Handle {
			get {
				if(IsDisposed) throw new ObjectDisposedException(typeof(Scanner).Name);
				return m_Handle.Value;
			}
		}

		public string Name { get; private set; }

		public string Firmware { get; private set; }

		public ScannerCapabilities Capabilities { get; private set; }

		public TouchDisplay TouchDisplay { get; private set; }

		public ReadOnlyCollection<Display> Displays { get; private set; }

		public ScannerLicenseManager LicenseManager { get; private set; }

		public event EventHandler<AnimationFinishedEventArgs> StartScreenAnimationFinished;
		public event EventHandler<AnimationFinishedEventArgs> EndScreenAnimationFinished;
		public event EventHandler<ImageAvailableEventArgs> PreviewImageAvailable;
		public event EventHandler<ImageAvailableEventArgs> ScanImageAvailable;

		/// <summary>
		/// Each contrast getter makes the same native query for value, minimum, maximum and default
		/// and returns just one of the four.
		/// </summary>
		[Obsolete("No longer applicable, contrast is always controlled automatically (a value of 1 will be returned)")]
		public int GetContrastControl() {
			int value, min, max, def;
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_GetContrastControl(Handle, out value, out min, out max, out def));
			return value;
		}

		[Obsolete("No longer applicable, contrast is always controlled automatically (only a value of 1 is accepted)")]
		public void SetContrastControl(int value) {
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_SetContrastControl(Handle, value));
		}

		[Obsolete("No longer applicable, contrast is always controlled automatically (a value of 1 will be returned)")]
		public int GetContrastControlMinimum() {
			int value, min, max, def;
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_GetContrastControl(Handle, out value, out min, out max, out def));
			return min;
		}

		[Obsolete("No longer applicable, contrast is always controlled automatically (a value of 1 will be returned)")]
		public int GetContrastControlMaximum() {
			int value, min, max, def;
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_GetContrastControl(Handle, out value, out min, out max, out def));
			return max;
		}

		[Obsolete("No longer applicable, contrast is always controlled automatically (a value of 1 will be returned)")]
		public int GetContrastControlDefault() {
			int value, min, max, def;
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_GetContrastControl(Handle, out value, out min, out max, out def));
			return def;
		}

		public ScanModeCapabilities GetScanModeCapabilities(ScanMode scanMode) {
			ScanModeCapabilities result;
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_GetModeCapabilities(Handle, scanMode, out result));
			return result;
		}

		public int GetScanAreaBrightness() {
			int result;
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_GetScanAreaBrightness(Handle, out result));
			return result;
		}

		public void SetScanAreaBrightness(int value) {
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_SetScanAreaBrightness(Handle, value));
		}

		public void Beep() {
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_Beep(Handle));
		}

		/// <summary>
		/// Preview, manual scan and auto scan each take the mode, the required fingers and the
		/// analyses to disable; images come back later through the registered callbacks as
		/// PreviewImageAvailable and ScanImageAvailable events.
		/// </summary>
		public void StartPreview(ScanMode scanMode, FingerPositions requiredFingers, ImageContentAnalysis disabledAnalysis) {
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_StartPreview(Handle, scanMode, requiredFingers, disabledAnalysis));
		}

		public void StopPreview() {
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_AbortPreview(Handle));
		}

		public void StartManualScan(ScanMode scanMode, FingerPositions requiredFingers, ImageContentAnalysis disabledAnalysis) {
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_StartScan(Handle, scanMode, requiredFingers, disabledAnalysis));
		}

		public void StartAutoScan(ScanMode scanMode, FingerPositions requiredFingers, ImageContentAnalysis disabledAnalysis) {
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_StartAutoScan(Handle, scanMode, requiredFingers, disabledAnalysis));
		}

		public SignatureRecorder GetSignatureRecorder(int signRectX, int signRectY, int signRectWidth, int signRectHeight, int previewImageWidth, int previewImageHeight, int previewImagePenWidth, int scanImageWidth, int scanImageHeight, int scanImagePenWidth) {
			return new SignatureRecorder(this, signRectX, signRectY, signRectWidth, signRectHeight, previewImageWidth, previewImageHeight, previewImagePenWidth, scanImageWidth, scanImageHeight, scanImagePenWidth);
		}

		/// <summary>
		/// The callback and Context go with each call, so completion arrives as
		/// StartScreenAnimationFinished.
		/// </summary>
		public void ShowStartScreen(Workflow workflow) {
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_ShowStartScreen(Handle, workflow, Marshal.GetFunctionPointerForDelegate(m_StartScreenAnimationFinishedCallback), Context));
		}

		public void ShowEndScreen(Workflow workflow) {
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_ShowEndScreen(Handle, workflow, Marshal.GetFunctionPointerForDelegate(m_EndScreenAnimationFinishedCallback), Context));
		}

		/// <summary>
		/// Each raiser copies the event to a local before the null check, so a handler removed on
		/// another thread between check and call can't cause a NullReferenceException.
		/// </summary>
		private void OnStartScreenAnimationFinished(AnimationFinishedEventArgs e) {
			var handler = StartScreenAnimationFinished;
			if(handler == null) return;
			handler(this, e);
		}

		private void OnEndScreenAnimationFinished(AnimationFinishedEventArgs e) {
			var handler = EndScreenAnimationFinished;
			if(handler == null) return;
			handler(this, e);
		}

		private void OnPreviewImageAvailable(ImageAvailableEventArgs e) {
			var handler = PreviewImageAvailable;
			if(handler == null) return;
			handler(this, e);
		}

		private void OnScanImageAvailable(ImageAvailableEventArgs e) {
			var handler = ScanImageAvailable;
			if(handler == null) return;
			handler(this, e);
		}

		/// <summary>
		/// Runs on whatever thread native code calls from. If the context's target isn't a Scanner,
		/// nothing happens; exceptions from handlers go to CallbackFailed rather than back into
		/// native code.
		/// </summary>
		static void OnStartScreenAnimationFinishedCallback(IntPtr context, bool aborted) {
			var listener = GCHandle.FromIntPtr(context).Target as Scanner;
			if(listener == null) return;
			try {
				listener.OnStartScreenAnimationFinished(new AnimationFinishedEventArgs(aborted));
			}
			catch(Exception ex) {
				listener.OnCallbackFailed(new CallbackFailedEventArgs(ex));
			}
		}

		static void OnEndScreenAnimationFinishedCallback(IntPtr context, bool aborted) {
			var listener = GCHandle.FromIntPtr(context).Target as Scanner;
			if(listener == null) return;
			try {
				listener.OnEndScreenAnimationFinished(new AnimationFinishedEventArgs(aborted));
			}
			catch(Exception ex) {
				listener.OnCallbackFailed(new CallbackFailedEventArgs(ex));
			}
		}

		/// <summary>
		/// Copies the grayscale preview into managed memory, which also releases the native image;
		/// preview events carry a null Evaluation.
		/// </summary>
		static void OnPreviewImageAvailableCallback(IntPtr context, int image, ImageContentFeedback feedback) {
			var listener = GCHandle.FromIntPtr(context).Target as Scanner;
			if(listener == null) return;
			try {
				listener.OnPreviewImageAvailable(new ImageAvailableEventArgs(Image.FromGrayscaleImageHandle(image), feedback, null));
			}
			catch(Exception ex) {
				listener.OnCallbackFailed(new CallbackFailedEventArgs(ex));
			}
		}

		/// <summary>
		/// Scan events add an Evaluation read from its handle; if the image copy or evaluation read
		/// throws, no ScanImageAvailable event is raised and CallbackFailed gets the exception.
		/// </summary>
		static void OnScanImageAvailableCallback(IntPtr context, int image, ImageContentFeedback feedback, int evaluation) {
			var listener = GCHandle.FromIntPtr(context).Target as Scanner;
			if(listener == null) return;
			try {
				listener.OnScanImageAvailable(new ImageAvailableEventArgs(Image.FromGrayscaleImageHandle(image), feedback, new Evaluation(evaluation)));
			}
			catch(Exception ex) {
				listener.OnCallbackFailed(new CallbackFailedEventArgs(ex));
			}
		}

		/// <summary>
		/// Asks native code for the required and allowed finger sets of a scan mode plus the
		/// minimum and maximum required count, then turns both sets into flag values.
		/// </summary>
		public static void ToFingerPositions(ScanMode scanMode, out FingerPositions required, out int minRequiredCount, out int maxRequiredCount, out FingerPositions allowed) {
			FingersSet fingerSetRequired;
			FingersSet fingerSetAllowed;
			Assert.Succeeded(SafeNativeMethods.TL_Scanner_GetFingerSetsOfScanMode(scanMode, out fingerSetRequired, out minRequiredCount, out maxRequiredCount, out fingerSetAllowed));
			required = ToFingerPositions(fingerSetRequired);
			allowed = ToFingerPositions(fingerSetAllowed);
		}

		/// <summary>
		/// Keeps only the required set; the full native query runs on each call, and
		/// ToAllowedFingerPositions below does the same for the allowed set.
		/// </summary>
		public static FingerPositions ToRequiredFingerPositions(ScanMode scanMode) {
			FingerPositions required;
			FingerPositions allowed;
			int minRequiredCount;
			int maxRequiredCount;
			ToFingerPositions(scanMode, out required, out minRequiredCount, out maxRequiredCount, out allowed);
			return required;
		}

		public static FingerPositions ToAllowedFingerPositions(ScanMode scanMode) {
			FingerPositions required;
			FingerPositions allowed;
			int minRequiredCount;
			int maxRequiredCount;
			ToFingerPositions(scanMode, out required, out minRequiredCount, out maxRequiredCount, out allowed);
			return allowed;
		}

		/// <summary>
		/// OR-s in the flag of each true field: a set with only LEFT_THUMB and RIGHT_THUMB true
		/// yields LEFT_THUMB | RIGHT_THUMB, and a set with no field true yields 0.
		/// </summary>
		public static FingerPositions ToFingerPositions(FingersSet fingerSet) {
			var result = (FingerPositions)0;
			var flags = new Dictionary<FingerPositions, bool>() {
				{FingerPositions.LEFT_UNKNOWN_FINGER, fingerSet.LEFT_UNKNOWN_FINGER},
				{FingerPositions.LEFT_THUMB, fingerSet.LEFT_THUMB},
				{FingerPositions.LEFT_INDEX_FINGER, fingerSet.LEFT_INDEX_FINGER},
				{FingerPositions.LEFT_MIDDLE_FINGER, fingerSet.LEFT_MIDDLE_FINGER},
				{FingerPositions.LEFT_RING_FINGER, fingerSet.LEFT_RING_FINGER},
				{FingerPositions.LEFT_LITTLE_FINGER, fingerSet.LEFT_LITTLE_FINGER},
				{FingerPositions.RIGHT_UNKNOWN_FINGER, fingerSet.RIGHT_UNKNOWN_FINGER},
				{FingerPositions.RIGHT_THUMB, fingerSet.RIGHT_THUMB},
				{FingerPositions.RIGHT_INDEX_FINGER, fingerSet.RIGHT_INDEX_FINGER},
				{FingerPositions.RIGHT_MIDDLE_FINGER, fingerSet.RIGHT_MIDDLE_FINGER},
				{FingerPositions.RIGHT_RING_FINGER, fingerSet.RIGHT_RING_FINGER},
				{FingerPositions.RIGHT_LITTLE_FINGER, fingerSet.RIGHT_LITTLE_FINGER}
			};
			foreach(var flag in flags) {
				if(flag.Value) result |= flag.Key;
			}
			return result;
		}

		/// <summary>
		/// The DisplayPartInfo values are copied before the native list is freed in finally, which
		/// runs whenever a pointer came back, even if reading throws.
		/// </summary>
		private static DisplayPartInfo[] GetSupportedDisplayParts(int handle) {
			IntPtr ptr = IntPtr.Zero;
			try {
				Assert.Succeeded(SafeNativeMethods.TL_Guidance_GetSupportedDisplayParts(handle, out ptr));
				return new MarshalReader(ptr).ReadPtrArray<DisplayPartInfo>();
			} finally {
				if(ptr != IntPtr.Zero) {
					SafeNativeMethods.TL_Guidance_FreeDisplayPartList(ptr);
				}
			}
		}

	}

}
