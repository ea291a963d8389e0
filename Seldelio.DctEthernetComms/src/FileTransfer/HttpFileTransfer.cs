using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using Seldelio.DctEthernetComms.Interfaces;
using System.ComponentModel;
using Seldelio.DctEthernetComms.Common;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using Seldelio.DctEthernetComms.Protocols.Common;
using System.Web;

namespace Seldelio.DctEthernetComms.FileTransfer
{
    /// <summary>
    /// Uses HTTP protocol to upload/download files to/from DCT
    /// </summary>
    public class HttpFileTransfer : IFileTransfer2, IFileTransfer1, IFileTransfer, IDisposable
    {
        /// <summary>
        /// Carries the upload target of a copy through DownloadDataAsync as its user state, so the
        /// completion handler knows where to write the downloaded bytes.
        /// </summary>
        internal class CopyObject
        {
            public string DestinationDisk
            {
                get;
                set;
            }
            public string DestinationFolder
            {
                get;
                set;
            }
            public string DestinationFileName
            {
                get;
                set;
            }
            public IPAddress ipAddress
            {
                get;
                set;
            }
        }
        #region Events
        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;
        public event EventHandler<UploadCompletedEventArgs> UploadCompleted;
        public event EventHandler<UploadProgressEventArgs> UploadProgress;
        #endregion

        #region Properties
        public Exception Error { get; private set; }
        #endregion

        private string UPLOAD_FILE = "http://{0}:8080";
        private string UPLOAD_FILE_PORT80 = "http://{0}:80";
        private string DOWNLOAD_FILE = "http://{0}:8080/{1}:/{2}";
        private string DOWNLOAD_FILE_PORT80 = "http://{0}:80/{1}";


        private string PACKAGE_FORMAT =
                "--{0}\r\n" +
               "Content-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\n" +
               "Content-Type: {2}\r\n\r\n" +
               "{3}\r\n" +
               "--{0}--\r\n";

        /// <summary>
        /// Start time of the current transfer. It is shared by all operations, so starting a second
        /// transfer before the first finishes resets the speed calculation for both.
        /// </summary>
        private TimeSpan transferStartTime = new TimeSpan();
        /// <summary>
        /// Only one transfer can be tracked at a time; each start method overwrites this field, and a
        /// completion releases its client only while this field still holds it.
        /// </summary>
        private WebClient webClient = null;
        public void CopyFile(IPAddress ipaddress, string sourceDisk, string destinationDisk,
                                        string sourceFolder, string destinationFolder, string sourceFilename, string destinationFilename)
        {
            // A root folder "/" becomes empty; any other folder is normalised to exactly one
            // leading and one trailing slash, so "a/b/" and "/a/b" both give "/a/b/".
            sourceFolder = (sourceFolder != "/") ? ("/" + sourceFolder.Trim('/') + "/") : string.Empty;
            webClient = HttpFactory.CreateWebClient();

            // Download File
            webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            webClient.DownloadDataCompleted += WebClient_DownloadDataCompleted;

            // The whole path, slashes included, is URL-encoded, so "/logs/x.txt" travels as one
            // encoded segment after "disk:/"; the disk letter is lower-cased to match the device's
            // path form.
            string formedUri = string.Format(DOWNLOAD_FILE, ipaddress.ToString(), sourceDisk.ToLower(), 
                                             HttpUtility.UrlEncode(sourceFolder +sourceFilename));

            // Used for Timer Calculation on Progress
            transferStartTime = DateTime.Now.TimeOfDay;

            object state = new CopyObject() { ipAddress = ipaddress, 
                                              DestinationDisk = destinationDisk, 
                                              DestinationFolder = destinationFolder,
                                              DestinationFileName = destinationFilename };
            webClient.DownloadDataAsync(new Uri(formedUri), state);
        }

        /// <summary>
        /// Second half of CopyFile: takes the downloaded bytes and uploads them with WriteToDrive.
        /// If the download failed, the upload never starts and UploadCompleted reports the error
        /// for the copy.
        /// </summary>
        void WebClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            CopyObject copyObject = e.UserState as CopyObject;
            // The download client must be released before WriteToDrive, because WriteToDrive
            // replaces the single shared webClient field with a new instance.
            if (webClient == sender)
            {
                webClient.DownloadProgressChanged -= WebClient_DownloadProgressChanged;
                webClient.DownloadDataCompleted -= WebClient_DownloadDataCompleted;

                webClient.Dispose();
                webClient = null;
            }

            if (e.Error != null)
            {
                if (UploadCompleted != null)
                    UploadCompleted(this, new UploadCompletedEventArgs() { Error = e.Error.Message, Success = false });
                return;
            }
            byte[] file = e.Result;

            // DestinationFolder and DestinationFileName are joined as given, so the folder must
            // already end with a slash when a folder is used.
            WriteToDrive(copyObject.ipAddress, copyObject.DestinationDisk, file, copyObject.DestinationFolder + copyObject.DestinationFileName);
        }

        /// <summary>
        /// Port 80 upload: the form filename is the bare encoded name, with no disk prefix, unlike
        /// WriteToDrive.
        /// </summary>
        public void WriteToDriveUsingPort80(IPAddress ipaddress, byte[] file, string filename)
        {
            string formedUri = string.Format(UPLOAD_FILE_PORT80, ipaddress.ToString());

            filename = filename.TrimStart('/');// Remove leading slashes
            filename = HttpUtility.UrlEncode(filename);

            webClient = HttpFactory.CreateWebClient();
            webClient.UploadProgressChanged += WebClient_UploadProgressChanged;
            webClient.UploadDataCompleted += WebClient_UploadDataCompleted;

          
            // Boundry
            string boundary = "------------------------" + DateTime.Now.Ticks.ToString("x");
            webClient.Headers.Add("Unix-Date", UtilityServices.ConvertToUnixTimestamp(DateTime.Now).ToString());
            webClient.Headers.Add("Content-Type", "multipart/form-data; boundary=" + boundary);

            // The file bytes are turned into a string and back with the client's encoding to fit
            // the text template; HttpFactory's client uses ISO-8859-1, which maps every byte value
            // to the character of the same code and back, so binary files arrive intact.
            string fileToUpload = webClient.Encoding.GetString(file);

            string mimeType = MimeTypeLookup.GetMimeTypeFromFileName(filename);
            // Form Data
            string data = string.Format(PACKAGE_FORMAT, boundary, filename, mimeType, fileToUpload);

            // Convert Form Data to Bytes. 
            byte[] dataBytes = webClient.Encoding.GetBytes(data);

            // Used for Timer Calculation on Progress
            transferStartTime = DateTime.Now.TimeOfDay;

            // A fresh object is passed as user state only to satisfy the overload; the completion
            // handler does not read it.
            webClient.UploadDataAsync(new Uri(formedUri), "POST", dataBytes, new object());
            
        }
        
        public void WriteToDrive(IPAddress ipaddress, string disk, byte[] fileBytes, string filename)
        {       
            // Tick-based boundary so it is unlikely to occur inside the file data; it must match
            // the one in the Content-Type header.
            string boundry = "----------------------------" + DateTime.Now.Ticks.ToString("x");
            // The body starts with CRLF before the first boundary; multipart parsers treat text
            // before the first boundary as preamble, so this is allowed.
            byte[] boundrybytes = System.Text.Encoding.UTF8.GetBytes("\r\n--" + boundry + "\r\n");
            byte[] boundryEndBytes = System.Text.Encoding.UTF8.GetBytes("\r\n--" + boundry + "--\r\n"); 
            
            string formedUri = string.Format(UPLOAD_FILE, ipaddress.ToString()); 

            filename = filename.TrimStart('/'); // Remove leading slashes
            filename = HttpUtility.UrlEncode(filename);
            string mimeType = MimeTypeLookup.GetMimeTypeFromFileName(filename);
            webClient = HttpFactory.CreateWebClient();
            webClient.UploadProgressChanged += WebClient_UploadProgressChanged;
            webClient.UploadDataCompleted += WebClient_UploadDataCompleted;
            webClient.Headers.Add("Unix-Date", UtilityServices.ConvertToUnixTimestamp(DateTime.Now).ToString());
            webClient.Headers.Add("Accept-Charset", "ISO-8859-1,utf-8;q=0.7,*;q=0.7");
            webClient.Headers.Add("Content-Type", "multipart/form-data; boundary=" + boundry);

            List<byte> bytes = new List<byte>();
            // Downloading/Uploading files to/from USB1/USB2 (via web server, not web browser)
            // should use the 'name="file"; filename="' structure.
            // If you're using msft explorer, Name='tools'; filename='filename' WILL NOT WORK.
            byte[] formitem = System.Text.Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"\r\nContent-Type: {1}\r\n\r\n", 
                                                                               disk.ToLowerInvariant() + ":/" + filename, mimeType));

            // Add data
            bytes.AddRange(boundrybytes);
            bytes.AddRange(formitem);
            // The raw bytes are appended unchanged, so binary files are sent intact on this path.
            bytes.AddRange(fileBytes);
            // The closing boundary's leading CRLF ends the file part; without it the last bytes
            // would not be separated from the terminator.
            bytes.AddRange(boundryEndBytes);

            transferStartTime = DateTime.Now.TimeOfDay;

            webClient.UploadDataAsync(new Uri(formedUri), "POST", bytes.ToArray(), new object());
        }

         /// <summary>
         /// Shared by both upload paths. The client is released before the event is raised, so a
         /// subscriber may start the next transfer; a successful upload sends default-constructed args.
         /// </summary>
         void WebClient_UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            UploadCompletedEventArgs args = new UploadCompletedEventArgs();
            if (e.Error != null)
            {
                var exceptiontext = String.Empty;
                // Regex to remove HTML tags
                var regex = "(<b.*>)(.*)(<\\/b>)";


                // Direct cast: a non-WebException error throws here instead of yielding null, so
                // the null check below never stops it.
                WebException webEx = (WebException)e.Error;
                if (webEx != null)
                {
                    try
                    {
                        // Response is null for errors with no HTTP reply, such as a refused
                        // connection; the empty catch then leaves only the exception message.
                        using (StreamReader reader = new StreamReader(webEx.Response.GetResponseStream()))
                        {
                            exceptiontext = reader.ReadToEnd();
                        }
                        // Greedy groups take the text of the last bold element on the line that
                        // holds the first "<b" tag, which is where the device's error pages put
                        // the message.
                        var clean = Regex.Matches(exceptiontext, regex);

                        //remove html tags, and just get the exception text
                        exceptiontext = clean.Count > 0 ? clean[0].Groups[2].Value : string.Empty;
                    }
                    catch { }
                }

                args.Error = e.Error.Message + " " + exceptiontext;
                args.Success = false;
            }

            if (webClient == sender)
            {
                webClient.UploadProgressChanged -= WebClient_UploadProgressChanged;
                webClient.UploadDataCompleted -= WebClient_UploadDataCompleted;

                webClient.Dispose();
                webClient = null;
            }

            if (UploadCompleted != null)
                UploadCompleted(this, args);
        }
        
        /// <summary>
        /// Call Back method for webClient upload progress reporting percentage done
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WebClient_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            if (UploadProgress != null)
            {
                // Timers needed to calculate KBs per second
                double timeinterval = DateTime.Now.TimeOfDay.TotalMilliseconds - transferStartTime.TotalMilliseconds;
                double bytesSent = e.BytesSent;
                // Bytes per millisecond times 1000 gives bytes per second, despite the name, e.g.
                // 51200 bytes after 2000 ms gives 25600. An interval of zero gives infinity.
                double kbPerSec = (bytesSent * 1000) / timeinterval;
                                // Send Progress to subscribers
                UploadProgress(this, new UploadProgressEventArgs(e.BytesReceived,
                                                                 e.BytesSent,
                                                                 e.TotalBytesToReceive,
                                                                 e.TotalBytesToSend,
                                                                 kbPerSec));
            }
        }

        public void GetFromDrive(IPAddress ipaddress, string disk, string sourceFolder, string destinationFolder, string sourceFilename, string destinationFilename)
        {
            // Remove leading and trailing slash characters.
            sourceFolder = (sourceFolder != "/") ? ("/" + sourceFolder.Trim('/') + "/") : string.Empty;
            // Exactly one trailing backslash so the file name can be appended directly.
            destinationFolder = destinationFolder.TrimEnd('\\') + "\\";
            webClient = HttpFactory.CreateWebClient();

            // Download File
            webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;

           
            string formedUri = string.Format(DOWNLOAD_FILE, ipaddress.ToString(), disk.ToLower(), 
                                             HttpUtility.UrlEncode(sourceFolder + sourceFilename));

            // Used for Timer Calculation on Progress
            transferStartTime = DateTime.Now.TimeOfDay;
            
            // The device writes straight to the local path; on failure the handler below reports
            // the error.
            webClient.DownloadFileAsync(new Uri(formedUri), destinationFolder + destinationFilename);
        }

        public void GetFromDriveUsingPort80(IPAddress ipaddress, string sourceFolder, string destinationFolder, string sourceFilename, string destinationFilename)
        {
            // Remove leading and trailing slash characters.
            sourceFolder = (sourceFolder != "/") ? ("/" + sourceFolder.Trim('/') + "/") : string.Empty;
            destinationFolder = destinationFolder.TrimEnd('\\') + "\\";
            webClient = HttpFactory.CreateWebClient();

            // Download File
            webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
            
            // Port 80 download has no disk segment; the encoded path follows the host directly.
            string formedUri = string.Format(DOWNLOAD_FILE_PORT80, ipaddress.ToString(),
                                             HttpUtility.UrlEncode(sourceFolder + sourceFilename));

            // Used for Timer Calculation on Progress
            transferStartTime = DateTime.Now.TimeOfDay;
            
            webClient.DownloadFileAsync(new Uri(formedUri), destinationFolder + destinationFilename);
        }

        /// <summary>
        /// Call back method for webClient download file completed.
        /// </summary>
        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            DownloadCompletedEventArgs args = new DownloadCompletedEventArgs();
           
            if (e.Error != null)
            {
                var exceptiontext = String.Empty;
                // Regex to remove HTML tags
                var regex = "(<b.*>)(.*)(<\\/b>)";
                

                // Same cast as in the upload handler: cancellation or a non-web error throws here.
                WebException webEx = (WebException)e.Error;
                if (webEx != null)
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(webEx.Response.GetResponseStream()))
                        {
                            exceptiontext = reader.ReadToEnd();
                        }
                        var clean = Regex.Matches(exceptiontext, regex);

                        //remove html tags, and just get the exception text
                        exceptiontext = clean.Count > 0 ? clean[0].Groups[2].Value : string.Empty;
                    }
                    catch {}
                }
                args.Error = e.Error.Message + " " + exceptiontext;
                args.Success = false;
            }

            // Cleanup runs before subscribers are told, so a subscriber may start a new transfer
            // in its handler without its new client being disposed here.
            if (webClient == sender)
            {
                webClient.DownloadProgressChanged -= WebClient_DownloadProgressChanged;
                webClient.DownloadFileCompleted -= WebClient_DownloadFileCompleted;

                webClient.Dispose();
                webClient = null;
            }

            if (DownloadCompleted != null)
                DownloadCompleted(this, args);
        }

        /// <summary>
        /// Call Back method for webClient download progress reporting percentage done
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (DownloadProgress != null)
            {
                // Timers needed to calculate KBs per second
                double timeinterval = DateTime.Now.TimeOfDay.TotalMilliseconds - transferStartTime.TotalMilliseconds;
                // The speed is bytes per second.
                double bytesReceived = e.BytesReceived;
                double kbPerSec = (bytesReceived * 1000) / timeinterval;
                // Send Progress to subscribers
                DownloadProgress(this, new DownloadProgressEventArgs(e.BytesReceived, e.TotalBytesToReceive, kbPerSec)); 
             }
        }

        /// <summary>
        /// Detaches every handler, including the data-download handler used by CopyFile only if it
        /// was attached; an unattached handler removal does nothing.
        /// </summary>
        public void Dispose()
        {
            if (webClient != null)
            {
                webClient.DownloadProgressChanged -= WebClient_DownloadProgressChanged;
                webClient.DownloadFileCompleted -= WebClient_DownloadFileCompleted;
                webClient.UploadProgressChanged -= WebClient_UploadProgressChanged;
                webClient.UploadDataCompleted -= WebClient_UploadDataCompleted;
                webClient.Dispose();
                webClient = null;
            }
        }

        /// <summary>
        /// TEST METHOD DO NOT USE!
        /// Sends an HTTP request containing form data and/or file data.
        /// </summary>
        /// <param name="url">The URL of the request.</param>
        /// <param name="values">Collection of key value pair of the values to be placed in the request.</param>
        /// <param name="files">The file paths, where the key is the form name.</param>
        private static string sendHttpRequest(string url, NameValueCollection values, NameValueCollection files = null)
        {
            // Boundry
            string boundry = "----------------------------" + DateTime.Now.Ticks.ToString("x");
            byte[] boundrybytes = System.Text.Encoding.UTF8.GetBytes("\r\n--" + boundry + "\r\n");
            byte[] boundryEndBytes = System.Text.Encoding.UTF8.GetBytes("\r\n--" + boundry + "--\r\n");
            // Unused; the parts all use the CRLF-prefixed boundary.
            byte[] boundryByte = System.Text.Encoding.ASCII.GetBytes("--" + boundry + "\r\n");

            // create request
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.ContentType = "multipart/form-data; boundary=" + boundry;
            request.Method = "POST";
            request.KeepAlive = true;
            request.Credentials = System.Net.CredentialCache.DefaultCredentials;

            // Get the request stream.
            Stream requestStream = request.GetRequestStream();

            // Write the values
            foreach (string name in values.Keys)
            {
                // Furnish the items with specific information (format: value=disk:/filename
                byte[] formItem = System.Text.Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}", name, values[name]));
                // Write formating
                requestStream.Write(boundrybytes, 0, boundrybytes.Length);
                // Write the file
                requestStream.Write(formItem, 0, formItem.Length);
            }

            // Write the files
            if (files != null)
            {
                foreach (string name in files.Keys)
                {
                    // Missing files are skipped silently, so the request can finish with fewer
                    // parts than requested.
                    if (System.IO.File.Exists(files[name]))
                    {
                        int bytes = 0;
                        byte[] bytesReaded = new byte[2048];

                        // Furnish the items with specific information (format: name=tool; filename=temp1.tool
                        byte[] formItem = System.Text.Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", name, files[name]));
                        // Write formating
                        requestStream.Write(boundrybytes, 0, boundrybytes.Length);
                        // Write the file
                        requestStream.Write(formItem, 0, formItem.Length);

                        // Read the file
                        using (System.IO.FileStream fileStream = new System.IO.FileStream(files[name], System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            while ((bytes = fileStream.Read(bytesReaded, 0, bytesReaded.Length)) != 0)
                            {
                                // Write the file content.
                                requestStream.Write(bytesReaded, 0, bytes);
                            }
                            fileStream.Close();
                        }
                    }
                }
            }
            // Sent even when no parts were written, giving a body with only a closing boundary.
            requestStream.Write(boundryEndBytes, 0, boundryEndBytes.Length);

            requestStream.Close();

            // get response
            using (StreamReader streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                return streamReader.ReadToEnd();
            }
        }          
    }
}
