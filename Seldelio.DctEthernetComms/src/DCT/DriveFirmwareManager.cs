/*
 * Builds and keeps a list of firmware images found as .30x and .30p files under a source folder,
 * and decides whether a firmware upgrade may start for a selected drive. The constructor fills the
 * list once. After that, only AddFirmwareFile changes it, by copying a file into a per-version
 * subfolder, and RemoveFirmwareFile, by deleting one; each re-sorts the list after changing it.
 * FirmwareWithAppAvailable and GetFirmwareFile match entries by exact Version string and the
 * FactoryApplicationIncluded flag. CreateFirmwareUpgrader checks the drive's state and asks the
 * user before returning an upgrader, and returns null whenever it refuses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Protocols.Http;

namespace Seldelio.DctEthernetComms.DCT
{
    public class DriveFirmwareManager : IDriveFirmwareManager
    {
        private IDriveBrowser2 driveBrowser;
        public List<IFirmware> FirmwareVersions { get; private set; }

        /// <summary>
        /// Returns true only if some listed entry has exactly the same Version string and includes
        /// the factory application. A null selection, or no such entry, gives false.
        /// </summary>
        public bool FirmwareWithAppAvailable(IFirmware selectedFirmware)
        {
            if (selectedFirmware != null)
            {
                foreach (IFirmware fw in FirmwareVersions)
                {
                    if (fw.Version == selectedFirmware.Version)
                    {
                        if (fw.FactoryApplicationIncluded == true)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        public string FwSourceFolder { get; private set; }

        public IFirmwareFile1 GetFirmwareFile(string firmwareFilePath, bool useFirmwareWithApp)
        {
            // Read and parse errors are not caught here and reach the caller.
            IFirmwareFile1 ff = new FirmwareFile(File.ReadAllBytes(firmwareFilePath));
            if (useFirmwareWithApp)
            {
                // The version comes from the file just parsed, so a chosen file without the
                // application is swapped for a listed file of the same version that has it.
                IFirmware selectedFirmware = FirmwareVersions.Where(f => f.Version == ff.FwVersion && f.FactoryApplicationIncluded == true).FirstOrDefault();
                if(selectedFirmware != null)
                {
                    ff = new FirmwareFile(File.ReadAllBytes(selectedFirmware.Path));
                }
                else
                {
                    // On no match the user is told, and the file first read is returned, so the
                    // caller still gets a firmware file, without the application.
                    MessageBox.Show("Firmware with built-in Application not present in firmware folder");
                }
            }
            return ff;
        }

        public DriveFirmwareManager(string fwSourceFolder)
        {
            FwSourceFolder = fwSourceFolder;
            // The list is built only here. Files added to or removed from the folder by other
            // means are not seen until a new manager is created.
            CreateFirmwareList();
        }

        public void UpdateDriveSettings(ISimpleDriveInfo3 updatedSimpleDriveInfo, System.Net.IPAddress originalIpAddress, bool saveToFlash)
        {
            SeldelioUdpClientManager.Instance.UpdateDriveSettings(updatedSimpleDriveInfo, originalIpAddress, saveToFlash);
        }


        public IFirmware AddFirmwareFile(string firmwareFilePath)
        {
            try
            {
                IFirmwareFile1 ff1 = new FirmwareFile(File.ReadAllBytes(firmwareFilePath));
                IFirmware newFw = new Firmware(ff1, firmwareFilePath);

                // Example: FwSourceFolder C:\Fw and Version 1.4 give the subfolder C:\Fw\V1.4\.
                string subFolder = FwSourceFolder + "\\V" + newFw.Version + "\\";
              
                Directory.CreateDirectory(subFolder);
                FileInfo fi = new FileInfo(firmwareFilePath);
                // Path is set to the copy's location before the existence check, so the returned
                // entry points there even when no copy is made.
                newFw.Path = subFolder + fi.Name;
                // If a file of that name already exists in the subfolder, nothing is copied or
                // added to the list, but the new entry is still returned. Any exception, such as
                // an unreadable file, makes the method return null.
                if (!File.Exists(subFolder + fi.Name))
                {
                    File.Copy(fi.FullName, subFolder + fi.Name);
                    FirmwareVersions.Add(newFw);
                    SortVersions();
                }
                
                return newFw;
            }
            catch { }
            return null;
            
        }
        public IFirmwareUpgrader CreateFirmwareUpgrader(ISimpleDriveInfo3 selectedDrive)
        {
            // The checks run in this order. The first that fails shows its message and returns
            // null.
            if (selectedDrive.TamperProofSet)
            {
                MessageBox.Show("Drive is locked, (Base Comms.Ethernet, Parameter 936).  No firmware updates allowed.");
                return null;
            }
            // Example: a DCT drive with BootLoaderVersion "1.7" splits to "1" and is refused,
            // while "2.0" passes. Other drive types skip this check.
            if (selectedDrive.DriveType == Interfaces.InverterType.DCT && selectedDrive.BootLoaderVersion.Split('.')[0] == "1")
            {
                MessageBox.Show("Your Drive does not support Firmware upgrading via ethernet, please use the SD card or update your bootloader Firmware.");
                return null;
            }
            if (selectedDrive.DriveRunning)
            {
                MessageBox.Show("Your Drive is running. No firmware updates allowed.");
                return null;
            }
            // Only Yes creates the upgrader. No and Cancel both return null.
            if (MessageBox.Show("Change Firmware for " + selectedDrive.DriveName + "?", "Change Firmware", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                return new SeldelioFwUpgrader(selectedDrive as ISimpleDriveInfo4);
            }

            return null;
            
        }

        private void CreateFirmwareList()
        {
            if (FirmwareVersions == null)
            {
                FirmwareVersions = new List<IFirmware>();
            }
            FirmwareVersions.Clear();             
            if (FwSourceFolder != null)
            {
                if (Directory.Exists(FwSourceFolder))
                {
                    StringBuilder allFiles = new StringBuilder();

                    // Looks through subfolders too, so the per-version folders made by
                    // AddFirmwareFile are picked up. A file that cannot be read or parsed is left
                    // out of the list.
                    List<string> fns30p = Directory.EnumerateFiles(FwSourceFolder, "*.30p", SearchOption.AllDirectories).ToList();
                    // Both patterns are collected before parsing. The .30x entries are added ahead
                    // of the .30p ones, but SortVersions then sets the final order.
                    List<string> fns30x = Directory.EnumerateFiles(FwSourceFolder, "*.30x", SearchOption.AllDirectories).ToList();

                    foreach (string fn in fns30x)
                    {
                        try
                        {
                            IFirmwareFile1 ff1 = new FirmwareFile(File.ReadAllBytes(fn));
                            IFirmware newFw = new Firmware(ff1, fn);
                            FirmwareVersions.Add(newFw);
                        }
                        catch { }
                    }
                    foreach (var fn in fns30p)
                    {
                        try
                        {
                            IFirmwareFile1 ff1 = new FirmwareFile(File.ReadAllBytes(fn));
                            IFirmware newFw = new Firmware(ff1, fn);
                            FirmwareVersions.Add(newFw);
                        }
                        catch { }
                    }
                }
            }
            SortVersions();
        }
        public void RemoveFirmwareFile(IFirmware selectedFirmware)
        {
            try
            {
                // An entry not in the list changes nothing on disk.
                if (FirmwareVersions.Contains(selectedFirmware))
                {
                    // The entry leaves the list before the file is deleted. If the delete fails,
                    // the exception is swallowed and the file stays on disk while no longer
                    // listed.
                    FirmwareVersions.Remove(selectedFirmware);
                    FileInfo fi = new FileInfo(selectedFirmware.Path);

                    File.Delete(fi.FullName);
                    // The version subfolder is removed only once it holds no files. A subfolder
                    // that still has subfolders makes Delete throw, which is swallowed.
                    if (fi.Directory.GetFiles().Count() == 0)
                    {
                        fi.Directory.Delete();
                    }
                }
                SortVersions();
            }
            catch { }
        }
        private void SortVersions()
        {
            FirmwareVersions.Sort(delegate(IFirmware x, IFirmware y)
            {
                // Orders by the second dot-separated part of Version as an integer, highest first,
                // and ignores the other parts. Example: 1.12 sorts before 1.9 because 12 > 9, and
                // 1.5 ties with 2.5. A version with no second part, or a non-numeric one, makes
                // Parse throw, which List.Sort reports as an InvalidOperationException.
                var result = Int32.Parse(y.Version.Split('.')[1]).CompareTo(Int32.Parse(x.Version.Split('.')[1]));

                // On a tie, entries without the factory application come before those with it,
                // since false compares lower than true.
                if (result == 0) result = x.FactoryApplicationIncluded.CompareTo(y.FactoryApplicationIncluded);

                return result;
            });
        }



        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
