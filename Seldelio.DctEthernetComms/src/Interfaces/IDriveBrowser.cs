using System;
using System.Collections.ObjectModel;
using System.Net;

namespace Seldelio.DctEthernetComms.Interfaces
{
    /// <summary>
    /// Finds drives on the local networks; each numbered interface adds members.
    /// </summary>
    public interface IDriveBrowser : IDisposable
    {
        event EventHandler OnDriveSelected;
        /// <summary>
        /// Drives that have answered the last search, one entry per drive.
        /// </summary>
        ObservableCollection<ISimpleDriveInfo> DriveList { get; }
        ISimpleDriveInfo SelectedDrive { get; set; }
        void FindDrives();
    }

    public interface IDriveBrowser2 : IDriveBrowser
    {
        /// <summary>
        /// Sends the changed settings to the drive that answered at originalIpAddress.
        /// </summary>
        void UpdateDriveSettings(ISimpleDriveInfo3 updatedSimpleDriveInfo, IPAddress originalIpAddress, bool saveToFlash);
    }

    public interface IDriveBrowser4 : IDriveBrowser2
    {
        /// <summary>
        /// When set, FindDrives asks every host of SubnetToScan instead of broadcasting.
        /// </summary>
        bool ScanSubNet { get; set; }
        string SubnetToScan { get; set; }
        void WinkDrive(ISimpleDriveInfo drive);
        void GotoDriveWebPage(ISimpleDriveInfo4 drive);
    }
}
