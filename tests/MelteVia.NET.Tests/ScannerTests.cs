/*
 * Exercises the MelteVia scanner API against the one attached scanner: opening and describing it,
 * beeping, previews and scans delivered as events, scan-mode finger mappings, brightness and
 * contrast, SDK errors and handler failures. Open is the shared entry point, also used by the
 * other test classes. Each test disposes what it opens, because holding one scanner makes a second
 * Open throw INVALID_STATE. Event tests pass results from callback threads to the test thread
 * through ManualResetEvent waits with timeouts, so a missing event fails the test instead of
 * hanging it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

#pragma warning disable 618 // contrast control is obsolete

namespace MelteVia.NET.Tests {

	public class ScannerTests {

		/// <summary>
		/// The four right-hand fingers other than the thumb; ReportsScanModesAndTheirFingers checks
		/// that this is what PLAIN_4_FINGERS_RIGHT requires.
		/// </summary>
		const FingerPositions RightFour = FingerPositions.RIGHT_INDEX_FINGER | FingerPositions.RIGHT_MIDDLE_FINGER | FingerPositions.RIGHT_RING_FINGER | FingerPositions.RIGHT_LITTLE_FINGER;

		internal static Scanner Open() {
			// Initialize runs on every Open, so repeated initialization must be accepted; Single
			// throws unless exactly one scanner is listed.
			MelteViaApi.Initialize();
			return MelteViaApi.OpenScanner(MelteViaApi.GetScannerList().Single());
		}

		[Fact]
		public void OpensDescribesAndClosesTheScanner() {
			MelteViaApi.Initialize();
			var serial = MelteViaApi.GetScannerList().Single();
			var type = MelteViaApi.GetScannerType(serial);
			Assert.Equal(ScannerType.LT_QUATTRO, type);
			Assert.Contains("LiveTouch", MelteViaApi.GetScannerTypeName(type));
			var scanner = MelteViaApi.OpenScanner(serial);
			// The scanner is declared outside the using so it can still be probed after disposal
			// below.
			using(scanner) {
				Assert.NotEmpty(scanner.Name);
				Assert.NotEmpty(scanner.Firmware);
				var caps = scanner.Capabilities;
				Assert.True(caps.SupportsDisplay && caps.SupportsTouch && caps.SupportsBeep && !caps.SupportsRolling);
				// Order matters here: the monochrome display is listed before the color one.
				Assert.Equal("MONOCHROME COLOR", string.Join(" ", scanner.Displays.Select(d => d.DisplayType)));
				Assert.All(scanner.Displays, d => Assert.True(d.Description.Length > 0 && d.Width > 0 && d.Height > 0));
				Assert.NotNull(scanner.TouchDisplay);
				Assert.NotNull(scanner.LicenseManager);
			}
			// Handle fails once disposed. Opening again afterwards shows that Dispose released the
			// device, since a held scanner makes Open throw INVALID_STATE.
			Assert.Throws<ObjectDisposedException>(() => scanner.Handle);
			Open().Dispose();
		}

		[Fact]
		public void Beeps() {
			using(var scanner = Open()) scanner.Beep();
		}

		[Fact]
		public void PreviewDeliversGrayscaleImagesUntilStopped() {
			using(var scanner = Open()) {
				var images = new List<ImageAvailableEventArgs>();
				var enough = new ManualResetEvent(false);
				var late = new ManualResetEvent(false);
				// Set only after StopPreview returns, so any callback that sees it true means an
				// image arrived after stopping.
				bool stopped = false;
				scanner.PreviewImageAvailable += (s, e) => {
					if(stopped) late.Set();
					images.Add(e);
					// Only the fifth image signals; later ones still append, but images is read
					// only after stopping.
					if(images.Count == 5) enough.Set();
				};
				scanner.StartPreview(ScanMode.PLAIN_4_FINGERS_RIGHT, RightFour, ImageContentAnalysis.NONE);
				Assert.True(enough.WaitOne(5000));
				scanner.StopPreview();
				stopped = true;
				Assert.False(late.WaitOne(300));
				Assert.All(images, e => Assert.True(e.Image.Format == ImageFormat.GRAY8 && e.Image.Data.Length == e.Image.Width * e.Image.Height));
				// The first preview sees no finger, and by the fifth the finger is placed and
				// judged OK.
				Assert.Equal(ImageContentFeedback.NO_FINGER, images[0].Feedback);
				Assert.Equal(ImageContentFeedback.OK, images[4].Feedback);
			}
		}

		/// <summary>
		/// Auto scan with all analysis on, and manual scan with attack detection and NFIQ2 turned
		/// off.
		/// </summary>
		[Theory]
		[InlineData(true, ImageContentAnalysis.NONE)]
		[InlineData(false, ImageContentAnalysis.ATTACK_DETECTION | ImageContentAnalysis.NFIQ2)]
		public void ScanDeliversPreviewsThenImageAndEvaluation(bool auto, ImageContentAnalysis disabled) {
			using(var scanner = Open()) {
				int previews = 0;
				ImageAvailableEventArgs scan = null;
				var done = new ManualResetEvent(false);
				scanner.PreviewImageAvailable += (s, e) => previews++;
				scanner.ScanImageAvailable += (s, e) => { scan = e; done.Set(); };
				if(auto) scanner.StartAutoScan(ScanMode.PLAIN_4_FINGERS_RIGHT, 0, disabled);
				else scanner.StartManualScan(ScanMode.PLAIN_4_FINGERS_RIGHT, RightFour, disabled);
				Assert.True(done.WaitOne(5000));
				Assert.True(previews > 0);
				Assert.Equal(ImageFormat.GRAY8, scan.Image.Format);
				Assert.Equal(ImageContentFeedback.OK, scan.Feedback);
				var g = scan.Evaluation.Segments;
				Assert.Equal(4, g.Length);
				for(int i = 0; i < 4; i++) {
					Assert.True(g[i].Left >= 0 && g[i].Top >= 0 && g[i].Top + g[i].Height <= scan.Image.Height);
					// Segments run left to right without touching. With g[0].Left 10 and Width
					// 100, g[1].Left must exceed 110, and the last segment must end before the
					// image's right edge.
					Assert.True(g[i].Left + g[i].Width < (i < 3 ? g[i + 1].Left : scan.Image.Width));
					// NFIQ2 is 1..100 when computed and 0 when that analysis is disabled.
					if(disabled == ImageContentAnalysis.NONE) Assert.InRange(g[i].NFIQ2, 1, 100);
					else Assert.Equal(0, g[i].NFIQ2);
				}
				Assert.Equal(disabled == ImageContentAnalysis.NONE, scan.Evaluation.AttackDetectionExecuted);
				Assert.False(scan.Evaluation.AttackDetected);
			}
		}

		[Fact]
		public void ReportsScanModesAndTheirFingers() {
			using(var scanner = Open()) {
				var plain = scanner.GetScanModeCapabilities(ScanMode.PLAIN_4_FINGERS_RIGHT);
				Assert.True(plain.SupportsScanMode && plain.SupportsAutoScan && plain.SupportsManualScan);
				Assert.False(scanner.GetScanModeCapabilities(ScanMode.ROLLED_1_THUMB_RIGHT).SupportsScanMode);
			}
			Assert.Equal(RightFour, Scanner.ToRequiredFingerPositions(ScanMode.PLAIN_4_FINGERS_RIGHT));
			Assert.Equal(FingerPositions.LEFT_THUMB | FingerPositions.RIGHT_THUMB, Scanner.ToAllowedFingerPositions(ScanMode.PLAIN_2_THUMBS));
			// The allowed set can be wider than the required one: a right index scan also accepts
			// an unknown right finger.
			Assert.Equal(FingerPositions.RIGHT_UNKNOWN_FINGER | FingerPositions.RIGHT_INDEX_FINGER, Scanner.ToAllowedFingerPositions(ScanMode.PLAIN_1_INDEX_FINGER_RIGHT));
			FingerPositions required, allowed;
			int min, max;
			// The out overload returns the required and allowed sets together with the finger
			// count range, here 1 to 2 for a two-finger mode.
			Scanner.ToFingerPositions(ScanMode.PLAIN_2_FINGERS_LEFT_RING_LITTLE, out required, out min, out max, out allowed);
			Assert.Equal(new[] { 1, 2 }, new[] { min, max });
			Assert.Equal(FingerPositions.LEFT_RING_FINGER | FingerPositions.LEFT_LITTLE_FINGER, required);
			// The FingersSet overload turns each true field into its FingerPositions bit.
			Assert.Equal(FingerPositions.LEFT_THUMB | FingerPositions.RIGHT_LITTLE_FINGER, Scanner.ToFingerPositions(new FingersSet { LEFT_THUMB = true, RIGHT_LITTLE_FINGER = true }));
		}

		[Fact]
		public void SetsScanAreaBrightnessAndKeepsContrastAt1() {
			using(var scanner = Open()) {
				// A fresh scanner starts at brightness 50; the value 101 below is rejected as
				// INVALID_ARGUMENT.
				Assert.Equal(50, scanner.GetScanAreaBrightness());
				scanner.SetScanAreaBrightness(80);
				Assert.Equal(80, scanner.GetScanAreaBrightness());
				Assert.Equal(ErrorType.INVALID_ARGUMENT, Assert.Throws<MelteViaException>(() => scanner.SetScanAreaBrightness(101)).Error.ErrorType);
				scanner.SetContrastControl(1);
				// Contrast is fixed at 1: current, minimum, maximum and default all read 1, so
				// setting 2 throws.
				Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { scanner.GetContrastControl(), scanner.GetContrastControlMinimum(), scanner.GetContrastControlMaximum(), scanner.GetContrastControlDefault() });
				Assert.Throws<MelteViaException>(() => scanner.SetContrastControl(2));
			}
		}

		[Fact]
		public void FailedCallsThrowTheSdkError() {
			MelteViaApi.Initialize();
			var e = Assert.Throws<MelteViaException>(() => MelteViaApi.OpenScanner("NO-SUCH-SCANNER"));
			Assert.Equal(ErrorType.INVALID_ARGUMENT, e.Error.ErrorType);
			// Failures carry a non-zero SDK code, and the exception's message equals the SDK
			// message.
			Assert.NotEqual(0, e.Error.Code);
			Assert.True(e.Error.Message.Length > 0 && e.Message == e.Error.Message);
			using(var scanner = Open()) {
				// Rolled modes are unsupported on this scanner, as the capabilities checked
				// elsewhere report.
				e = Assert.Throws<MelteViaException>(() => scanner.StartAutoScan(ScanMode.ROLLED_1_THUMB_RIGHT, 0, ImageContentAnalysis.NONE));
				Assert.Equal(ErrorType.NOT_SUPPORTED, e.Error.ErrorType);
				// A second Open while this scanner is held is an INVALID_STATE error.
				e = Assert.Throws<MelteViaException>(() => Open());
				Assert.Equal(ErrorType.INVALID_STATE, e.Error.ErrorType);
			}
		}

		[Fact]
		public void HandlerExceptionRaisesCallbackFailed() {
			using(var scanner = Open()) {
				Exception failure = null;
				var failed = new ManualResetEvent(false);
				// The throw is not rethrown to the test; it reaches CallbackFailed as e.Exception,
				// keeping its type.
				scanner.ScanImageAvailable += (s, e) => { throw new InvalidOperationException(); };
				scanner.CallbackFailed += (s, e) => { failure = e.Exception; failed.Set(); };
				scanner.StartAutoScan(ScanMode.PLAIN_4_FINGERS_RIGHT, 0, ImageContentAnalysis.NONE);
				Assert.True(failed.WaitOne(5000));
				Assert.IsType<InvalidOperationException>(failure);
			}
		}

	}

}
