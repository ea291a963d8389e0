/*
 * Scope buffers over HTTP: the host polls the scope parameters (see ScopeProtocolBase) and reads
 * the drive's scope memory with
 *
 *   GET http://<drive ip>/scope_buffer.bin?addr=<hex address>&len=<hex length in bytes>
 *
 * whose body is the bytes at that address: ScopeStartAddrHex + ScopeOffsetHex, and half of
 * ScopeMaxLengthHex in SCROLLING mode or DataPointsCaptured records otherwise.
 */
using System;
using System.Net;
using System.Threading;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Protocols.Messages;

namespace Seldelio.DctEthernetComms.Protocols.Http
{
    /// <summary>
    /// Scope protocol for drives without the WebSocket scope: a thread polls the drive's scope
    /// parameters and reads each buffer that is ready over HTTP.
    /// </summary>
    public class ScopeProtocolHttp : ScopeProtocolBase
    {
        private const int POLL_INTERVAL_MS = 20;
        private const int REPLY_TIMEOUT_MS = 5000;
        private const string READ_BUFFER = "/scope_buffer.bin?addr={0:X}&len={1:X}";

        private readonly AutoResetEvent replyReceived = new AutoResetEvent(false);
        private byte[] reply;

        public ScopeProtocolHttp(ITransport transport, IDriveParameterServiceProxy parameterSvc)
            : base(transport, parameterSvc)
        {
        }

        public override string Protocol => "http";

        protected override string UrlFormat => "http://{0}";

        public override void Start(ISimpleDriveInfo5 drive, TriggerModeEnum triggerMode, int channelCount)
        {
            base.Start(drive, triggerMode, channelCount);
            new Thread(this.Poll) { IsBackground = true }.Start();
        }

        protected override void Transport_OnMessage(object sender, TransportMessage e)
        {
            this.reply = e.MessageType == TransportMessageType.Data ? e.Data : null;
            this.replyReceived.Set();
        }

        /// <summary>
        /// Runs until the capture stops: in SCROLLING mode it reads every half buffer the drive
        /// reports, otherwise it waits for the complete buffer, reads it and stops. A failed read
        /// stops the capture.
        /// </summary>
        private void Poll()
        {
            try
            {
                while (this.ScopeCapturing)
                {
                    Thread.Sleep(POLL_INTERVAL_MS);
                    if (this.triggerMode == TriggerModeEnum.SCROLLING)
                    {
                        if (this.GetParameter(ParameterTagsEnum.HalfBufferFull) == "1")
                        {
                            this.ReadBuffer(Convert.ToUInt32(this.GetParameter(ParameterTagsEnum.ScopeMaxLengthHex), 16) / 2);
                            this.SetParameter(ParameterTagsEnum.HalfBufferFull, "0");
                        }
                    }
                    else if (this.GetParameter(ParameterTagsEnum.ScopeStatus) == "2")
                    {
                        this.ReadBuffer(uint.Parse(this.GetParameter(ParameterTagsEnum.DataPointsCaptured)) * (uint)(this.channelCount + 1) * 4);
                        this.Stop();
                    }
                }
            }
            catch (Exception)
            {
                this.Stop();
            }
        }

        private void ReadBuffer(uint length)
        {
            this.SetParameter(ParameterTagsEnum.Transferring, "1");
            uint address = Convert.ToUInt32(this.GetParameter(ParameterTagsEnum.ScopeStartAddrHex), 16)
                + Convert.ToUInt32(this.GetParameter(ParameterTagsEnum.ScopeOffsetHex), 16);
            this.transport.SendAsyncMessage(new HttpMessage(string.Format(READ_BUFFER, address, length)));
            if (!this.replyReceived.WaitOne(REPLY_TIMEOUT_MS) || this.reply == null)
            {
                throw new WebException("No scope buffer from " + this.Url);
            }
            this.SetParameter(ParameterTagsEnum.Transferring, "0");
            this.RaiseMessage(new ScopeBufferMessage(this.channelCount, this.reply, 0, this.reply.Length));
        }
    }
}
