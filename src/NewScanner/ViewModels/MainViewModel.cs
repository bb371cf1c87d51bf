/*
 * Finds the LiveTouch scanner through the MelteVia API and keeps a ScannerViewModel for it, which
 * callers then open and query for auto-scan modes. GetScanner must run first, because it sets
 * m_Scanner, which OpenScanner and GetScannerOptions both dereference. It also stores the
 * scanner's type name in the shared ScannerInformation.ScannerName.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Windows.Forms.Integration;
using System.Windows.Threading;

using MelteVia.NET;
using MelteVia.NET.Demo;

namespace NewScanner.ViewModels
{
    /// <summary>
    /// The scanner list side of the app: finds the attached LiveTouch scanner and keeps its view model.
    /// </summary>
    public class MainViewModel
    {
        public ScannerViewModel m_Scanner;

        /// <summary>
        /// Guards MelteViaApi.Initialize so it runs at most once per MainViewModel instance.
        /// </summary>
        private bool m_Initialized;

        public void GetScanner()
        {
            if (!m_Initialized)
            {
                MelteViaApi.Initialize();
                m_Initialized = true;
            }

            // Only the first serial is used, since the return ends the method after it. With no
            // scanners, m_Scanner and ScannerName keep their previous values.
            foreach (var serial in MelteViaApi.GetScannerList())
            {
                ScannerInformation.ScannerName = MelteViaApi.GetScannerTypeName(MelteViaApi.GetScannerType(serial));
                // Keeps the existing view model while the same scanner stays attached.
                if (m_Scanner == null || m_Scanner.Serial != serial)
                {
                    m_Scanner = new ScannerViewModel(serial);
                }
                return;
            }
        }

        public void OpenScanner()
        {
            // Opening is skipped in any other state.
            if (m_Scanner.State == ScannerState.Closed)
            {
                m_Scanner.Open();
            }
        }

        /// <summary>
        /// The scan modes the open scanner can auto-scan, read while the sequence is enumerated.
        /// </summary>
        public IEnumerable<ScanMode> GetScannerOptions()
        {
            // Lazy iterator: capabilities are queried only as the caller enumerates, so exceptions
            // surface then.
            foreach (ScanMode mode in Enum.GetValues(typeof(ScanMode)))
            {
                if (m_Scanner.Scanner.GetScanModeCapabilities(mode).SupportsAutoScan)
                {
                    yield return mode;
                }
            }
        }
    }

    #region PageID

    public enum PageID
    {
        ScannerList,
        Scanner,
        ScanDemo
    }

    #endregion
    #region ScannerState

    public enum ScannerState
    {
        Closed,
        Idle,
        BeginOpen,
        BeginBeep,
        BeginAddLogo,
        BeginPreview,
        BeginAbort,
        BeginManualScan,
        BeginAutoScan,
        BeginTouch,
        BeginSignature,
        BeginClose,
        Preview,
        AutoScan,
        Signature,
        Touch,
    }

    #endregion
}
