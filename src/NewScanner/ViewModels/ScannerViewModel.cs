/*
 * Wraps one scanner opened by serial and publishes its images to ScannerInformation. Open must run
 * before ExecuteAutoScanCommand, and ScanMode must be set, because the command reads
 * ScanMode.Value. Preview and scan events both overwrite ScannerInformation.image, and the scan
 * event also sets Finished for a thread waiting on it.
 */
using MelteVia.NET;
using MelteVia.NET.Demo;

namespace NewScanner.ViewModels
{
    /// <summary>
    /// One LiveTouch scanner: opens it, runs auto scans and hands its images to ScannerInformation.
    /// </summary>
    public class ScannerViewModel
    {
        public ScannerViewModel(string serial)
        {
            Serial = serial;
            State = ScannerState.Closed;
        }

        public string Serial { get; private set; }

        public Scanner Scanner { get; private set; }

        public ScannerState State { get; private set; }

        public ScanMode? ScanMode { get; set; }

        public void Open()
        {
            State = ScannerState.BeginOpen;
            Scanner = MelteViaApi.OpenScanner(Serial);
            // Handlers are attached before State becomes Idle; if OpenScanner throws, State stays
            // BeginOpen.
            Scanner.PreviewImageAvailable += OnPreviewImageAvailable;
            Scanner.ScanImageAvailable += OnScanImageAvailable;
            State = ScannerState.Idle;
        }

        public void ExecuteAutoScanCommand()
        {
            var mode = ScanMode.Value;
            // Finished is cleared before the scan starts, so a thread polling it cannot take the
            // previous scan's true for this one.
            ScannerInformation.Finished = false;
            State = ScannerState.AutoScan;
            Scanner.StartAutoScan(mode, MelteVia.NET.Scanner.ToRequiredFingerPositions(mode), ImageContentAnalysis.NONE);
        }

        private void OnPreviewImageAvailable(object sender, ImageAvailableEventArgs e)
        {
            ScannerInformation.image = e.Image;
        }

        private void OnScanImageAvailable(object sender, ImageAvailableEventArgs e)
        {
            ScannerInformation.image = e.Image;
            State = ScannerState.Idle;
            // Finished is written last, after the image, so a reader that sees true also sees the
            // final image.
            ScannerInformation.Finished = true;
        }
    }
}
