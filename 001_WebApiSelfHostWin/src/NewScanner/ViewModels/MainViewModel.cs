using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Windows.Forms.Integration;
using System.Windows.Threading;

using MelteVia.NET;

namespace NewScanner.ViewModels
{
    #region PageID

    public enum PageID
    {
        ScannerList,
        Scanner,
        ScanDemo
    }

    #endregion
    #region ScannerState

    /// <summary>
    /// Members take the values 0 to 15 in declaration order, so reordering them changes any value
    /// stored or compared as a number.
    /// </summary>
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
