/*
 * Exercises the file transfer and file browser objects that ProjectArchiveSvcFactory creates,
 * against one DriveStandIn that FileDriveFixture starts for the whole class. Transfers finish
 * through events, so Upload and Download attach a completion handler, start the call, wait up to
 * five seconds for the event and detach the handler again. The tests then compare each downloaded
 * file with the 65,536-byte pattern that was uploaded. All tests share the drive and its disks, so
 * each one uses file and folder names that no other test uses, and TakeDownloaded removes every
 * downloaded copy from the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Seldelio.DctEthernetComms.Factory;
using Seldelio.DctEthernetComms.Interfaces;
using Xunit;

namespace Seldelio.DctEthernetComms.Tests
{
    /// <summary>
    /// Starts one drive stand-in on 127.0.0.61 for the file tests.
    /// </summary>
    public sealed class FileDriveFixture : IDisposable
    {
        /// <summary>
        /// Public so that the tests reach the same drive that the fixture started.
        /// </summary>
        public readonly IPAddress Address = IPAddress.Parse("127.0.0.61");
        private readonly DriveStandIn.DriveStandIn drive;

        public FileDriveFixture()
        {
            // xUnit builds the fixture before the first test of the class and disposes it after
            // the last one, so files written by one test stay on the drive for the others.
            this.drive = new DriveStandIn.DriveStandIn(this.Address);
            this.drive.Start();
        }

        public void Dispose()
        {
            // Stops the drive once all of the class's tests have run.
            this.drive.Dispose();
        }
    }

    /// <summary>
    /// HttpFileTransfer and HttpFileBrowser, as ProjectArchiveSvcFactory creates them, against the
    /// stand-in; each test uses files of its own.
    /// </summary>
    public class FileTransferTests : IClassFixture<FileDriveFixture>
    {
        private readonly IPAddress ip;
        /// <summary>
        /// xUnit makes a new class instance for each test, so the factory, transfer and browser are
        /// never shared, and handlers attached in one test never see another test's events.
        /// </summary>
        private readonly ProjectArchiveSvcFactory factory = new ProjectArchiveSvcFactory();
        /// <summary>
        /// The tests call members of IFileTransfer2; if the created object does not implement that
        /// interface, the cast throws InvalidCastException here and every test fails in its
        /// constructor.
        /// </summary>
        private readonly IFileTransfer2 transfer;
        private readonly IFileBrowser browser;
        /// <summary>
        /// All 256 byte values, several times over so the transfers report progress.
        /// </summary>
        private readonly byte[] binary = Enumerable.Range(0, 64 * 1024).Select(i => (byte)(i * 7)).ToArray();

        public FileTransferTests(FileDriveFixture fixture)
        {
            this.ip = fixture.Address;
            this.transfer = (IFileTransfer2)this.factory.CreateFileTransfer();
            this.browser = this.factory.CreateFileBrowser();
        }

        [Fact]
        public void BinaryFileArrivesIntactOnPort8080WithProgress()
        {
            // The progress events can run on other threads, so each list is locked both when it is
            // added to and when it is checked.
            var uploadProgress = new List<UploadProgressEventArgs>();
            var downloadProgress = new List<DownloadProgressEventArgs>();
            this.transfer.UploadProgress += (s, e) => { lock (uploadProgress) uploadProgress.Add(e); };
            this.transfer.DownloadProgress += (s, e) => { lock (downloadProgress) downloadProgress.Add(e); };

            // The upload names the disk "Local" and the download names it "local", so the test
            // only passes when the disk name is matched without regard to case.
            Assert.True(this.Upload(() => this.transfer.WriteToDrive(this.ip, "Local", this.binary, "/all.bin")).Success);
            // The last two arguments are the name on the drive and the name to save under; a local
            // name of its own keeps this file apart from other tests' downloads in the temp
            // folder.
            Assert.True(this.Download(() => this.transfer.GetFromDrive(this.ip, "local", "/", Path.GetTempPath(), "all.bin", "all8080.bin")).Success);
            Assert.Equal(this.binary, TakeDownloaded("all8080.bin"));

            // WebClient raises its progress events asynchronously and the completion handler
            // detaches them, so the last ones may come too late to be seen.
            lock (uploadProgress) Assert.Contains(uploadProgress, e => e.BytesSent > 0);
            // TotalBytesToReceive must equal the upload length, 65,536, so the download has to
            // report the full file size.
            lock (downloadProgress) Assert.Contains(downloadProgress, e => e.BytesReceived > 0 && e.TotalBytesToReceive == this.binary.Length);
        }

        [Fact]
        public void BinaryFileArrivesIntactThroughPort80()
        {
            // The port 80 calls take no disk name; all80.bin keeps this file apart from the
            // all.bin that the other binary test writes to the same drive.
            Assert.True(this.Upload(() => this.transfer.WriteToDriveUsingPort80(this.ip, this.binary, "/all80.bin")).Success);
            Assert.True(this.Download(() => this.transfer.GetFromDriveUsingPort80(this.ip, "/", Path.GetTempPath(), "all80.bin", "all80.bin")).Success);
            Assert.Equal(this.binary, TakeDownloaded("all80.bin"));
        }

        [Fact]
        public void CopyFileCopiesToAnotherDisk()
        {
            // Creates the target folder on usb1 before the copy writes into it.
            Assert.True(this.browser.NewFolder(this.ip, "usb1", "/copies"));
            // The name has a space, so that a path containing a space is carried through upload,
            // copy and download.
            Assert.True(this.Upload(() => this.transfer.WriteToDrive(this.ip, "local", this.binary, "/copy me.bin")).Success);

            // CopyFile reports its end through UploadCompleted, so it is awaited with Upload.
            Assert.True(this.Upload(() => this.transfer.CopyFile(this.ip, "local", "usb1", "/", "/copies/", "copy me.bin", "copied.bin")).Success);

            Assert.True(this.Download(() => this.transfer.GetFromDrive(this.ip, "usb1", "/copies", Path.GetTempPath(), "copied.bin", "copied.bin")).Success);
            Assert.Equal(this.binary, TakeDownloaded("copied.bin"));
        }

        [Fact]
        public void CopyOfAMissingFileFails()
        {
            // Nothing named "not there.bin" is ever written, yet UploadCompleted must still
            // arrive, or Upload fails on its five-second wait.
            UploadCompletedEventArgs done = this.Upload(() => this.transfer.CopyFile(this.ip, "local", "usb1", "/", "/", "not there.bin", "not there.bin"));

            Assert.False(done.Success);
            Assert.NotNull(done.Error);
        }

        [Fact]
        public void MissingFileDownloadFailsWithTheDrivesMessage()
        {
            DownloadCompletedEventArgs done = this.Download(() => this.transfer.GetFromDrive(this.ip, "local", "/", Path.GetTempPath(), "nothing.bin", "nothing.bin"));

            Assert.False(done.Success);
            // Error is text here: the message has to name the missing path and the disk it was
            // looked for on.
            Assert.Contains("/nothing.bin: not found on local", done.Error);
        }

        [Fact]
        public void GetFileListPutsFoldersFirstAndKeepsToTheFilter()
        {
            Assert.True(this.browser.NewFolder(this.ip, "usb2", "/list"));
            Assert.True(this.Upload(() => this.transfer.WriteToDrive(this.ip, "usb2", this.binary, "/list/a.bin")).Success);
            Assert.True(this.Upload(() => this.transfer.WriteToDrive(this.ip, "usb2", this.binary, "/list/b.txt")).Success);
            Assert.True(this.browser.NewFolder(this.ip, "usb2", "/list/sub"));

            // With ".bin" and true, the folder "sub" comes before "a.bin" although it was made
            // after the files, and "b.txt" is left out.
            List<ISimpleFileInfo> list = this.browser.GetFileList(this.ip, "usb2", "/list", ".bin", true);

            Assert.Equal(new[] { "sub", "a.bin" }, list.Select(f => f.FileOrFolderName));
            Assert.True(list[0].IsFolder);
            // Length is text: the byte count as a string, here "65536".
            Assert.Equal(this.binary.Length.ToString(), list[1].Length);
            // With false, "." lists only the folder, while "*.*" lists only the two files.
            Assert.Equal(new[] { "sub" }, this.browser.GetFileList(this.ip, "usb2", "/list", ".", false).Select(f => f.FileOrFolderName));
            Assert.Equal(new[] { "a.bin", "b.txt" }, this.browser.GetFileList(this.ip, "usb2", "/list", "*.*", false).Select(f => f.FileOrFolderName));
        }

        [Fact]
        public void DeleteFileAndNewFolderChangeTheNextListing()
        {
            Assert.True(this.browser.NewFolder(this.ip, "local", "/made"));
            Assert.Contains(this.browser.GetFileList(this.ip, "local", "/", ".", false), f => f.FileOrFolderName == "made" && f.IsFolder);

            // DeleteFile must also remove a folder, as the listing that follows checks.
            Assert.True(this.browser.DeleteFile(this.ip, "local", "/made"));
            Assert.DoesNotContain(this.browser.GetFileList(this.ip, "local", "/", ".", false), f => f.FileOrFolderName == "made");
        }

        [Fact]
        public void FailuresSetError()
        {
            // Failed calls do not throw: DeleteFile returns false and leaves a WebException in
            // Error, and GetFileList returns an empty list and sets Error.
            Assert.False(this.browser.DeleteFile(this.ip, "local", "/no such file"));
            Assert.IsType<WebException>(this.browser.Error);
            Assert.Empty(this.browser.GetFileList(this.ip, "local", "/no such folder", "*.*", true));
            Assert.NotNull(this.browser.Error);
        }

        private UploadCompletedEventArgs Upload(Action start)
        {
            // TrySetResult keeps a second UploadCompleted from throwing, and attaching the handler
            // before start() catches a completion raised while start() is still running.
            var done = new TaskCompletionSource<UploadCompletedEventArgs>();
            EventHandler<UploadCompletedEventArgs> handler = (s, e) => done.TrySetResult(e);
            this.transfer.UploadCompleted += handler;
            start();
            Assert.True(done.Task.Wait(5000), "no UploadCompleted");
            this.transfer.UploadCompleted -= handler;
            return done.Task.Result;
        }

        private DownloadCompletedEventArgs Download(Action start)
        {
            // Same pattern as Upload, for DownloadCompleted.
            var done = new TaskCompletionSource<DownloadCompletedEventArgs>();
            EventHandler<DownloadCompletedEventArgs> handler = (s, e) => done.TrySetResult(e);
            this.transfer.DownloadCompleted += handler;
            start();
            Assert.True(done.Task.Wait(5000), "no DownloadCompleted");
            this.transfer.DownloadCompleted -= handler;
            return done.Task.Result;
        }

        /// <summary>
        /// The bytes of a file downloaded to the temp folder, which is then deleted. GetFromDrive
        /// joins folder and name with a backslash: a separator on Windows, part of the name under Mono.
        /// </summary>
        private static byte[] TakeDownloaded(string name)
        {
            // GetTempPath usually ends with a separator; trimming it first gives exactly one
            // backslash between folder and name.
            string file = Path.GetTempPath().TrimEnd('\\') + "\\" + name;
            byte[] bytes = File.ReadAllBytes(file);
            // Deleted once read, so no copy stays behind in the temp folder; if the read throws,
            // the file is left where it is.
            File.Delete(file);
            return bytes;
        }
    }
}
