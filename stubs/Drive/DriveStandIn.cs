/*
 * Stand-in for a Seldelio AC drive (a device), not the drive's firmware: it listens on one
 * loopback address and answers the project's protocols from the state it keeps, so the library
 * can be run and tested on this machine. Each protocol lives in a partial file of its own:
 * DriveStandIn.Parameters.cs (HTTP parameters, port 80), DriveStandIn.Udp.cs (discovery,
 * settings, wink, boot mode), DriveStandIn.Firmware.cs (TCP port 1000), DriveStandIn.Files.cs
 * (HTTP files, ports 8080 and 80) and DriveStandIn.Scope.cs (scope data over HTTP and WebSocket).
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace DriveStandIn
{
    public partial class DriveStandIn : IDisposable
    {
        private readonly HttpListener httpListener = new HttpListener();

        /// <summary>
        /// HTTP handlers of the partial files; each returns true when it answered the request.
        /// </summary>
        private readonly List<Func<HttpListenerContext, bool>> httpHandlers = new List<Func<HttpListenerContext, bool>>();

        private volatile bool running;

        public DriveStandIn(IPAddress address)
        {
            this.Address = address;
            byte[] ip = address.GetAddressBytes();
            this.MacId = new byte[] { 0x00, 0x0E, 0x8E, ip[1], ip[2], ip[3] };
            this.Subnet = IPAddress.Parse("255.0.0.0");
            this.Gateway = IPAddress.Parse("127.0.0.1");
            this.DriveName = "Drive" + ip[3];
            this.SerialNo = "SN" + ip[3].ToString("D6");
        }

        #region Settings, as the drive announces them

        public IPAddress Address { get; private set; }
        public IPAddress Subnet { get; set; }
        public IPAddress Gateway { get; set; }
        public byte[] MacId { get; private set; }
        public string DriveName { get; set; }
        public string SerialNo { get; set; }
        /// <summary>
        /// InverterType value of the drive; 9 is AC30.
        /// </summary>
        public byte DriveType { get; set; } = 9;
        public ushort TcpPort { get; set; } = 1000;
        public bool DhcpEnabled { get; set; }
        public bool AutoIpEnabled { get; set; }
        public bool BootMode { get; set; }
        public bool DriveRunning { get; set; }
        public bool TamperProofSet { get; set; }
        public string FirmwareVersion { get; set; } = "2.14.1";
        public string BootVersion { get; set; } = "2.3";

        #endregion

        /// <summary>
        /// Opens every server of the drive on its address.
        /// </summary>
        public void Start()
        {
            this.running = true;
            this.StartParameters();
            this.StartUdp();
            this.StartFirmware();
            this.StartFiles();
            this.StartScope();

            this.httpListener.Prefixes.Add("http://" + this.Address + ":80/");
            this.httpListener.Prefixes.Add("http://" + this.Address + ":8080/");
            this.httpListener.Start();
            new Thread(this.ServeHttp) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            this.running = false;
            this.httpListener.Close();
            this.StopUdp();
            this.StopFirmware();
            this.StopScope();
        }

        partial void StartParameters();
        partial void StartUdp();
        partial void StopUdp();
        partial void StartFirmware();
        partial void StopFirmware();
        partial void StartFiles();
        partial void StartScope();
        partial void StopScope();

        private void ServeHttp()
        {
            while (this.running)
            {
                HttpListenerContext context;
                try
                {
                    context = this.httpListener.GetContext();
                }
                catch
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => this.Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                foreach (var handler in this.httpHandlers)
                {
                    if (handler(context))
                    {
                        return;
                    }
                }
                context.Response.StatusCode = 404;
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try
                {
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
                catch
                {
                }
            }
        }
    }
}
