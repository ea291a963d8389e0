using System;

namespace Seldelio.DctEthernetComms.Interfaces
{
    /// <summary>
    /// Raised when an upload ends; Success stays true unless the transfer reported an error.
    /// </summary>
    public class UploadCompletedEventArgs : EventArgs
    {
        public string Error { get; set; }
        public bool Success { get; set; } = true;
    }

    /// <summary>
    /// Raised when a download ends; Success stays true unless the transfer reported an error.
    /// </summary>
    public class DownloadCompletedEventArgs : EventArgs
    {
        public string Error { get; set; }
        public bool Success { get; set; } = true;
    }

    /// <summary>
    /// Progress of an upload, with the speed in bytes per second.
    /// </summary>
    public class UploadProgressEventArgs : EventArgs
    {
        public UploadProgressEventArgs(long bytesReceived, long bytesSent, long totalBytesToReceive, long totalBytesToSend, double kbPerSec)
        {
            this.BytesReceived = bytesReceived;
            this.BytesSent = bytesSent;
            this.TotalBytesToReceive = totalBytesToReceive;
            this.TotalBytesToSend = totalBytesToSend;
            this.KbPerSec = kbPerSec;
        }

        public long BytesReceived { get; private set; }
        public long BytesSent { get; private set; }
        public long TotalBytesToReceive { get; private set; }
        public long TotalBytesToSend { get; private set; }
        public double KbPerSec { get; private set; }
    }

    /// <summary>
    /// Progress of a download, with the speed in bytes per second.
    /// </summary>
    public class DownloadProgressEventArgs : EventArgs
    {
        public DownloadProgressEventArgs(long bytesReceived, long totalBytesToReceive, double kbPerSec)
        {
            this.BytesReceived = bytesReceived;
            this.TotalBytesToReceive = totalBytesToReceive;
            this.KbPerSec = kbPerSec;
        }

        public long BytesReceived { get; private set; }
        public long TotalBytesToReceive { get; private set; }
        public double KbPerSec { get; private set; }
    }
}
