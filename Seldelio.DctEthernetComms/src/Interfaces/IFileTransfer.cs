using System;
using System.Net;

namespace Seldelio.DctEthernetComms.Interfaces
{

    /// <summary>
    /// Transfers are asynchronous: results come through the Completed events, and failures through
    /// Error.
    /// </summary>
    public interface IFileTransfer : IDisposable
    {
        event EventHandler<UploadCompletedEventArgs> UploadCompleted;
        event EventHandler<UploadProgressEventArgs> UploadProgress;
        event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        event EventHandler<DownloadProgressEventArgs> DownloadProgress;
        
        /// <summary>
        /// An Exception object, null if no error.
        /// </summary>
        Exception Error { get; }

        /// <summary>
        /// Sends the bytes already held in memory; filename is the name the file gets on the drive.
        /// </summary>
        void WriteToDrive(IPAddress ipaddress, string disk, byte[] file, string filename);

        /// <summary>
        /// Copies a drive file to a local folder; source and destination names may differ.
        /// </summary>
        void GetFromDrive(IPAddress ipaddress, string disk,
        string sourceFolder, string destinationFolder,
        string sourceFilename, string destinationFilename);

    }

    /// <summary>
    /// Port 80 variants for drives with embedded linknet; they take no disk argument.
    /// </summary>
    public interface IFileTransfer1 : IFileTransfer
    { 
        /// <summary>
        /// Upload file to port 80 of drives that have embedded linknet
        /// </summary>
        void WriteToDriveUsingPort80(IPAddress ipaddress, byte[] file, string filename);

        /// <summary>
        /// Download file from port 80 of drives that have embedded linknet
        /// </summary>
        void GetFromDriveUsingPort80(IPAddress ipaddress,
            string sourceFolder, string destinationFolder,
            string sourceFilename, string destinationFilename);
    }

    public interface IFileTransfer2 : IFileTransfer1
    {
        /// <summary>
        /// Copies the file from one folder on a disk to another folder on the same disk or to a different disk
        /// </summary>
        /// <param name="ipaddress">IP address of the drive we are copying from.</param>
        /// <param name="sourceDisk">Source disk e.g. "Disk0"</param>
        /// <param name="destinationDisk">Destination disk e.g. "Disk0"</param>
        /// <param name="sourceFolder">Source folder</param>
        /// <param name="destinationFolder">Destination folder</param>
        /// <param name="sourceFilename">Source Filename</param>
        /// <param name="destinationFilename">Destination filename</param>
        void CopyFile(IPAddress ipaddress,
                      string sourceDisk, string destinationDisk,
                      string sourceFolder, string destinationFolder,
                      string sourceFilename, string destinationFilename);
    }
}
