using System;
using System.Collections.Generic;
using System.Net;

namespace Seldelio.DctEthernetComms.Interfaces
{
    /// <summary>
    /// Manages the local firmware store and creates the upgrader that matches each drive type, so
    /// callers never pick an upgrader themselves.
    /// </summary>
    public interface IDriveFirmwareManager : IDisposable
    {
        /// <summary>
        /// Returns a collection of all VALID firmware files in the subfolder
        /// located in the EXE folder called "Firmware"
        /// </summary>
        List<IFirmware> FirmwareVersions { get; }
        /// <summary>
        /// Gets the local folder used to store firmware files
        /// </summary>
        string FwSourceFolder { get; }
        /// <summary>
        /// Given a new set of settings, this method sends the settings to the drive
        /// and returns the response from the drive back to the caller.
        /// The  SimpleDriveInfo class has conversion constructors handling the 
        /// conversions. We are using System.Net.IPAddress as this is Microsoft's  preferred method, but we 
        /// get the drive from our system as a string, so we have to convert our  address into an .NET IPAddress
        /// for the call to the server. The response also has to be converted back into the System.String.
        /// 
        /// if the server fails to boot the drive up with the new settings, it will revert back to the original
        /// settings for use after a reboot only. It will not change them until the user specifically calls this
        /// method. The safest way to do this is to call this method  before calling the UpdateTcpEthernetPortSettings
        /// method, but it is also valid to upgrade the  firmware to run on the newer settings.
        /// 
        /// Call with saveToFalsh as false if just setting the ipaddress to force a reboot so the new
        /// settings are enabled.
        /// </summary>
        void UpdateDriveSettings(ISimpleDriveInfo3 updatedSimpleDriveInfo, IPAddress originalIpAddress, bool saveToFlash);
        /// <summary>
        /// Creates an instance of a new FirmwareUpgrader according to the drive type
        /// </summary>
        IFirmwareUpgrader CreateFirmwareUpgrader(ISimpleDriveInfo3 SelectedDrive);
        /// <summary>
        /// Create an instance of FirmwareFile for a given firmware file path.
        /// Useful if you want to interrupt the upload as the byte arrays have already been read from the disk.
        /// Just call selectedFirmwareUpgrader.UpdateTcpEthernetPortSettings(ipAddress) 
        /// and follow up with selectedFirmwareUpgrader.SendFwStream(myFirmwareFile);
        /// Useful if the xml file changes
        /// </summary>
        IFirmwareFile1 GetFirmwareFile(string firmwareFilePath, bool useFirmwareWithApp);

        /// <summary>
        /// Adds a firmware file to the local firmware file source folder
        /// Returns null if an invalid firmware file was added
        /// </summary>
        IFirmware AddFirmwareFile(string firmwareFilePath);

        /// <summary>
        /// Tells whether the given firmware entry has a bundled application variant, which decides
        /// the useFirmwareWithApp flag passed to GetFirmwareFile.
        /// </summary>
        bool FirmwareWithAppAvailable(IFirmware selectedFirmware);
        /// <summary>
        /// Removes the entry from the local firmware source folder, so it no longer appears in
        /// FirmwareVersions.
        /// </summary>
        void RemoveFirmwareFile(IFirmware selectedFirmware);
    }
}
