/*
 * Stand-in for the drive's file server (see DriveStandIn.cs): the files of each disk kept in
 * memory, served on port 8080 as the library's HttpFileTransfer sends and fetches them (a
 * multipart POST to "/" whose part's filename is "disk:/" and the URL-encoded path, the file at
 * /disk:/path) and as HttpFileBrowser's top comment gives the listing, delete and new-folder
 * requests. On port 80 it takes the port-80 upload (the filename has no disk, so it goes to
 * "local") and the GET of a file in "local"; it leaves every other port-80 request to the other
 * handlers. A failure is answered with an error page whose message is in <b>...</b>.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace DriveStandIn
{
    public partial class DriveStandIn
    {
        /// <summary>
        /// A file, or a folder when Bytes is null; Date is in Unix seconds.
        /// </summary>
        private class StoredFile
        {
            public byte[] Bytes;
            public long Date;
        }

        private const string Port80Disk = "local";

        /// <summary>
        /// Disk name to its entries, each under its path ("/logs/a.bin"); the root is "".
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, StoredFile>> disks = new Dictionary<string, Dictionary<string, StoredFile>>();

        /// <summary>
        /// Maps every byte to the char of the same code, so indexes in the text are indexes in the bytes.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        partial void StartFiles()
        {
            foreach (string disk in new[] { "local", "usb1", "usb2" })
            {
                this.disks[disk] = new Dictionary<string, StoredFile>();
            }
            this.httpHandlers.Add(this.AnswerFiles);
        }

        private bool AnswerFiles(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            bool port80 = request.LocalEndPoint.Port == 80;
            string[] url = request.RawUrl.Split(new[] { '?' }, 2);

            if (request.HttpMethod == "POST" && url[0] == "/" && (request.ContentType ?? "").StartsWith("multipart/form-data"))
            {
                this.Upload(context);
                return true;
            }
            if (request.HttpMethod != "GET")
            {
                return false;
            }
            if (port80)
            {
                StoredFile file = null;
                lock (this.disks)
                {
                    this.disks[Port80Disk].TryGetValue(NormalPath(url[0]), out file);
                }
                if (file == null || file.Bytes == null)
                {
                    return false;
                }
                Send(context, 200, "application/octet-stream", file.Bytes);
                return true;
            }

            int colon = url[0].IndexOf(":/", StringComparison.Ordinal);
            string disk = colon < 0 ? "" : url[0].Substring(1, colon - 1).ToLowerInvariant();
            string path = colon < 0 ? "" : NormalPath(url[0].Substring(colon + 2));
            string command = url.Length > 1 ? url[1] : "";
            lock (this.disks)
            {
                Dictionary<string, StoredFile> files;
                StoredFile file = null;
                if (!this.disks.TryGetValue(disk, out files))
                {
                    SendError(context, 404, "No disk " + disk);
                    return true;
                }
                // The root is a folder that is always there.
                bool exists = path == "" || files.TryGetValue(path, out file);
                bool isFolder = exists && (file == null || file.Bytes == null);

                if (command == "dir" && isFolder)
                {
                    string listing = string.Concat(files.Where(entry => ParentOf(entry.Key) == path).Select(entry =>
                        entry.Key.Substring(path.Length + 1) + "\t" +
                        (entry.Value.Bytes == null ? "<DIR>" : entry.Value.Bytes.Length.ToString()) + "\t" + entry.Value.Date + "\n"));
                    Send(context, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(listing));
                }
                else if (command == "mkdir" && !exists && FolderExists(files, ParentOf(path)))
                {
                    files[path] = new StoredFile { Date = UnixNow() };
                    Send(context, 200, "text/plain", new byte[0]);
                }
                else if (command == "delete" && exists && path != "")
                {
                    foreach (string key in files.Keys.Where(key => key == path || key.StartsWith(path + "/", StringComparison.Ordinal)).ToList())
                    {
                        files.Remove(key);
                    }
                    Send(context, 200, "text/plain", new byte[0]);
                }
                else if (command == "" && exists && !isFolder)
                {
                    Send(context, 200, "application/octet-stream", file.Bytes);
                }
                else
                {
                    SendError(context, exists ? 409 : 404, (command == "" ? "read" : command) + " " + path + ": " +
                                                          (exists ? "not allowed" : "not found") + " on " + disk);
                }
            }
            return true;
        }

        /// <summary>
        /// Stores the part named "file" of a multipart upload under its filename, dated by the
        /// Unix-Date header.
        /// </summary>
        private void Upload(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);
            string text = Latin1.GetString(body.ToArray());
            string boundary = "--" + request.ContentType.Substring(request.ContentType.IndexOf("boundary=", StringComparison.Ordinal) + 9);

            int partStart = text.IndexOf(boundary, StringComparison.Ordinal);
            int dataStart = text.IndexOf("\r\n\r\n", partStart, StringComparison.Ordinal) + 4;
            int dataEnd = text.IndexOf("\r\n" + boundary, dataStart, StringComparison.Ordinal);
            Match name = Regex.Match(text.Substring(partStart, dataStart - partStart), "name=\"file\"; filename=\"([^\"]*)\"");

            string filename = name.Groups[1].Value;
            int colon = filename.IndexOf(":/", StringComparison.Ordinal);
            string disk = colon < 0 ? Port80Disk : filename.Substring(0, colon).ToLowerInvariant();
            string path = NormalPath(colon < 0 ? filename : filename.Substring(colon + 2));
            long date;
            if (!long.TryParse(request.Headers["Unix-Date"], out date))
            {
                date = UnixNow();
            }

            lock (this.disks)
            {
                Dictionary<string, StoredFile> files;
                StoredFile file;
                if (!this.disks.TryGetValue(disk, out files) || path == "" || !FolderExists(files, ParentOf(path)) ||
                    (files.TryGetValue(path, out file) && file.Bytes == null))
                {
                    SendError(context, 404, "Cannot write " + path + " on " + disk);
                    return;
                }
                files[path] = new StoredFile { Bytes = body.ToArray().Skip(dataStart).Take(dataEnd - dataStart).ToArray(), Date = date };
            }
            Send(context, 200, "text/html", Encoding.UTF8.GetBytes("<html><body>" + HttpUtility.HtmlEncode(path) + " written</body></html>"));
        }

        /// <summary>
        /// The URL-decoded path as "/a/b", without empty or "." parts; the root is "".
        /// </summary>
        private static string NormalPath(string encodedPath)
        {
            return string.Concat(HttpUtility.UrlDecode(encodedPath).Split('/').Where(part => part != "" && part != ".").Select(part => "/" + part));
        }

        private static string ParentOf(string path)
        {
            return path.Substring(0, Math.Max(path.LastIndexOf('/'), 0));
        }

        private static bool FolderExists(Dictionary<string, StoredFile> files, string path)
        {
            StoredFile folder;
            return path == "" || (files.TryGetValue(path, out folder) && folder.Bytes == null);
        }

        private static long UnixNow()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        private static void Send(HttpListenerContext context, int status, string contentType, byte[] bytes)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static void SendError(HttpListenerContext context, int status, string message)
        {
            Send(context, status, "text/html", Encoding.UTF8.GetBytes("<html><head><title>Error " + status + "</title></head>\r\n" +
                "<body><h1>Error " + status + "</h1><p><b>" + HttpUtility.HtmlEncode(message) + "</b></p></body></html>\r\n"));
        }
    }
}
