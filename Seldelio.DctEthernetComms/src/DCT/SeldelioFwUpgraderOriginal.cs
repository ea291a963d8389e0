using Seldelio.DctEthernetComms.Protocols.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Seldelio.DctEthernetComms.Interfaces;
using System.Net.NetworkInformation;
using System.Timers;
using System.Threading;
using System.IO;


namespace Seldelio.DctEthernetComms.DCT
{
    /// <summary>
    /// Older form of the upgrader. It owns its own UDP client and builds the boot mode and network
    /// settings requests itself from the drive's discovery reply.
    /// </summary>
    public class SeldelioFwUpgraderOriginal : IDisposable
    {
        public event EventHandler<MessageReceivedEventArgs> TcpReceivedMessage;
        public event EventHandler<MessageReceivedEventArgs> UdpReceivedMessage;
        public delegate void RaiseMessageDelegate(string text);

        private const int receiveBufferSize = 128;
        private int port;
        private SeldelioUdpClient  seldelioUdpClient = null;
        private string bootModeMacId = null;
        private ResponseMessage reply = null;
        private TcpClient tcpClient = null;
        private Stream tcpStream;
        private IAsyncResult asynResult = null;
        private byte[] receiveBuffer = new byte[receiveBufferSize];
        private byte[] flashUpgradeRequestHeaderBytes;
        private byte[] firmareHeaderBytes;
        private byte[] firmwareProgramBytes;
        private Ping ping = null;
        private System.Timers.Timer bootModeKeepAwake = null;
        private IPAddress localIpAddress;
        private IPAddress localSubnetMask;
        private bool listenFlag = true;

        /// <summary>
        /// Copies the identity and addresses from the discovery reply. The remote subnet is taken
        /// from the local subnet mask, not from the reply. A reply already flagged as BootMode
        /// starts in the BootMode state.
        /// </summary>
        public SeldelioFwUpgraderOriginal(ResponseMessage deviceReply, IPAddress localIpAddress, IPAddress localSubnetMask, int port)
        {
            reply = deviceReply;
            this.port = port;
            this.localIpAddress = localIpAddress;
            this.localSubnetMask = localSubnetMask;
            DriveName = deviceReply.ShortName;
            DriveType = deviceReply.DriveType;
            MacIdString = deviceReply.MacIdString;
            CurrentFirmwareVersion = deviceReply.FwVersion;
            RemoteIpAddress = deviceReply.IpAddress;
            // Every settings request built later uses this local mask as the drive's subnet.
            RemoteSubnetMask = localSubnetMask;
            RemoteGateway = deviceReply.Gateway;
            bootModeMacId = deviceReply.MacIdString;
            tcpClient = new TcpClient();
            if(deviceReply.BootMode)
            {
                FwUpgraderState = FwUpgraderState.BootMode;
            }
            else
            {
                FwUpgraderState = FwUpgraderState.Unknown;      // This is the state the drives gets into after sending the go to Boot Mode udp command
            }
            NewUdpClient();


            ping = new Ping();
            ping.PingCompleted += new PingCompletedEventHandler(ping_PingCompleted);

            //If the drive is put into boot mode and not return can't get out of boot mode
            bootModeKeepAwake = new System.Timers.Timer();
            bootModeKeepAwake.Elapsed += new ElapsedEventHandler(bootModeKeepAwake_Elapsed);
            bootModeKeepAwake.Interval = 30 * 1000; // 30 seconds

        }





        #region Properties
        public string CurrentFirmwareVersion { get; set; }
        public string DriveName { get; set; }
        public DriveState DriveState { get; set; }
        public InverterType DriveType { get; set; }
        public string FirmwareVersion { get; set; }
        public bool IsBootLoaderOnly { get; set; }
        public string MacIdString { get; set; }
        public uint ProgramLength { get; set; }
        public IPAddress RemoteGateway { get; set; }
        public IPAddress RemoteIpAddress { get; set; }
        public FwUpgraderState FwUpgraderState { get; set; }
        public IPAddress RemoteSubnetMask { get; set; }
        public bool ValidFirmware { get; set; }
        public bool IsDisposing { get; set; } = false;
        public int RemotePort { get; set; } = 1000;

        #endregion


        #region Boot Reset Timer

        /// <summary>
        /// Unlike the newer class, boot mode is requested again only while DriveState is Unknown.
        /// </summary>
        private void bootModeKeepAwake_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (DriveState == DriveState.Unknown)
            {
                GotoBootMode(false);    // Needs to send a second message
                //                        // to go back to Boot Mode if this has 
                //                        // has timed out
            }
            TestDriveConnection(false);
        }

        #endregion

        #region Ping

        /// <summary>
        /// e.Reply is null when the ping itself failed, which counts as TcpConnectFailed.
        /// </summary>
        private void ping_PingCompleted(object sender, PingCompletedEventArgs e)
        {
            if (e.Reply != null && e.Reply.Status == IPStatus.Success)
            {
                FwUpgraderState = FwUpgraderState.TcpConnectSuccess;
            }
            else
            {
                FwUpgraderState = FwUpgraderState.TcpConnectFailed;
            }

            RaiseUdpMessage(FwUpgraderState.ToString());
        }

        #endregion

        /// <summary>
        /// Send at least one Ping before testing the connection.
        /// Firmware drive doesn't reply to first One, so it does a ARP request whilst the first Ping is trying to connect to see if the drive is connected.
        /// Using the "ping.Send" command does not return until the connection is established, so normally one is sent first in a Task by itself
        /// then another is sent to to the "ping.SendAsync" to complete the connection test in the background.
        /// </summary>
        private void TestDriveConnection(bool sendOnePingToAllowFirmwareToDo_ARP_Request)
        {
            try
            {
                if (sendOnePingToAllowFirmwareToDo_ARP_Request)
                {
                    ping.Send(RemoteIpAddress);
                }

                ping.SendAsync(RemoteIpAddress, new object());
            }
            catch
            {
                // ignore IP not found
            }
        }

        private void NewUdpClient()
        {
            seldelioUdpClient = new SeldelioUdpClient(localIpAddress, localSubnetMask, "Unknown", port);
            seldelioUdpClient.UdpReceivedMessage += new EventHandler<MessageReceivedEventArgs>(comms_UdpReceivedMessage);
        }

        /// <summary>
        /// Only replies with the MAC from the discovery reply count. 'U' confirms a settings update
        /// and leaves the state alone, 'S' means boot mode, and anything else counts as a failure.
        /// </summary>
        private void comms_UdpReceivedMessage(object sender, MessageReceivedEventArgs args)
        {
            ResponseMessage responseMessage = args.DeviceUdpReply;
            if (responseMessage != null)        // only deal with valid messages
            {
                if (responseMessage.MacIdString == bootModeMacId)
                {
                    if (responseMessage.MsgCode == 'U')
                    {
                        //Update Complete message...do nothing
                    }
                    else if (responseMessage.MsgCode == 'S') 
                    {
                        FwUpgraderState = FwUpgraderState.BootMode;       // Only information in this reply is it got into bootMode
                    }
                    else
                    {
                        FwUpgraderState = FwUpgraderState.BootModeFailed;       // Failed to get into boot mode
                    }

                    RaiseUdpMessage(args);
                }
            }
        }

        private void RaiseUdpMessage(string message)
        {
            MessageReceivedEventArgs args = new MessageReceivedEventArgs { Message = message };
            RaiseUdpMessage(args);
        }

        private void RaiseUdpMessage(MessageReceivedEventArgs args)
        {
            UdpReceivedMessage?.Invoke(this, args);
        }

        public void Connect()
        {
            // avoiding opening multiple threads if upstream application was not checking for when busy
            try
            {
                if (!tcpClient.Client.Connected)
                {
                    asynResult = tcpClient.Client.BeginConnect(RemoteIpAddress.ToString(),
                        RemotePort, new AsyncCallback(TcpClientConnected), null);
                }
            }
            catch (Exception ex)
            {
                RaiseTcpMessage(ex.Message);
            }
        }


        #region TCPClient

        private void TcpClientConnected(IAsyncResult result)
        {
            try
            {

                tcpClient.EndConnect(result);
                // A connect that completes at once can call back before BeginConnect has returned
                // the handle into asynResult; wait a moment for it.
                SpinWait.SpinUntil(() => result == asynResult, 1000);
                if (result == asynResult) // to ensure than multiple chained calls to this routine don't start up multiple background threads.
                {
                    if (tcpClient.Connected)
                    {
                        tcpStream = tcpClient.GetStream();
                        // Before the listener starts, so that its answer to the drive's first
                        // state byte is not sent a second time here.
                        SendNextDriveMessage();
                        StartListeningThread();
                    }
                    else
                    {
                    }

                }
            }
            catch (Exception ex)
            {
                RaiseTcpMessage(ex.Message);
            }
            finally
            {
            }
        }

        private void RaiseTcpMessage(byte message)
        {
            DriveState = (DriveState)message;
            FwUpgraderState = (FwUpgraderState)Enum.Parse(typeof(FwUpgraderState), DriveState.ToString());
            if (TcpReceivedMessage != null)
            {
                    MessageReceivedEventArgs args = new MessageReceivedEventArgs();
                    args.Message = FwUpgraderState.ToString();
                    TcpReceivedMessage(this, args);
            }
            SendNextDriveMessage();
        }

        /// <summary>
        /// Unlike the newer class, text messages also call SendNextDriveMessage. Each error or text
        /// reply sends the part for the current state again.
        /// </summary>
        private void RaiseTcpMessage(string message)
        {
            if (TcpReceivedMessage != null)
            {
                MessageReceivedEventArgs args = new MessageReceivedEventArgs();
                args.Message = message;
                TcpReceivedMessage(this, args);
            }
            SendNextDriveMessage();
        }

        private void SendNextDriveMessage()
        {
            if (tcpStream != null && tcpStream.CanWrite)
            {
                switch (DriveState)
                {
                    case DriveState.ReadyToReceive:
                        SendMessage(flashUpgradeRequestHeaderBytes);
                        break;
                    case DriveState.ClientHeaderReceived:
                        SendMessage(firmareHeaderBytes);
                        break;
                    case DriveState.FlashErased:
                        SendMessage(firmwareProgramBytes);
                        break;
                    case DriveState.FlashProgramComplete:
                        break;
                    default:
                        break;
                }
            }
        }

        public void SendMessage(byte[] byteArray)
        {
            if (byteArray == null) return;
            if (tcpStream != null)
            {
                try
                {
                    tcpStream.BeginWrite(byteArray, 0, byteArray.Length, new AsyncCallback(WriteCompleted), null);
                }
                catch (Exception ex)
                {
                    RaiseTcpMessage(ex.Message);
                }
            }
            else
            {
                RaiseTcpMessage("TcpStream is Null");
            }
        }
        //There is a delay in reading from the buffer, without a delay it can't be read properly
        //The read event is not being used so that the bytes can be read from the buffer in a loop.
        private void StartListeningThread()
        {
            // The loop stops on IsDisposing, when the drive closes the connection or when a read
            // fails. Afterwards it closes the client and sets it to null, so a later Connect would
            // throw on tcpClient.Client.
            Task.Run(() =>
            {
                while (!IsDisposing)
                {
                    try
                    {
                        int bytesRead = tcpStream.Read(receiveBuffer, 0, receiveBuffer.Length);
                        if (bytesRead == 0)
                        {
                            break;
                        }
                        List<byte> receivedBytes = receiveBuffer.ToList().Take(bytesRead).ToList();

                        if (receivedBytes.Count == 1)
                        {
                            RaiseTcpMessage(receivedBytes[0]);
                        }
                        else
                        {
                            RaiseTcpMessage(Encoding.ASCII.GetString(receivedBytes.ToArray()));
                        }
                    }
                    catch (Exception ex)
                    {
                        // The connection is not read again after a failed read.
                        RaiseTcpMessage(ex.Message );
                        break;
                    }
                }
                if (tcpClient.Connected)
                {
                    tcpClient.GetStream().Close();
                }
                tcpClient.Close();
                tcpClient = null;
                Thread.Sleep(500);
            });
        }

        private void WriteCompleted(IAsyncResult result)
        {
            try
            {
                tcpStream.EndWrite(result);
            }
            catch (Exception ex)
            {
                // After FlashProgramComplete the drive closes the connection as it restarts, and
                // the listener closes it here too, so a write that completes after that has not
                // failed.
                if (DriveState != DriveState.FlashProgramComplete)
                {
                    RaiseTcpMessage(ex.Message);
                }
            }
        }

        #endregion

        /// <summary>
        /// Closes the TCP client, which ends a read in progress on the listening task, stops the
        /// timer and the ping, then disposes the UDP client and waits 200 ms.
        /// </summary>
        public void Dispose()
        {
            IsDisposing = true;
            tcpClient?.Close();
            if (bootModeKeepAwake != null)
            {
                bootModeKeepAwake.Stop();
                bootModeKeepAwake.Elapsed -= new ElapsedEventHandler(bootModeKeepAwake_Elapsed);
                bootModeKeepAwake.Dispose();
            }
            ping.PingCompleted -= new PingCompletedEventHandler(ping_PingCompleted);
            ping.Dispose();
            if (seldelioUdpClient != null)
            {
                seldelioUdpClient.UdpReceivedMessage -= new EventHandler<MessageReceivedEventArgs>(comms_UdpReceivedMessage);
                seldelioUdpClient.Dispose();
                seldelioUdpClient = null;
                Thread.Sleep(200);
            }
        }

        public bool IsConnected
        {
            get
            {
                if (tcpClient != null)
                {
                    return tcpClient.Connected;
                }
                else
                {
                    return false;
                }
            }
        }

        #region Upgrade Firmware

        public void GetFwBytes(System.IO.Stream myStream)
        {
            try
            {
                flashUpgradeRequestHeaderBytes = new byte[receiveBufferSize];
                Encoding.ASCII.GetBytes("Flash Upgrade").CopyTo(flashUpgradeRequestHeaderBytes, 0);     // 64 bytes

                int len = (int)myStream.Length;                                             // Program file length
                byte[] fileStreamLength = new byte[64];
                Encoding.ASCII.GetBytes(len.ToString()).CopyTo(fileStreamLength, 0);
                fileStreamLength.CopyTo(flashUpgradeRequestHeaderBytes, 64);
                byte[] fileBytes = new BinaryReader(myStream).ReadBytes(len);
                FirmwareFile firmwareFile = new FirmwareFile(fileBytes);
                firmareHeaderBytes = firmwareFile.FirmwareHeaderBytes;
                firmwareProgramBytes = firmwareFile.FirmwareProgramBytes;
                FirmwareVersion = firmwareFile.FwVersion;
                ValidFirmware = firmwareFile.ValidFirmware;
                IsBootLoaderOnly = firmwareFile.IsBootLoaderOnly;
            }
            catch (Exception)
            {
                ValidFirmware = false;
            }
            finally
            {
                myStream.Close();
            }
        }

        public void SendFwStream()
        {
            Connect();
        }
        #endregion


        #region Put Drive into Boot mode using HTTP rather than UDP (Not used anymore as UDP is quicker)

        /// <summary>
        /// Requests boot mode by posting a parameter form to the drive's web page. It returns true
        /// once the body is written, without reading the response.
        /// </summary>
        private bool PutIntoBootUsingHttp(IPAddress ipAddress)
        {
            try
            {
                System.Net.WebRequest req = System.Net.WebRequest.Create("http://" + ipAddress?.ToString() + "/restricted/parameters.act ");
                req.Method = "POST";

                string postData = "parameters.html&H1002=0&V1002=1";

                byte[] data = System.Text.Encoding.UTF8.GetBytes(postData);
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = data.Length;

                System.IO.Stream stream = req.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Writing Ethernet settings

        /// <summary>
        /// The request starts from the stored discovery reply, with the address, subnet and gateway
        /// overwritten. TCP port 0 and version bytes {1,1} mark this form of the request.
        /// useBroadcast is passed to the request.
        /// </summary>
        public void UpdateEthernetSettings(bool useBroadcast)
        {
            RequestDeviceDetailsChange requestDeviceDetailsChange = new RequestDeviceDetailsChange(RemoteSubnetMask, useBroadcast);
            requestDeviceDetailsChange.InitializeDetailFromResponseByteArray(reply.ToByteArray());
            requestDeviceDetailsChange.IpAddress = RemoteIpAddress;
            requestDeviceDetailsChange.Subnet = RemoteSubnetMask;
            requestDeviceDetailsChange.Gateway = RemoteGateway;
            requestDeviceDetailsChange.TcpPort = 0;
            requestDeviceDetailsChange.BootMode = false;
            requestDeviceDetailsChange.VersionBytes = new byte[] { 1, 1 };// Not Firmware Version
            seldelioUdpClient.UdpRequest(requestDeviceDetailsChange);

            //Ethernet settings have been set, now need to see if the drive reboots and can get a response.
            TestDriveConnection(false);
        }

        /// <summary>
        /// The drive type and version tested below get BootModeFailed without any request being
        /// sent. Otherwise the request is sent and the method waits up to 10 × 500 ms = 5 s for
        /// BootMode, only when waitForBootMode is set.
        /// </summary>
        public void GotoBootMode(bool waitForBootMode)
        {
            if (!bootModeKeepAwake.Enabled)
            {
                bootModeKeepAwake.Start();
            }
            RequestDeviceDetailsChange requestDeviceDetailsChange = new RequestDeviceDetailsChange(RemoteSubnetMask, false);
            requestDeviceDetailsChange.InitializeDetailFromResponseByteArray(reply.ToByteArray());
            requestDeviceDetailsChange.TcpPort = 0;
            requestDeviceDetailsChange.BootMode = true;

            if ((reply.DriveType == InverterType.iPDM && reply.Version == new Version(1, 1)))
            {
                FwUpgraderState = FwUpgraderState.BootModeFailed;
            }
            else
            {
                seldelioUdpClient.UdpRequest(requestDeviceDetailsChange);

                int cnt = 10;
                if (waitForBootMode)
                {
                    while (cnt > 0 && FwUpgraderState != FwUpgraderState.BootMode)
                    {
                        System.Threading.Thread.Sleep(500);
                        cnt--;
                    }
                }

                // The blocking first ping gives the drive time to resolve the address, and the
                // async ping after it reports the result.
                TestDriveConnection(true);
            }
        }

        /// <summary>
        /// Same as UpdateEthernetSettings except that RemotePort is sent as the TCP port and the
        /// version bytes are {2,1}. The cast to ushort wraps ports above 65535.
        /// </summary>
        public void UpdateTcpEthernetPortSettings()
        {
            RequestDeviceDetailsChange requestDeviceDetailsChange = new RequestDeviceDetailsChange(RemoteSubnetMask, false);
            requestDeviceDetailsChange.InitializeDetailFromResponseByteArray(reply.ToByteArray());
            requestDeviceDetailsChange.IpAddress = RemoteIpAddress;
            requestDeviceDetailsChange.Subnet = RemoteSubnetMask;
            requestDeviceDetailsChange.Gateway = RemoteGateway;
            requestDeviceDetailsChange.TcpPort = (ushort)RemotePort;
            requestDeviceDetailsChange.BootMode = false;
            requestDeviceDetailsChange.VersionBytes = new byte[] { 2, 1 };  // Firmware Version
            seldelioUdpClient.UdpRequest(requestDeviceDetailsChange);

            //Ethernet settings have been set, now need to see if the drive reboots and can get a response.
            TestDriveConnection(false);
        }

        #endregion

    }

}
