/*
 * Keeps an observable list of drives found over UDP and tracks which one is selected. Scans are
 * started through the object from SeldelioUdpClientManager.Instance, and replies come back
 * asynchronously through its UdpMessageReceived event. Each reply becomes a SimpleDriveInfo, added
 * on the WPF dispatcher thread unless an equal entry is already listed. Setting SelectedDrive
 * rebuilds a name/value list of the drive's public properties and then raises OnDriveSelected.
 * After settings are pushed to a drive, a full rescan runs, and the drive with the same MAC id is
 * selected again once its reply arrives.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using Seldelio.DctEthernetComms.Common;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Protocols.Messages;

namespace Seldelio.DctEthernetComms.DCT
{
    public class DriveBrowser : IDriveBrowser4
    {
        /// <summary>
        /// Static, so every DriveBrowser instance shares this lock. It pairs the Contains check
        /// with the Add, so two replies handled at once cannot both add an equal drive.
        /// </summary>
        private static readonly object _driveListLocker = new object();
        private SeldelioUdpClientManager seldelioUdpClientManager;
        public event EventHandler OnDriveSelected;
        private ObservableCollection<ISimpleDriveInfo> driveList;
        public Exception Error { get; private set; }
        public ObservableCollection<ISimpleDriveInfo> DriveList
        {
            get
            {
                return this.driveList;
            }
        }

        /// <summary>
        /// Always returns null. The subnet to scan is held as a single string by the UDP client
        /// manager, through SubnetToScan.
        /// </summary>
        public ObservableCollection<IPAddress> SubnetsToScan
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The MAC id of the drive that ForceDriveRefresh selects when its reply arrives.
        /// </summary>
        private string refreshMacId;
        private ISimpleDriveInfo selectedDrive;
        public ISimpleDriveInfo SelectedDrive
        {
            get { return selectedDrive; }

            set
            {
                // The property list is rebuilt before OnDriveSelected fires, so handlers already
                // see the new drive's values in SelectedDriveAllSettingsKVP. Setting null clears
                // that list and still raises the event.
                this.selectedDrive = value;
                this.PopulateSelectedDriveInfoKeyValuePairs();
                this.OnDriveSelected?.Invoke(this, new EventArgs());
            }
        }

        private List<KeyValuePair<string, string>> selectedDriveInfoKeyValuePairs = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Returns the same list instance every time. It is cleared and refilled in place on each
        /// selection, so a caller holding it sees it change.
        /// </summary>
        public List<KeyValuePair<string, string>> SelectedDriveAllSettingsKVP
        {
            get
            {
                return this.selectedDriveInfoKeyValuePairs;
            }
        }


        /// <summary>
        /// Passed to the UDP manager's FindDrives on each scan started by FindDrives.
        /// </summary>
        public bool ScanSubNet { get; set; }
        public string SubnetToScan 
        { 
            get
            {
                return this.seldelioUdpClientManager.SubnetToScan;
            }
            set
            {
                this.seldelioUdpClientManager.SubnetToScan = value;
            }
        }



        public DriveBrowser()
        {
            this.driveList = new ObservableCollection<ISimpleDriveInfo>();
            seldelioUdpClientManager = SeldelioUdpClientManager.Instance;
            // The handler stays subscribed until Dispose, which also disposes the manager object
            // itself.
            seldelioUdpClientManager.UdpMessageReceived += this.SeldelioUdpClientManager_UdpMessageReceived;
        }
        /// <summary>
        ///     When i recieve an Udp message, create a drive List.
        /// </summary>
        /// <param name="sender">SeldelioUdpClient</param>
        /// <param name="e">MessageRecievedEventArgs</param>
        private void SeldelioUdpClientManager_UdpMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // The sender is typed as Object in the event handler, so to access its properties, we can cast it. 
            var senderAsSeldelioUdpClient = sender as SeldelioUdpClient;
            var udpReply = e.DeviceUdpReply;
            //Quit Here...
            if (udpReply == null) return;
            // Throws if the sender is not a SeldelioUdpClient, because the "as" cast gives null and
            // the adapter fields are then read from it.
            ISimpleDriveInfo driveInfo = new SimpleDriveInfo(udpReply, senderAsSeldelioUdpClient.AdapterIpAddress, senderAsSeldelioUdpClient.AdapterSubnetMask, senderAsSeldelioUdpClient.AdapterName);

            lock (_driveListLocker)
            {
                //Stops Duplications..
                if (!DriveList.Contains(driveInfo))
                {
                    // Invoke is synchronous, so the lock is held until the UI thread has added the
                    // entry. Changes to an ObservableCollection bound to WPF controls have to
                    // happen on the dispatcher thread. This path needs Application.Current, so it
                    // needs a running WPF application.
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        DriveList.Add(driveInfo);
                        // The cast assumes SimpleDriveInfo implements ISimpleDriveInfo3. Matching
                        // on the MAC id lets a drive whose IP address was just changed be found
                        // again. refreshMacId is reset so later replies do not reselect the drive.
                        if (((ISimpleDriveInfo3)driveInfo).MacIdString == this.refreshMacId)
                        {
                            this.refreshMacId = null;
                            SelectedDrive = driveInfo;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// find drives
        /// </summary>
        public void FindDrives()
        {
            // Clears the shared socket error flag before a new scan starts.
            Global.UDP_DCT_SocketError = false;

            // The list is emptied first, so every reply to this scan counts as new and a drive
            // that no longer answers drops out.
            this.DriveList.Clear();
            this.seldelioUdpClientManager.FindDrives(this.ScanSubNet);
        }



        public void FindDriveByIpAddress(IPAddress ipaddress)
        {
            this.DriveList.Clear();
            // Replies go through the same handler as a full scan, so the list holds only the
            // drives that answer this address.
            this.seldelioUdpClientManager.FindDriveByIpAddress(ipaddress);
        }

        public void UpdateDriveSettings(ISimpleDriveInfo3 updatedSimpleDriveInfo, IPAddress originalIpAddress, bool saveToFlash)
        {
            seldelioUdpClientManager.UpdateDriveSettings(updatedSimpleDriveInfo, originalIpAddress, saveToFlash);
            // Blocks the calling thread for 500 ms between sending the settings and starting the
            // rescan. On the UI thread, the window does not respond for that time.
            Thread.Sleep(500);
            try
            {
                string macId = updatedSimpleDriveInfo.MacIdString;
                // Any exception from the refresh is swallowed, so the caller is not told if the
                // rescan could not start.
                ForceDriveRefresh(macId);
            }
            catch
            {

            }
        }


        public void ForceDriveRefresh(string macId)
        {
            try
            {
                // The rescan is asynchronous, so the drive is selected on the dispatcher thread
                // when its reply arrives (SeldelioUdpClientManager_UdpMessageReceived).
                this.refreshMacId = macId;
                // Because FindDrives clears the list, the drive's reply is added again and
                // compared with refreshMacId. If no drive with that MAC answers, refreshMacId
                // stays set, and a matching reply from a later scan still selects it.
                FindDrives();
            }
            catch
            {

            }
        }
        public void GotoDriveWebPage(ISimpleDriveInfo4 drive)
        {
            Process.Start("http://" + (drive.IpAddress).ToString());
        }

        public void WinkDrive(ISimpleDriveInfo drive)
        {
            this.seldelioUdpClientManager.WinkDrive(drive);
        }

        private void PopulateSelectedDriveInfoKeyValuePairs()
        {
            // The list stays empty when the new selection is null or has no MAC id.
            this.selectedDriveInfoKeyValuePairs.Clear();
            if (this.SelectedDrive != null && this.SelectedDrive.MacId != null)
            {
                // Reads every public property of the runtime type, not only those of
                // ISimpleDriveInfo. A null value makes ToString throw, and an indexed property
                // makes GetValue throw. Both are caught and that entry is left out, so the list
                // holds only properties that gave a string.
                foreach (PropertyInfo pi in this.SelectedDrive.GetType().GetProperties())
                {
                    try
                    {
                        var prop = new KeyValuePair<string, string>(pi.Name, pi.GetValue(this.SelectedDrive).ToString());
                        this.selectedDriveInfoKeyValuePairs.Add(prop);
                    }
                    catch
                    {
                    }
                }
            }
        }

        public void Dispose()
        {
            this.seldelioUdpClientManager.UdpMessageReceived -= SeldelioUdpClientManager_UdpMessageReceived;
            // Disposes the manager object obtained from SeldelioUdpClientManager.Instance, not
            // just this browser's subscription to it.
            seldelioUdpClientManager.Dispose();
        }
    }
}
