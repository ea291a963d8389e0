/*
 * Drive stand-in: the drive's scope (see DriveStandIn.cs), run through its scope
 * parameters as the library's ScopeProtocolBase describes, with the record format of
 * ScopeBufferMessage and the messages of WebSocketMessage:
 *   - a thread watches Scope Enable; while it is 1 it takes a record every sample period (time in
 *     µs on the drive's clock, which runs from the stand-in's start, so times keep rising from one
 *     capture to the next; then for each of No Of Channels channels the value of the parameter
 *     whose tag, in hex, is in that channel's address parameter) into a buffer at
 *     ScopeBufferAddress, the scope memory, where the last capture's records stay after Enable 0;
 *   - HTTP, port 80: scope_buffer.bin?addr=<hex>&len=<hex> answers the scope memory's bytes there;
 *   - WebSocket, ws://<address>:8000/scope: this file answers the RFC 6455 handshake and frames
 *     itself on a TcpListener (Mono's HttpListener refuses the upgrade); after CONFIG_PARAMS a
 *     socket gets a SEND_BUFFER message for every buffer the drive completes.
 * Trigger settings are stored but not acted on: every mode but SCROLLING captures from Enable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace DriveStandIn
{
    public partial class DriveStandIn
    {
        private const long ScopeEnable = 3000;
        private const long ScopeMode = 3001;
        private const long ScopeStatus = 3002;
        private const long ScopeHalfBufferFull = 3003;
        private const long ScopeDataPointsCaptured = 3004;
        private const long ScopeHold = 3006;
        private const long ScopeNoOfChannels = 3007;
        private const long ScopeSampleNumbers = 3008;
        private const long ScopeSamplingNumber = 3009;
        private const long ScopeTimeTick = 3010;
        private const long ScopeStartAddrHex = 3015;
        private const long ScopeOffsetHex = 3016;
        private const long ScopeMaxLengthHex = 3017;
        private const long ScopeChannelAddress = 3030;
        private const long ScopeStackFrequency = 3040;

        private const string ScrollingMode = "4";
        private const uint ScopeBufferAddress = 0x20010000;
        private const int ScopeWebSocketPort = 8000;
        private const byte ConfigParams = 1;
        private const byte SendBuffer = 2;

        private readonly object scopeLock = new object();
        private readonly List<Stream> scopeSockets = new List<Stream>();
        private readonly Stopwatch driveClock = Stopwatch.StartNew();
        private TcpListener scopeListener;

        /// <summary>
        /// The capture in progress or held, null while Scope Enable is 0; guarded by scopeLock.
        /// </summary>
        private ScopeCapture capture;

        /// <summary>
        /// The buffer of the last capture, kept after it ends; guarded by scopeLock.
        /// </summary>
        private byte[] scopeMemory = new byte[0];

        private class ScopeCapture
        {
            public string Mode;
            public long[] ChannelTags;
            public int RecordBytes;
            public int Records;
            public double PeriodMs;
            public long StartMicroseconds;
            public byte[] Buffer;
            public long Taken;
            public bool Complete;
        }

        partial void StartScope()
        {
            this.httpHandlers.Add(this.AnswerScopeBuffer);
            this.scopeListener = new TcpListener(this.Address, ScopeWebSocketPort);
            this.scopeListener.Start();
            new Thread(this.AcceptScopeSockets) { IsBackground = true }.Start();
            new Thread(this.RunScope) { IsBackground = true }.Start();
        }

        partial void StopScope()
        {
            this.scopeListener.Stop();
            lock (this.scopeSockets)
            {
                foreach (Stream socket in this.scopeSockets)
                {
                    socket.Close();
                }
            }
        }

        #region Capture

        /// <summary>
        /// A capture begins when Scope Enable becomes 1, or while it stays 1 when the mode changes
        /// or a held buffer is released with Hold=0.
        /// </summary>
        private void RunScope()
        {
            while (this.running)
            {
                byte[] completed = null;
                lock (this.scopeLock)
                {
                    if (this.GetValue(ScopeEnable) != "1")
                    {
                        if (this.capture != null)
                        {
                            this.capture = null;
                            this.SetValue(ScopeStatus, "0");
                        }
                    }
                    else if (this.capture == null || this.capture.Mode != this.GetValue(ScopeMode)
                        || (this.capture.Complete && this.GetValue(ScopeHold) == "0"))
                    {
                        this.BeginCapture();
                    }
                    else if (!this.capture.Complete)
                    {
                        completed = this.TakeDueRecords();
                    }
                }
                if (completed != null)
                {
                    this.SendScopeBuffer(completed, null);
                }
                Thread.Sleep(1);
            }
        }

        private void BeginCapture()
        {
            int channels = int.Parse(this.GetValue(ScopeNoOfChannels));
            // AC15 drives (InverterType 6 and 7) keep channel 1's address one tag lower.
            long firstAddress = ScopeChannelAddress + (this.DriveType == 6 || this.DriveType == 7 ? 1 : 2);
            var capture = new ScopeCapture
            {
                Mode = this.GetValue(ScopeMode),
                ChannelTags = Enumerable.Range(0, channels).Select(i => Convert.ToInt64(this.GetValue(firstAddress + i) ?? "0", 16)).ToArray(),
                RecordBytes = (channels + 1) * 4,
                Records = int.Parse(this.GetValue(ScopeSampleNumbers)),
                PeriodMs = double.Parse(this.GetValue(ScopeSamplingNumber), CultureInfo.InvariantCulture),
                StartMicroseconds = (long)(this.driveClock.Elapsed.TotalMilliseconds * 1000),
            };
            if (this.GetValue(ScopeTimeTick) == "0")
            {
                // WAV: the sampling number counts half periods of the stack frequency (kHz).
                capture.PeriodMs /= 2 * double.Parse(this.GetValue(ScopeStackFrequency), CultureInfo.InvariantCulture);
            }
            if (capture.Mode == ScrollingMode)
            {
                capture.Records -= capture.Records % 2;
            }
            capture.Buffer = new byte[capture.Records * capture.RecordBytes];
            this.capture = capture;
            this.scopeMemory = capture.Buffer;
            this.SetValue(ScopeStartAddrHex, ScopeBufferAddress.ToString("X"));
            this.SetValue(ScopeMaxLengthHex, capture.Buffer.Length.ToString("X"));
            this.SetValue(ScopeOffsetHex, "0");
            this.SetValue(ScopeDataPointsCaptured, "0");
            this.SetValue(ScopeHalfBufferFull, "0");
            this.SetValue(ScopeHold, "0");
            this.SetValue(ScopeStatus, "1");
        }

        /// <summary>
        /// Takes the records that are due by now; returns the bytes of a buffer (or half buffer in
        /// SCROLLING) that this completed, else null.
        /// </summary>
        private byte[] TakeDueRecords()
        {
            ScopeCapture c = this.capture;
            long due = (long)((this.driveClock.Elapsed.TotalMilliseconds * 1000 - c.StartMicroseconds) / (c.PeriodMs * 1000)) + 1;
            byte[] completed = null;
            while (c.Taken < due && !c.Complete)
            {
                int offset = (int)(c.Taken % c.Records) * c.RecordBytes;
                Array.Copy(BitConverter.GetBytes((float)(c.StartMicroseconds + c.Taken * c.PeriodMs * 1000)), 0, c.Buffer, offset, 4);
                for (int i = 0; i < c.ChannelTags.Length; i++)
                {
                    float value;
                    float.TryParse(this.GetValue(c.ChannelTags[i]), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                    Array.Copy(BitConverter.GetBytes(value), 0, c.Buffer, offset + 4 * (i + 1), 4);
                }
                c.Taken++;

                if (c.Mode == ScrollingMode && c.Taken % (c.Records / 2) == 0)
                {
                    int half = c.Buffer.Length / 2;
                    int halfOffset = (c.Taken % c.Records) == 0 ? half : 0;
                    completed = c.Buffer.Skip(halfOffset).Take(half).ToArray();
                    this.SetValue(ScopeDataPointsCaptured, Math.Min(c.Taken, c.Records).ToString());
                    this.SetValue(ScopeOffsetHex, halfOffset.ToString("X"));
                    this.SetValue(ScopeHalfBufferFull, "1");
                }
                else if (c.Mode != ScrollingMode && c.Taken == c.Records)
                {
                    c.Complete = true;
                    completed = c.Buffer;
                    this.SetValue(ScopeDataPointsCaptured, c.Records.ToString());
                    this.SetValue(ScopeOffsetHex, "0");
                    this.SetValue(ScopeHold, "1");
                    this.SetValue(ScopeStatus, "2");
                }
            }
            return completed;
        }

        #endregion

        #region HTTP

        private bool AnswerScopeBuffer(HttpListenerContext context)
        {
            if (context.Request.Url.Port != 80 || context.Request.Url.AbsolutePath != "/scope_buffer.bin")
            {
                return false;
            }
            long start = Convert.ToInt64(context.Request.QueryString["addr"], 16) - ScopeBufferAddress;
            int length = Convert.ToInt32(context.Request.QueryString["len"], 16);
            byte[] body;
            lock (this.scopeLock)
            {
                byte[] buffer = this.scopeMemory;
                body = start < 0 || start + length > buffer.Length ? null : buffer.Skip((int)start).Take(length).ToArray();
            }
            if (body == null)
            {
                context.Response.StatusCode = 416;
                context.Response.Close();
                return true;
            }
            context.Response.ContentType = "application/octet-stream";
            context.Response.Close(body, false);
            return true;
        }

        #endregion

        #region WebSocket

        private void AcceptScopeSockets()
        {
            while (this.running)
            {
                TcpClient client;
                try
                {
                    client = this.scopeListener.AcceptTcpClient();
                }
                catch
                {
                    return;
                }
                new Thread(this.ServeScopeSocket) { IsBackground = true }.Start(client);
            }
        }

        /// <summary>
        /// Answers the opening handshake, then reads the host's messages until it closes or the drive
        /// stops.
        /// </summary>
        private void ServeScopeSocket(object state)
        {
            using (TcpClient client = (TcpClient)state)
            {
                Stream stream = client.GetStream();
                try
                {
                    string request = ReadHttpHead(stream);
                    string key = request.Split(new[] { "\r\n" }, StringSplitOptions.None)
                        .Where(l => l.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                        .Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault();
                    if (!request.StartsWith("GET /scope ") || key == null)
                    {
                        byte[] refusal = Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\n\r\n");
                        stream.Write(refusal, 0, refusal.Length);
                        return;
                    }
                    string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(
                        Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);

                    while (this.running)
                    {
                        int opcode;
                        byte[] payload = ReadFrame(stream, out opcode);
                        if (opcode == 8)
                        {
                            WriteFrame(stream, 8, new byte[0]);
                            break;
                        }
                        if (opcode == 2 && payload.Length > 0 && payload[0] == ConfigParams)
                        {
                            lock (this.scopeSockets)
                            {
                                this.scopeSockets.Add(stream);
                            }
                            byte[] held = null;
                            lock (this.scopeLock)
                            {
                                if (this.capture != null && this.capture.Complete)
                                {
                                    held = this.capture.Buffer;
                                }
                            }
                            if (held != null)
                            {
                                this.SendScopeBuffer(held, stream);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    lock (this.scopeSockets)
                    {
                        this.scopeSockets.Remove(stream);
                    }
                }
            }
        }

        /// <summary>
        /// Sends records as one SEND_BUFFER message to one socket, or to every socket that sent
        /// CONFIG_PARAMS when socket is null.
        /// </summary>
        private void SendScopeBuffer(byte[] records, Stream socket)
        {
            byte[] message = new byte[records.Length + 1];
            message[0] = SendBuffer;
            records.CopyTo(message, 1);
            Stream[] sockets;
            lock (this.scopeSockets)
            {
                sockets = socket != null ? new[] { socket } : this.scopeSockets.ToArray();
            }
            foreach (Stream s in sockets)
            {
                try
                {
                    WriteFrame(s, 2, message);
                }
                catch (Exception)
                {
                }
            }
        }

        private static string ReadHttpHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new IOException("closed during the handshake");
                }
                head.Append((char)b);
            }
            return head.ToString();
        }

        /// <summary>
        /// Reads one frame (the host sends each message in a single masked frame).
        /// </summary>
        private static byte[] ReadFrame(Stream stream, out int opcode)
        {
            byte[] head = ReadBytes(stream, 2);
            opcode = head[0] & 0x0F;
            long length = head[1] & 0x7F;
            if (length == 126)
            {
                byte[] b = ReadBytes(stream, 2);
                length = (b[0] << 8) | b[1];
            }
            else if (length == 127)
            {
                length = ReadBytes(stream, 8).Aggregate(0L, (n, b) => (n << 8) | b);
            }
            byte[] mask = (head[1] & 0x80) != 0 ? ReadBytes(stream, 4) : new byte[4];
            byte[] payload = ReadBytes(stream, (int)length);
            for (int i = 0; i < payload.Length; i++)
            {
                payload[i] ^= mask[i % 4];
            }
            return payload;
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(bytes, read, count - read);
                if (n <= 0)
                {
                    throw new IOException("closed");
                }
                read += n;
            }
            return bytes;
        }

        /// <summary>
        /// Writes one unmasked final frame, as a server does.
        /// </summary>
        private static void WriteFrame(Stream stream, int opcode, byte[] payload)
        {
            var frame = new List<byte> { (byte)(0x80 | opcode) };
            if (payload.Length < 126)
            {
                frame.Add((byte)payload.Length);
            }
            else if (payload.Length <= 0xFFFF)
            {
                frame.Add(126);
                frame.Add((byte)(payload.Length >> 8));
                frame.Add((byte)payload.Length);
            }
            else
            {
                frame.Add(127);
                frame.AddRange(BitConverter.GetBytes((long)payload.Length).Reverse());
            }
            frame.AddRange(payload);
            lock (stream)
            {
                stream.Write(frame.ToArray(), 0, frame.Count);
            }
        }

        #endregion
    }
}
