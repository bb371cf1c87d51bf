/*
 * Covers signature recording on the touch display, keeping the local and scanner license managers
 * apart, and splitting a four-finger scan into per-finger segments.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace MelteVia.NET.Tests {

	public class SignatureLicenseSegmentationTests {
		[Fact]
		public void SignatureIsRecordedInsideTheSignRect() {
			// Going by the checks below, 50,40 and 400,200 bound touch points to X 50..450 and Y
			// 40..240, previews are 200x100, and the final image is 400x200.
			using(var s = ScannerTests.Open())
			using(var r = s.GetSignatureRecorder(50, 40, 400, 200, 200, 100, 2, 400, 200, 3)) {
				var actions = new List<TouchAction>();
				bool fine = true;
				Image final = null;
				var up = new ManualResetEvent(false);
				var done = new ManualResetEvent(false);
				r.PreviewImageAvailable += (o, e) => {
					actions.Add(e.Action);
					// fine is ANDed over every callback, so one bad preview fails the test; each
					// preview must also hold ink, meaning a pixel under 128.
					fine &= e.X >= 50 && e.X <= 450 && e.Y >= 40 && e.Y <= 240 && e.Image.Width == 200 && e.Image.Height == 100 && e.Image.Data.Any(b => b < 128);
					if(e.Action == TouchAction.UP) up.Set();
				};
				r.ScanImageAvailable += (o, e) => { final = e.Image; done.Set(); };
				r.StartRecord();
				Assert.True(up.WaitOne(5000));
				r.StopRecord();
				Assert.True(done.WaitOne(5000));
				Assert.True(fine);
				Assert.Equal(TouchAction.DOWN, actions.First());
				// Between the first DOWN and the last UP every action is NONE; with five actions
				// this checks indices 1 to 3.
				Assert.All(actions.Skip(1).Take(actions.Count - 2), a => Assert.Equal(TouchAction.NONE, a));
				Assert.Equal(new[] { 400, 200 }, new[] { final.Width, final.Height });
				Assert.Contains(final.Data, b => b < 128);
				r.ResetRecord();
			}
		}

		[Fact]
		public void LocalAndScannerLicensesAreKeptApart() {
			string local = Path.GetTempFileName(), own = Path.GetTempFileName();
			// The license name is the file's first line trimmed, as the check below expects.
			File.WriteAllText(local, "  Local licence \nkey\n");
			File.WriteAllText(own, "Scanner licence\n");
			var manager = MelteViaApi.LocalLicenseManager;
			using(var s = ScannerTests.Open()) {
				int before = manager.GetLicenses().Length;
				manager.AddLicense(local);
				s.LicenseManager.AddLicense(own);
				var added = manager.GetLicenses().Last();
				Assert.Equal("Local licence", added.Name);
				// Single shows that the scanner's manager holds only its own license, not the
				// local one.
				Assert.Equal("Scanner licence", s.LicenseManager.GetLicenses().Single().Name);
				manager.DeleteLicense(added);
				Assert.Equal(before, manager.GetLicenses().Length);
				// Deleting a license that is already deleted throws.
				Assert.Throws<MelteViaException>(() => manager.DeleteLicense(added));
				s.LicenseManager.DeleteLicense(s.LicenseManager.GetLicenses()[0]);
				Assert.Empty(s.LicenseManager.GetLicenses());
				Assert.Throws<MelteViaException>(() => manager.AddLicense(local + ".missing"));
				Assert.Throws<MelteViaException>(() => s.LicenseManager.AddLicense(local + ".missing"));
			}
		}

		[Fact]
		public void FourFingerScanSplitsIntoFingers() {
			using(var s = ScannerTests.Open()) {
				Image image = null;
				var got = new ManualResetEvent(false);
				s.ScanImageAvailable += (o, e) => { image = e.Image; got.Set(); };
				s.StartAutoScan(ScanMode.PLAIN_4_FINGERS_RIGHT, Scanner.ToRequiredFingerPositions(ScanMode.PLAIN_4_FINGERS_RIGHT), ImageContentAnalysis.NONE);
				Assert.True(got.WaitOne(10000));
				using(var seg = new Segmentation(FingerSetId.RIGHT_4_FINGERS, image.Width, image.Height, image.Data, FingerId.NONE)) {
					Assert.Equal(new[] { FingerSetId.RIGHT_INDEX_FINGER, FingerSetId.RIGHT_MIDDLE_FINGER, FingerSetId.RIGHT_RING_FINGER, FingerSetId.RIGHT_LITTLE_FINGER },
						seg.Segments.Select(x => x.FingerSet).ToArray());
					int right = 0;
					foreach(var x in seg.Segments) {
						// OriginX >= right keeps segments ordered left to right, so they may touch
						// but not overlap.
						Assert.True(x.OriginX >= right && x.Width > 0 && x.Height > 0 && x.OriginY + x.Height <= image.Height);
						right = x.OriginX + x.Width;
						var data = x.GetData();
						// Segment data is a crop of the scan. With OriginX 100, OriginY 50, Width
						// 80, Height 200 and an image 1600 wide, image index
						// 50*1600+100+40+1600*100 = 240140 must equal data index 40+80*100 = 8040.
						Assert.Equal(image.Data[x.OriginY * image.Width + x.OriginX + x.Width / 2 + image.Width * (x.Height / 2)], data[x.Width / 2 + x.Width * (x.Height / 2)]);
						Assert.Contains(data, b => b < 128);
					}
					Assert.True(right <= image.Width);
				}
			}
		}
	}

}
