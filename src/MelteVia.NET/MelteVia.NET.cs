/*
 * Declares the managed entry points into the native MelteVia.dll. Each extern method binds by
 * exact name to a cdecl export, passes scanners, images, evaluations and segment sets as plain int
 * handles, and marshals strings as ANSI. Nearly every call returns a one-byte bool status and
 * hands its results back through out parameters, while TL_GetLastError reports an error type,
 * message and numeric code. Native lists arrive as raw pointers that go back to a matching free
 * function. Device events and images reach managed code through the delegate types at the end:
 * their function pointers are passed to the register calls together with an opaque context
 * pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;


namespace MelteVia.NET
{
	/// <summary>
	/// P/Invoke wrapper methods of the native MelteVia.NET library. Corresponds to the native TTL API.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	static class SafeNativeMethods
	{
		/// <summary>
		/// Native library file name. P/Invoke resolves the library and each export lazily at the
		/// first call of each method, so a missing DLL or export surfaces there as
		/// DllNotFoundException or EntryPointNotFoundException, not at startup.
		/// </summary>
		internal const string LibName = "MelteVia.dll";

		// A string with a max length of 255 Bytes (not characters) is passed to the API, in that case. Prepend 1 Byte for the .NET interface.
		internal const int TL_MAX_STRING_SIZE = 255;



		#region Functions

		/// <summary>
		/// ExactSpelling makes the runtime look up this exact export name without trying A or W
		/// suffixes. Cdecl matches exports where the caller cleans the stack. With BestFitMapping
		/// off, characters missing from the ANSI code page are not swapped for look-alikes and
		/// arrive as '?'. The message StringBuilder must already have its capacity set, because
		/// native code writes into a fixed buffer and no length is passed.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void TL_GetLastError(out ErrorType type, [MarshalAsAttribute(UnmanagedType.LPStr)] StringBuilder message, out int code);

		/// <summary>
		/// MarshalAs I1 on the return and on the out flag reads a single byte, matching a one-byte
		/// native bool. Without it the marshaler assumes a four-byte Win32 BOOL and could misread
		/// the value. The queried answer therefore travels in wasExecuted, separately from the
		/// call's own status.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Evaluation_WasAttackDetectionExecuted(int evaluation, [MarshalAsAttribute(UnmanagedType.I1)] out bool wasExecuted);

		/// <summary>
		/// Read this together with the preceding query. A false wasDetected on its own cannot tell
		/// a check that ran and found nothing from a check that never ran.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Evaluation_WasAttackDetected(int evaluation, [MarshalAsAttribute(UnmanagedType.I1)] out bool wasDetected);

		/// <summary>
		/// Evaluation data is per finger: the count returned here sets the range of index accepted
		/// by the bounding-box and score queries that follow.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Evaluation_GetFingerCount(int evaluation, out int count);

		/// <summary>
		/// The box comes back as four separate out ints rather than a struct, so no managed layout
		/// has to match a native rectangle. The right edge is left + width: left 120 and width 200
		/// give 320.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Evaluation_GetFingerBoundingBox(int evaluation, int index, out int left, out int top, out int width, out int height);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Evaluation_GetNFIQ2Score(int evaluation, int index, out int score);

		/// <summary>
		/// The list comes back as a bare native pointer that the garbage collector knows nothing
		/// about. Once it has been read it has to be handed to TL_Guidance_FreeDisplayPartList.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Guidance_GetSupportedDisplayParts(int scanner, out IntPtr list);

		/// <summary>
		/// This free returns void, so no status comes back; the pointer must not be read after this
		/// call.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void TL_Guidance_FreeDisplayPartList(IntPtr list);

		/// <summary>
		/// The description is written into the caller's StringBuilder, which needs enough capacity
		/// before the call, since no buffer length is passed.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Guidance_GetDisplayPartDescription(int scanner, int displayPart, [MarshalAsAttribute(UnmanagedType.LPStr)] StringBuilder description);

		/// <summary>
		/// callback is a function pointer from Marshal.GetFunctionPointerForDelegate. The delegate
		/// behind it must stay referenced from managed code for as long as native code may call it,
		/// because the collector does not see the native copy and calling a collected delegate
		/// crashes the process. The returned handle names this listener for the unregister and
		/// exists calls.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Guidance_RegisterListenerImageAvailable(int scanner, int requestedWidth, int requestedHeight, int displayPartFilter, IntPtr callback, IntPtr context, out int handle);

		/// <summary>
		/// Takes the handle returned by TL_Guidance_RegisterListenerImageAvailable for the same
		/// scanner.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Guidance_UnregisterListenerImageAvailable(int scanner, int handle);

		/// <summary>
		/// Drops every listener of the scanner in one call, so handles kept for them afterwards
		/// refer to nothing.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Guidance_RemoveAllListenersImageAvailable(int scanner);

		/// <summary>
		/// The bool result reports whether the query ran; exists carries whether handle is still
		/// registered.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Guidance_ExistsListenerImageAvailable(int scanner, int handle, [MarshalAsAttribute(UnmanagedType.I1)] out bool exists);

		/// <summary>
		/// The path is copied into a temporary null-terminated ANSI string for the duration of the
		/// call. With best-fit mapping off, characters outside the current ANSI code page become
		/// '?', so such paths reach native code altered.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Guidance_SetDisplayContentFromFile(int scanner, int displayPart, [MarshalAsAttribute(UnmanagedType.LPStr)] string path);

		/// <summary>
		/// The colour goes over as three independent ints, and this declaration puts no range on
		/// them.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Guidance_FillDisplay(int scanner, int displayPart, int redValue, int greenValue, int blueValue);

		/// <summary>
		/// As with the other IsValid queries, valid holds the answer and the returned bool only
		/// reports whether the query could be made.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_GrayscaleImage_IsValid(int image, [MarshalAsAttribute(UnmanagedType.I1)] out bool valid);

		/// <summary>
		/// Width and height come from separate calls. A 500 by 400 image, for example, has 200000
		/// pixels behind the pointer from TL_GrayscaleImage_GetData.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_GrayscaleImage_GetWidth(int image, out int width);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_GrayscaleImage_GetHeight(int image, out int height);

		/// <summary>
		/// The format of an image handle is read through an enum out parameter, whose managed type
		/// must have the same width and values as the native one.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Image_GetFormat(int image, out ImageFormat format);

		/// <summary>
		/// data points into unmanaged memory and carries no length. The caller sizes the read from
		/// width and height and copies it into a managed array, for example with Marshal.Copy,
		/// rather than keeping the pointer.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_GrayscaleImage_GetData(int image, out IntPtr data);

		/// <summary>
		/// Releases the native grayscale image; the int handle is not to be used again after this
		/// call.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_GrayscaleImage_Release(int image);

		/// <summary>
		/// The TL_Image family mirrors the grayscale calls above for handles of the general image
		/// kind, with the same status-plus-out-parameter pattern and the same rules for the data
		/// pointer.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Image_IsValid(int image, [MarshalAsAttribute(UnmanagedType.I1)] out bool valid);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Image_GetWidth(int image, out int width);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Image_GetHeight(int image, out int height);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Image_GetData(int image, out IntPtr data);

		/// <summary>
		/// Releases the native image behind the handle; the handle is not to be used afterwards.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Image_Release(int image);

		/// <summary>
		/// Licenses come back as a native list pointer that goes to TL_License_FreeLicenses. Unlike
		/// TL_Guidance_FreeDisplayPartList, that free returns a status.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_License_GetLocalLicenses(out IntPtr list);

		/// <summary>
		/// Same list shape and same free call as the local licenses, but read from the given
		/// scanner.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_License_GetScannerLicenses(int scanner, out IntPtr list);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_License_FreeLicenses(IntPtr list);

		/// <summary>
		/// The license file path is marshaled as ANSI, so the same '?' substitution applies to
		/// characters outside the code page.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_License_AddLocalLicense([MarshalAsAttribute(UnmanagedType.LPStr)] string path);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_License_AddScannerLicense(int scanner, [MarshalAsAttribute(UnmanagedType.LPStr)] string path);

		/// <summary>
		/// License is passed by ref, so native code receives a pointer to the struct. The managed
		/// License layout must match the native one field for field, or native code reads the wrong
		/// fields.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_License_DeleteLocalLicense(ref License license);

		/// <summary>
		/// Same by-ref License rule as TL_License_DeleteLocalLicense, applied to the licenses held
		/// by the given scanner.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_License_DeleteScannerLicense(int scanner, ref License license);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_IsValid(int scanner, [MarshalAsAttribute(UnmanagedType.I1)] out bool valid);

		/// <summary>
		/// The name, serial and firmware queries each fill a caller-sized StringBuilder whose
		/// capacity is set before the call.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_GetName(int scanner, [MarshalAsAttribute(UnmanagedType.LPStr)] StringBuilder name);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_GetSerialNumber(int scanner, [MarshalAsAttribute(UnmanagedType.LPStr)] StringBuilder serial);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_Beep(int scanner);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_GetFirmwareVersion(int scanner, [MarshalAsAttribute(UnmanagedType.LPStr)] StringBuilder firmware);

		/// <summary>
		/// Enum arguments are passed by value as their underlying integer type, so ScanMode,
		/// FingerPositions and ImageContentAnalysis must keep the native width and values.
		/// disabledAnalyses lists analyses to switch off, not ones to run.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_StartPreview(int scanner, ScanMode mode, FingerPositions requiredFingers, ImageContentAnalysis disabledAnalyses);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_AbortPreview(int scanner);

		/// <summary>
		/// This registration has no handle and no matching unregister call declared here. The
		/// delegate behind callback must still stay referenced for as long as native code may
		/// invoke it.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_RegisterCallbackPreviewImage(int scanner, IntPtr callback, IntPtr context);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_RegisterCallbackScanImageAvailable(int scanner, IntPtr callback, IntPtr context);

		/// <summary>
		/// Takes the same argument list as TL_Scanner_StartPreview, so one set of mode, finger and
		/// analysis values can drive preview and scan.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_StartScan(int scanner, ScanMode mode, FingerPositions requiredFingers, ImageContentAnalysis disabledAnalyses);

		/// <summary>
		/// Shares the argument list of TL_Scanner_StartScan and TL_Scanner_StartPreview.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_StartAutoScan(int scanner, ScanMode mode, FingerPositions requiredFingers, ImageContentAnalysis disabledAnalyses);

		/// <summary>
		/// One call returns the current value together with minimum, maximum and default. For a
		/// range of 0 to 100 with default 50, a new value for TL_Scanner_SetContrastControl can be
		/// checked against 0 and 100 before it is sent.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_GetContrastControl(int scanner, out int value, out int minimum, out int maximum, out int defaultValue);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_SetContrastControl(int scanner, int value);

		/// <summary>
		/// callback and context follow the same rule as the other registrations: the delegate must
		/// stay referenced while native code may still call it.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_ShowStartScreen(int scanner, Workflow workflow, IntPtr callback, IntPtr context);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_ShowEndScreen(int scanner, Workflow workflow, IntPtr callback, IntPtr context);

		/// <summary>
		/// Takes no scanner handle, so the finger sets describe the scan mode itself and not a
		/// particular device. The required finger count is given as a minimum and maximum pair.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_GetFingerSetsOfScanMode(ScanMode scanMode, out FingersSet requiredFingers, out int requiredFingersCountMin, out int requiredFingersCountMax, out FingersSet allowedFingers);

		/// <summary>
		/// The capabilities struct is filled in place, so its managed layout has to match the
		/// native one exactly.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_GetCapabilities(int scanner, out ScannerCapabilities capabilities);

		/// <summary>
		/// Like TL_Scanner_GetCapabilities, but for one scan mode, with a struct that has the same
		/// layout requirement.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_GetModeCapabilities(int scanner, ScanMode mode, out ScanModeCapabilities capabilities);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_SetScanAreaBrightness(int scanner, int value);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Scanner_GetScanAreaBrightness(int scanner, out int value);

		/// <summary>
		/// data is a raw pointer to caller-owned pixels described by width and height. It must stay
		/// at a fixed address for the whole call, so a managed array has to be pinned first, with
		/// fixed or a pinned GCHandle. The returned segmentsHandle feeds the index-based queries
		/// below and is finally given to TL_Segmentation_ReleaseSegments.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Segmentation_ExtractSegmentsFromImage(FingerSetId fingerSet, int width, int height, IntPtr data, FingerId missingFingers, out int segmentsHandle);

		/// <summary>
		/// Void return: releasing gives no status, and segmentsHandle is not to be used after this
		/// call.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void TL_Segmentation_ReleaseSegments(int segmentsHandle);

		/// <summary>
		/// count sets the range of index for the per-segment queries that follow.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Segmentation_GetSegmentsCount(int segmentsHandle, out int count);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Segmentation_GetFingerSet(int segmentsHandle, int index, out FingerSetId fingerSet);

		/// <summary>
		/// The origin places a segment within the source image. With origin (300, 80) and width
		/// 150, the segment covers columns 300 to 449.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Segmentation_GetSegmentOrigin(int segmentsHandle, int index, out int left, out int top);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Segmentation_GetImageWidth(int segmentsHandle, int index, out int width);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Segmentation_GetImageHeight(int segmentsHandle, int index, out int height);

		/// <summary>
		/// Like the image data pointers above, this pointer carries no length; its size follows
		/// from the segment's width and height.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Segmentation_GetImageData(int segmentsHandle, int index, out IntPtr data);

		/// <summary>
		/// The preview image size and pen width are fixed when the callback is registered, not
		/// passed per call. The delegate must stay referenced as long as native code may invoke it.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Signature_RegisterCallbackPreviewImage(int scanner, IntPtr callback, IntPtr context, int imageWidth, int imageHeight, int penWidth);

		/// <summary>
		/// Same parameters as the preview registration, for the finished signature image.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Signature_RegisterCallbackScanImage(int scanner, IntPtr callback, IntPtr context, int imageWidth, int imageHeight, int penWidth);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Signature_StartRecord(int scanner);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Signature_StopRecord(int scanner);

		/// <summary>
		/// The signing rectangle is passed as x, y, width and height; the right edge, for example,
		/// is x + width.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Signature_SetSignRect(int scanner, int x, int y, int width, int height);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Signature_ResetRecord(int scanner);

		/// <summary>
		/// Returns only a status; any failure details come from TL_GetLastError.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_Initialize();

		/// <summary>
		/// Returns void, so shutdown reports no status.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		internal static extern void TL_Finalize();

		/// <summary>
		/// The scanner list is a native pointer and has to go to TL_FreeScannerList, which returns
		/// a status.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_GetScannerList(out IntPtr list);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_FreeScannerList(IntPtr list);

		/// <summary>
		/// The serial is marshaled as ANSI. On success, scanner receives the int handle that the
		/// TL_Scanner, Guidance, Signature and TouchDisplay calls take, until TL_CloseScanner.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_OpenScanner(out int scanner, [MarshalAsAttribute(UnmanagedType.LPStr)] string serial);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_CloseScanner(int scanner);

		/// <summary>
		/// Works from a serial string, so no open scanner handle is needed.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_GetScannerType([MarshalAsAttribute(UnmanagedType.LPStr)] string serial, out ScannerType type);

		/// <summary>
		/// Both typeName and typeIdent are caller-sized StringBuilders that need their capacity set
		/// before the call.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_GetScannerTypeInformation(ScannerType type, [MarshalAsAttribute(UnmanagedType.LPStr)] StringBuilder typeName, [MarshalAsAttribute(UnmanagedType.LPStr)] StringBuilder typeIdent);

		/// <summary>
		/// ProductVersion is filled by value, so its managed layout must match the native struct.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_GetVersion(out ProductVersion version);

		/// <summary>
		/// Takes no scanner argument, so one registration covers list changes for all devices. The
		/// delegate must stay alive for as long as this registration may fire.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_RegisterCallbackScannerListChanged(IntPtr callback, IntPtr context);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_TouchDisplay_SetBackgroundImage(int scanner, [MarshalAsAttribute(UnmanagedType.LPStr)] string path);

		/// <summary>
		/// Each button is a rectangle with its own callback and context. TL_CallbackButtonTouched
		/// carries only the context, so a distinct context value per button is how a shared handler
		/// can tell them apart.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_TouchDisplay_RegisterButton(int scanner, int x, int y, int width, int height, IntPtr callback, IntPtr context);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_TouchDisplay_StartButtonMonitoring(int scanner);

		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_TouchDisplay_StopButtonMonitoring(int scanner);

		/// <summary>
		/// Removes the registered buttons of this scanner; their delegates can only be dropped once
		/// native code will no longer call them.
		/// </summary>
		[DllImportAttribute("MelteVia.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
		[return: MarshalAsAttribute(UnmanagedType.I1)]
		internal static extern bool TL_TouchDisplay_UnregisterButtons(int scanner);


		#endregion


		#region Callbacks

		/// <summary>
		/// UnmanagedFunctionPointer with Cdecl makes the reverse-P/Invoke thunk match the native
		/// caller's stack cleanup. aborted is read as a one-byte bool, like the imports' results.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void TL_CallbackAnimationFinished(IntPtr context, [MarshalAs(UnmanagedType.I1)] bool aborted);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void TL_CallbackButtonTouched(IntPtr context);

		/// <summary>
		/// grayscaleImage is an int handle of the kind the TL_GrayscaleImage functions take.
		/// ImageContentFeedback is passed by value, so its managed enum must match the native
		/// width.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void TL_CallbackImageAvailableCallback(IntPtr context, int grayscaleImage, ImageContentFeedback imageContentFeedback);

		/// <summary>
		/// Adds an int evaluation handle to the image and feedback, of the kind the TL_Evaluation
		/// queries take.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void TL_CallbackScanImageAvailableCallback(IntPtr context, int grayscaleImage, ImageContentFeedback imageContentFeedback, int evaluation);

		/// <summary>
		/// serials arrives by reference alongside count; the entries behind it are native memory
		/// owned by the caller of the callback.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void TL_CallbackScannerListChanged(IntPtr context, int count, ref IntPtr serials);

		/// <summary>
		/// Each preview event carries an image handle, the touch action, float coordinates and an
		/// unsigned time value, all passed by value.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void TL_CallbackSignaturePreviewAvailable(IntPtr context, int image, TouchAction action, float x, float y, uint time);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void TL_CallbackSignatureScanAvailable(IntPtr context, int image);

		/// <summary>
		/// Unlike the other callbacks, time here is a float, and displayPart identifies which
		/// display part the image belongs to.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void TL_GuidanceImageAvailableCallback(IntPtr context, int image, int displayPart, float time);


		#endregion
	}
}
