using System;
using System.Collections.Generic;
using System.Net;

namespace Seldelio.DctEthernetComms.Interfaces
{
    /// <summary>
    /// Paths on the drive use "/" for the root; disk names a storage area on the drive.
    /// </summary>
    public interface IFileBrowser : IDisposable
    {
        /// <summary>
        /// Get the list full list of files from the drive. This is a mock up function
        /// at the moment.
        /// </summary>
        /// <param name="ipaddress">IP Address of the Drive</param>
        /// <param name="disk">Typically "local", but  might be extended later to support NAS drives etc</param>
        /// <param name="path">Path of the folder we want to display. "/" means the root folder
        /// and "." means the current folder.</param>
        /// <param name="filter">File extension filter. "." displays folders only.Pass "*.*" to
        /// get all files. Pass in the extension required e.g. ".bin" to filter all .bin files.</param>
        /// <param name="includeFolders">Boolean to flag whether folders are wanted along with the files.</param>
        /// <returns>List of SimpleFileInfo objects, some are folders and ome are files. </returns>
        List<ISimpleFileInfo> GetFileList(IPAddress ipaddress, string disk, string path, string filter, bool includeFolders);
   
        /// <summary>
        /// An exception object if an error has occured, null if no error.
        ///  Use this mechanism for UI functions, the other mechanism is for internal checking etc
        /// </summary>
        Exception Error { get; }

        /// <summary>
        /// Returns false on failure; the details are then in Error rather than in a thrown
        /// exception.
        /// </summary>
        bool DeleteFile(IPAddress ipaddress, string disk, string path);

        /// <summary>
        /// Creates a folder at the given path; failure is reported the same way as DeleteFile.
        /// </summary>
        bool NewFolder(IPAddress ipaddress, string disk, string path);
    }

    /// <summary>
    /// Adds whole-disk formatting, which removes every file on the named disk.
    /// </summary>
    public interface IFileBrowser1 : IFileBrowser
    {
        /// <summary>
        /// Deletes all files before removing (and hence reformatting )a drive (run from port 80 webserver on drives apart from embedded and EIP
        /// runs from the port 88 web server).
        /// </summary>
        bool FormatDisk(System.Net.IPAddress ipaddress, string disk);
    }

    public interface IFileBrowser2 : IFileBrowser1
    {
        /// <summary>
        /// Both paths are on the same disk; it moves as well as renames if the folder part differs.
        /// </summary>
        bool RenameFileOrFolder(IPAddress ipaddress, string disk, string originalPath, string newPath);

    }

    public interface IFileBrowser3 : IFileBrowser2
    {
        /// <summary>
        /// Raised after the file list changes, so views can refresh.
        /// </summary>
        event EventHandler<EventArgs> FilesChanged;
    }
}
