using System;
using NewScanner.ViewModels;

namespace MelteVia.NET.Demo
{
    /// <summary>
    /// What the scanner view models share with their callers: the scanner's name, its latest image and
    /// whether the last scan has finished.
    /// </summary>
    public static class ScannerInformation
    {
        private static readonly MainViewModel s_MainViewModel = new MainViewModel();

        public static string ScannerName;

        public static volatile Image image;

        // Set by the scanner's callback thread and read in a loop by another thread.
        public static volatile bool Finished;

        public static MainViewModel GetScanner()
        {
            return s_MainViewModel;
        }

        public static ScanMode GetScanMode(string name)
        {
            return (ScanMode)Enum.Parse(typeof(ScanMode), name);
        }
    }
}
