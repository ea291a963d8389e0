/*
 * How the host runs the drive's scope through its scope parameters (tags from
 * GetScopeParameterTags; hex values are written without a prefix):
 *
 *   Start (host)   Enable=0, Mode=<TriggerModeEnum value 0..4>, Hold=0, Transferring=0,
 *                  HalfBufferFull=0, Enable=1.
 *   Drive          on Enable 0 -> 1 it sets ScopeStatus=1 (capturing), DataPointsCaptured=0 and
 *                  lays out a buffer of SampleNumbers records (ScopeBufferMessage) at
 *                  ScopeStartAddrHex, ScopeMaxLengthHex bytes long, then takes a record every
 *                  sample period.
 *   SCROLLING      the drive writes the buffer round and round; each time one half of it is
 *                  full it sets ScopeOffsetHex to that half's byte offset and HalfBufferFull=1.
 *                  The host reads the half (Transferring=1 while it reads) and writes
 *                  HalfBufferFull=0.
 *   other modes    the drive fills the buffer once, then sets DataPointsCaptured to the number of
 *                  records, ScopeOffsetHex to the offset of the first one, Hold=1 (the buffer is
 *                  held until the host writes Hold=0 or Enable=0) and ScopeStatus=2 (complete).
 *                  The host reads the records and stops.
 *   Stop (host)    Enable=0; the drive sets ScopeStatus=0. The last capture's records stay at
 *                  ScopeStartAddrHex, ScopeMaxLengthHex bytes, until the next capture.
 */
using System;
using System.Collections.Generic;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Protocols.Messages;

namespace Seldelio.DctEthernetComms.Protocols.Http
{
    /// <summary>
    /// What both scope protocols share: starting and stopping the drive's scope through its
    /// parameters, the capture events and the transport. The subclasses read the buffers.
    /// </summary>
    public abstract class ScopeProtocolBase : IScopeProtocol, IDisposable
    {
        protected ITransport transport;
        protected IDriveParameterServiceProxy parameterSvc;
        protected ISimpleDriveInfo5 drive;
        protected Dictionary<ParameterTagsEnum, long> tags;
        protected TriggerModeEnum triggerMode;
        protected int channelCount;

        private readonly object stopLock = new object();

        protected ScopeProtocolBase(ITransport transport, IDriveParameterServiceProxy parameterSvc)
        {
            this.transport = transport;
            this.parameterSvc = parameterSvc;
            this.transport.OnMessage += this.Transport_OnMessage;
        }

        public event EventHandler<IMessage> OnMessage;

        public event EventHandler ScopeCaptureStarted;

        public event EventHandler ScopeCaptureStopped;

        public abstract string Protocol { get; }

        /// <summary>
        /// The drive's address in the form the transport opens; set by Start.
        /// </summary>
        public string Url { get; private set; }

        public bool ScopeCapturing { get; private set; }

        /// <summary>
        /// Format of Url, with {0} the drive's IP address.
        /// </summary>
        protected abstract string UrlFormat { get; }

        /// <summary>
        /// Sets the scope running on the drive, raises ScopeCaptureStarted and opens the transport.
        /// </summary>
        public virtual void Start(ISimpleDriveInfo5 drive, TriggerModeEnum triggerMode, int channelCount)
        {
            this.drive = drive;
            this.triggerMode = triggerMode;
            this.channelCount = channelCount;
            this.tags = this.parameterSvc.GetScopeParameterTags(drive.DriveType);
            this.Url = string.Format(this.UrlFormat, drive.IpAddress);

            this.SetParameter(ParameterTagsEnum.Enable, "0");
            this.SetParameter(ParameterTagsEnum.Mode, ((uint)triggerMode).ToString());
            this.SetParameter(ParameterTagsEnum.Hold, "0");
            this.SetParameter(ParameterTagsEnum.Transferring, "0");
            this.SetParameter(ParameterTagsEnum.HalfBufferFull, "0");
            this.SetParameter(ParameterTagsEnum.Enable, "1");

            this.ScopeCapturing = true;
            this.ScopeCaptureStarted?.Invoke(this, new EventArgs());
            this.transport.Open(this);
        }

        /// <summary>
        /// Stops the drive's scope, closes the transport and raises ScopeCaptureStopped; does
        /// nothing when no capture runs.
        /// </summary>
        public void Stop()
        {
            lock (this.stopLock)
            {
                if (!this.ScopeCapturing)
                {
                    return;
                }
                this.ScopeCapturing = false;
            }
            this.SetParameter(ParameterTagsEnum.Enable, "0");
            this.transport.Close();
            this.ScopeCaptureStopped?.Invoke(this, new EventArgs());
        }

        public void Dispose()
        {
            this.Stop();
            this.transport.OnMessage -= this.Transport_OnMessage;
        }

        protected abstract void Transport_OnMessage(object sender, TransportMessage e);

        /// <summary>
        /// A buffer that arrives after Stop is dropped.
        /// </summary>
        protected void RaiseMessage(IScopeBufferMessage message)
        {
            if (this.ScopeCapturing)
            {
                this.OnMessage?.Invoke(this, message);
            }
        }

        protected string GetParameter(ParameterTagsEnum tag)
        {
            return this.parameterSvc.GetParameterValueInfo(this.drive, this.tags[tag]).Value;
        }

        protected void SetParameter(ParameterTagsEnum tag, string value)
        {
            this.parameterSvc.SetParameterValue(this.drive, this.tags[tag], value);
        }
    }
}
