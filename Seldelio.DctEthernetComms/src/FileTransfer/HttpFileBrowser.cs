/*
 * The drive's file server on port 8080, where files are at http://ip:8080/disk:/path (see
 * HttpFileTransfer). The path after "disk:/" travels URL-encoded as one segment, slashes
 * included; empty and "." parts of it name no folder, so "/" and "." are the disk's root. The
 * disk name is lower-cased. A command follows as the query:
 *   GET http://ip:8080/disk:/path?dir     lists the folder: 200 with UTF-8 text, one line per
 *                                         entry, "name TAB length TAB date": length is the size in
 *                                         bytes, or "<DIR>" for a folder; date is the Unix time
 *                                         (seconds) the entry was written.
 *   GET http://ip:8080/disk:/path?delete  deletes the file, or the folder with all it holds: 200.
 *   GET http://ip:8080/disk:/path?mkdir   creates the folder; its parent must exist: 200.
 * A request that fails is answered with an error status and an HTML page that gives the
 * drive's message in a <b>...</b> element.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Protocols.Common;

namespace Seldelio.DctEthernetComms.FileTransfer
{
    /// <summary>
    /// Uses HTTP protocol to list, delete and create files and folders on the disks of a drive
    /// </summary>
    public class HttpFileBrowser : IFileBrowser, IDisposable
    {
        private string LIST_FOLDER = "http://{0}:8080/{1}:/{2}?dir";
        private string DELETE_FILE = "http://{0}:8080/{1}:/{2}?delete";
        private string NEW_FOLDER = "http://{0}:8080/{1}:/{2}?mkdir";

        private WebClient webClient = HttpFactory.CreateWebClient();

        /// <summary>
        /// The exception of the last call that failed; each call clears it first.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// Folders first, then files, each by name. A folder is kept when includeFolders is set or
        /// the filter is "."; a file when the filter is "*.*" or its name ends with the filter.
        /// On failure the list is empty and Error is set.
        /// </summary>
        public List<ISimpleFileInfo> GetFileList(IPAddress ipaddress, string disk, string path, string filter, bool includeFolders)
        {
            List<ISimpleFileInfo> fileList = new List<ISimpleFileInfo>();
            this.Error = null;
            try
            {
                string listing = this.webClient.DownloadString(string.Format(LIST_FOLDER, ipaddress.ToString(), disk.ToLower(),
                                                                             HttpUtility.UrlEncode(path)));
                foreach (string line in listing.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] fields = line.Split('\t');
                    DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(long.Parse(fields[2])).ToLocalTime();
                    SimpleFileInfo fileInfo = new SimpleFileInfo(fields[0], fields[1], date, disk);

                    if (fileInfo.IsFolder ? (includeFolders || filter == ".")
                                          : (filter == "*.*" || (filter != "." && fileInfo.FileOrFolderName.EndsWith(filter, StringComparison.OrdinalIgnoreCase))))
                    {
                        fileList.Add(fileInfo);
                    }
                }
                fileList.Sort(new SimpleFileInfoComparer());
            }
            catch (Exception ex)
            {
                this.Error = ex;
                fileList.Clear();
            }
            return fileList;
        }

        public bool DeleteFile(IPAddress ipaddress, string disk, string path)
        {
            return this.SendCommand(DELETE_FILE, ipaddress, disk, path);
        }

        public bool NewFolder(IPAddress ipaddress, string disk, string path)
        {
            return this.SendCommand(NEW_FOLDER, ipaddress, disk, path);
        }

        /// <summary>
        /// Sends one of the commands above; false, with Error set, when the drive refuses it.
        /// </summary>
        private bool SendCommand(string command, IPAddress ipaddress, string disk, string path)
        {
            this.Error = null;
            try
            {
                this.webClient.DownloadString(string.Format(command, ipaddress.ToString(), disk.ToLower(), HttpUtility.UrlEncode(path)));
                return true;
            }
            catch (Exception ex)
            {
                this.Error = ex;
                return false;
            }
        }

        public void Dispose()
        {
            if (webClient != null)
            {
                webClient.Dispose();
                webClient = null;
            }
        }
    }
}
