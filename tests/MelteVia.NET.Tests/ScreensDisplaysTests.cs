/*
 * Checks the start and end screen animations, each display's mirrored image, and the touch
 * display's buttons, all on a scanner opened through ScannerTests.Open. Pgm writes a 4x2 binary
 * PGM of one gray value to a temp file, which displays and the touch screen load as content.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace MelteVia.NET.Tests {

	public class ScreensDisplaysTests {
		// A binary PGM of one gray value, written to a temp file.
		internal static string Pgm(byte gray) {
			var path = Path.GetTempFileName();
			// P5 marks a binary graymap, 4 2 gives width and height, and 255 is the maximum value;
			// 4*2 = 8 pixel bytes follow.
			File.WriteAllBytes(path, System.Text.Encoding.ASCII.GetBytes("P5\n4 2\n255\n").Concat(Enumerable.Repeat(gray, 8)).ToArray());
			return path;
		}

		[Fact]
		public void StartAndEndScreensFinishTheirAnimations() {
			using(var s = ScannerTests.Open()) {
				var start = new ManualResetEvent(false);
				var end = new ManualResetEvent(false);
				s.StartScreenAnimationFinished += (o, e) => { if(!e.Aborted) start.Set(); };
				s.EndScreenAnimationFinished += (o, e) => { if(!e.Aborted) end.Set(); };
				s.ShowStartScreen(Workflow.WORKFLOW_442);
				Assert.True(start.WaitOne(5000));
				s.ShowEndScreen(Workflow.WORKFLOW_SIGNATURE);
				Assert.True(end.WaitOne(5000));
				Assert.Throws<MelteViaException>(() => s.ShowStartScreen((Workflow)9));
			}
		}

		[Fact]
		public void DisplaysDeliverTheirColorAndFileContent() {
			var file = Pgm(200);
			using(var s = ScannerTests.Open()) {
				Assert.NotEmpty(s.Displays);
				foreach(var d in s.Displays) {
					Assert.False(string.IsNullOrEmpty(d.Description));
					bool color = d.DisplayType == DisplayType.COLOR;
					Func<Image, bool> want = null;
					var got = new ManualResetEvent(false);
					// Only 16x8 frames that match the current want set the event; expect assigns
					// want before running the action that should produce such a frame.
					d.ImageAvailable += (o, e) => { if(e.Image.Width == 16 && e.Image.Height == 8 && want(e.Image)) got.Set(); };
					// Every pixel shows gray value v.
					Action<Action, byte> expect = (act, v) => {
						got.Reset();
						// Color displays send 4 bytes a pixel. Byte 3 of each pixel must be 255
						// and the rest must equal v, so the length is 16*8*4 = 512, against 128
						// for gray.
						want = i => i.Format == (color ? ImageFormat.ARGB32 : ImageFormat.GRAY8)
							&& i.Data.Select((b, k) => color && k % 4 == 3 ? b == 255 : b == v).All(x => x)
							&& i.Data.Length == 16 * 8 * (color ? 4 : 1);
						act();
						Assert.True(got.WaitOne(5000));
					};
					// A newly enabled display shows black; the 4x2 file of 200 then fills the
					// whole 16x8 frame with 200.
					expect(() => d.EnableImageAvailableEvent(16, 8), 0);
					expect(() => d.SetColor(90, 90, 90), 90);
					expect(() => d.SetContent(file), 200);
					Assert.Throws<MelteViaException>(() => d.SetContent(file + ".missing"));
					d.DisableImageAvailableEvent();
				}
			}
		}

		[Fact]
		public void TouchDisplayButtonIsTouchedWhileMonitoring() {
			var file = Pgm(128);
			using(var s = ScannerTests.Open()) {
				var t = s.TouchDisplay;
				t.SetBackgroundImage(file);
				Assert.Throws<MelteViaException>(() => t.SetBackgroundImage(file + ".missing"));
				var touched = new ManualResetEvent(false);
				t.RegisterButton(10, 10, 100, 50, () => touched.Set());
				t.StartButtonMonitoring();
				Assert.True(touched.WaitOne(5000));
				t.StopButtonMonitoring();
				t.UnregisterButtons();
				// With its buttons unregistered, the touch display refuses to start monitoring.
				Assert.Throws<MelteViaException>(() => t.StartButtonMonitoring());
			}
		}
	}

}
