using System;
using System.Collections.Generic;
using System.Linq;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Protocols.Messages;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Timers;

namespace Seldelio.DctEthernetComms.DCT
{
    /// <summary>
    /// Drives one firmware update for the selected drive: boot mode is requested over UDP,
    /// reachability is checked by ping, then a TCP session sends the request header, the firmware
    /// header and the program image, each one only when the drive reports the matching state byte.
    /// </summary>
    public class SeldelioFwUpgrader : IFirmwareUpgrader, ILegacyFirmwareUpgrader, IDisposable
    {
        #region Fields

        /// <summary>
        /// Sets both the size of the read buffer and the size of the flash upgrade request header,
        /// so changing it changes what is sent to the drive.
        /// </summary>
        private const int receiveBufferSize = 128;
        private int tcpPort = 1000;
        private byte[] receiveBuffer = new byte[receiveBufferSize];
        /// <summary>
        /// Checked only at the top of the listening loop, so clearing it takes effect after the
        /// blocking read in progress returns.
        /// </summary>
        private bool listenFlag = true;

        private SeldelioUdpClientManager seldelioUdpClientManager;

        private System.Net.Sockets.TcpClient tcpClient;
        private System.IO.Stream tcpStream;
        private IAsyncResult asynResult;

        private byte[] flashUpgradeRequestHeaderBytes;
        private byte[] firmareHeaderBytes;
        private byte[] firmwareProgramBytes;

        private Ping ping = null;
        private System.Timers.Timer bootModeKeepAwake = null;

        #endregion

        #region Event

        public event EventHandler<MessageReceivedEventArgs> TcpReceivedMessage;
        

        public event EventHandler<MessageReceivedEventArgs> UdpReceivedMessage;
        

        #endregion

        #region Properties

        public DriveState DriveState { get; set; }
        public string FirmwareVersion { get; set; }
        public FwUpgraderState FwUpgraderState { get; set; }
        public bool IsBootLoaderOnly { get; set; }
        /// <summary>
        /// Reports the last known socket state, so it can stay true after the drive has stopped
        /// answering until a read or write fails.
        /// </summary>
        public bool IsConnected => tcpClient != null ? tcpClient.Connected : false;
        public uint ProgramLength { get; set; }
        public ISimpleDriveInfo4 SelectedDrive { get; private set; }
        public bool ValidFirmware { get; set; }

        #endregion

        #region Constructors

        

        public SeldelioFwUpgrader(ISimpleDriveInfo4 simpleDriveInfo)
        {
            SelectedDrive = simpleDriveInfo;
            Initialize();
        }


        #endregion

        #region Initialisation

        private void Initialize()
        {
            tcpClient = new TcpClient();
            FwUpgraderState = FwUpgraderState.Unknown;

            NewUdpClient();

            ping = new Ping();
            ping.PingCompleted += new PingCompletedEventHandler(ping_PingCompleted);

            //If the drive is put into boot mode and not return can't get out of boot mode
            bootModeKeepAwake = new System.Timers.Timer();
            // The handler runs on a thread pool thread, so it can change the state properties at
            // the same time as the listening task and the ping callback.
            bootModeKeepAwake.Elapsed += new ElapsedEventHandler(bootModeKeepAwake_Elapsed);
            bootModeKeepAwake.Interval = 30 * 1000; // 30 seconds
        }



        /// <summary>
        /// Runs every 30 seconds once boot mode has been requested. It requests boot mode again
        /// while the drive is still Unknown or ReadyToReceive, then pings it again.
        /// </summary>
        private void bootModeKeepAwake_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (DriveState == DriveState.Unknown || DriveState == DriveState.ReadyToReceive)
            {
                GotoBootMode(false);    // Needs to send a second message
                //                        // to go back to Boot Mode if this has 
                //                        // has timed out
            }
            TestDriveConnection(false);
        }


        /// <summary>
        /// Maps the ping result onto the TcpConnect states and reports it on the UDP event, not the
        /// TCP one. e.Reply is null when the ping itself failed, which counts as TcpConnectFailed.
        /// BootMode, which only the drive's UDP reply reports and GotoBootMode waits for, is not
        /// replaced by a ping result.
        /// </summary>
        private void ping_PingCompleted(object sender, PingCompletedEventArgs e)
        {
            FwUpgraderState pingState;
            if (e.Reply != null && e.Reply.Status == IPStatus.Success)
            {
                pingState = FwUpgraderState.TcpConnectSuccess;
            }
            else
            {
                pingState = FwUpgraderState.TcpConnectFailed;
            }

            if (FwUpgraderState != FwUpgraderState.BootMode)
            {
                FwUpgraderState = pingState;
            }
            RaiseUdpMessage(pingState.ToString());
        }




        #endregion


        /// <summary>
        /// Starts the TCP connect only when the socket is not already connected. The rest of the
        /// transfer is driven from TcpClientConnected and the replies from the drive.
        /// </summary>
        public void StartFwUpgrade()
        {
            // avoiding opening multiple threads if upstream application was not checking for when busy
            try
            {
                if (!tcpClient.Client.Connected)
                {
                    // The handle is kept so that TcpClientConnected acts only on the latest
                    // connect attempt.
                    asynResult = tcpClient.Client.BeginConnect(SelectedDrive.IpAddress.ToString(),
                        tcpPort, new AsyncCallback(TcpClientConnected), null);
                }
            }
            catch (Exception ex)
            {
                RaiseTcpMessage(ex.Message);
            }
        }

        #region Firmware Loading

        /// <summary>
        /// Builds the request header and splits the firmware file into its header and program
        /// image. The stream is closed in every case, and a failure clears ValidFirmware.
        /// </summary>
        public void GetFwBytes(System.IO.Stream myStream)
        {
            try
            {
                // Layout of the 128 byte header: "Flash Upgrade" in ASCII from offset 0, the file
                // length in ASCII decimal from offset 64, and zero bytes elsewhere. For example, a
                // 51234 byte file puts "51234" at offsets 64 to 68.
                flashUpgradeRequestHeaderBytes = new byte[receiveBufferSize];
                System.Text.Encoding.ASCII.GetBytes("Flash Upgrade").CopyTo(flashUpgradeRequestHeaderBytes, 0);     // 64 bytes

                // A stream longer than int.MaxValue wraps around in this cast.
                int len = (int)myStream.Length;                                             // Program file length
                byte[] fileStreamLength = new byte[64];
                System.Text.Encoding.ASCII.GetBytes(len.ToString()).CopyTo(fileStreamLength, 0);
                fileStreamLength.CopyTo(flashUpgradeRequestHeaderBytes, 64);
                // BinaryReader.ReadBytes reads on until it has the whole length or the stream ends.
                byte[] fileBytes = new BinaryReader(myStream).ReadBytes(len);
                FirmwareFile firmwareFile = new FirmwareFile(fileBytes);
                firmareHeaderBytes = firmwareFile.FirmwareHeaderBytes;
                firmwareProgramBytes = firmwareFile.FirmwareProgramBytes;
                FirmwareVersion = firmwareFile.FwVersion;
                ValidFirmware = firmwareFile.ValidFirmware;
                IsBootLoaderOnly = firmwareFile.IsBootLoaderOnly;
            }
            catch
            {
                ValidFirmware = false;
            }
            finally
            {
                myStream.Close();
            }
        }
        #endregion
        #region IFirmwareUpdate

        /// <summary>
        /// Same header layout as GetFwBytes, with the length coming from the file object instead of
        /// a stream. It then starts the TCP transfer at once.
        /// </summary>
        public void SendFwStream(IFirmwareFile1 selectedFirmwareFile)
        {
            flashUpgradeRequestHeaderBytes = new byte[receiveBufferSize];
            System.Text.Encoding.ASCII.GetBytes("Flash Upgrade").CopyTo(flashUpgradeRequestHeaderBytes, 0);     // 64 bytes

            int len = selectedFirmwareFile.FirmwareFileSize;                                             // Program file length
            byte[] fileStreamLength = new byte[64];
            System.Text.Encoding.ASCII.GetBytes(len.ToString()).CopyTo(fileStreamLength, 0);
            fileStreamLength.CopyTo(flashUpgradeRequestHeaderBytes, 64);

            firmareHeaderBytes = selectedFirmwareFile.FirmwareHeaderBytes;
            firmwareProgramBytes = selectedFirmwareFile.FirmwareProgramBytes;

            StartFwUpgrade();
        }

        public void SendFwStream()
        {
            StartFwUpgrade();
        }

        /// <summary>
        /// Starts the keep-awake timer, sends the UDP boot mode request and pings the drive. It
        /// then waits up to 20 × 100 ms = 2 s for a UDP reply that sets BootMode or BootModeFailed.
        /// It returns true only for BootMode.
        /// </summary>
        public bool GotoBootMode(bool waitForBootMode)
        {
            if (!bootModeKeepAwake.Enabled)
            {
                bootModeKeepAwake.Start();
            }

            seldelioUdpClientManager.GotoBootMode(SelectedDrive);

            // The 500 ms pause is taken at most once, so the reply has time to arrive before the
            // blocking ping.
            if (waitForBootMode && FwUpgraderState != FwUpgraderState.BootMode)
            {
                System.Threading.Thread.Sleep(500);
            }

            // A PingCompleted callback sets FwUpgraderState to TcpConnectSuccess or
            // TcpConnectFailed, but leaves BootMode once the UDP reply has set it.
            TestDriveConnection(true);

            int cnt = 20;
            while (cnt > 0 && FwUpgraderState != FwUpgraderState.BootMode && FwUpgraderState != FwUpgraderState.BootModeFailed)
            {
                System.Threading.Thread.Sleep(100);
                cnt--;
            }

            if (FwUpgraderState == FwUpgraderState.BootMode)
            {
                DriveState = DriveState.BootMode;
                return true;
            }
            else return false;
        }
        #endregion

        /// <summary>
        /// The write is asynchronous and nothing here waits for it to finish. A failure that
        /// happens at once is reported as a TCP text message.
        /// </summary>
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


        #region Writing Ethernet settings


        /// <summary>
        /// Sends the drive's current address, subnet and gateway over UDP. The ping that follows
        /// reports through PingCompleted whether the drive can be reached after it applies them.
        /// </summary>
        public void UpdateTcpEthernetPortSettings()
        {
            seldelioUdpClientManager.UpdateTcpEthernetPortSettings(SelectedDrive, SelectedDrive.IpAddress, SelectedDrive.LocalSubnet, SelectedDrive.Gateway);

            //Ethernet settings have been set, now need to see if the drive reboots and can get a response.
            TestDriveConnection(false);
        }





        #endregion

        #region TCPClient

        /// <summary>
        /// EndConnect throws when the connect failed; that error is raised as a TCP text message.
        /// </summary>
        private void TcpClientConnected(IAsyncResult result)
        {
            try
            {
                    tcpClient.EndConnect(result);
                    // A connect that completes at once can call back before BeginConnect has
                    // returned the handle into asynResult; wait a moment for it.
                    System.Threading.SpinWait.SpinUntil(() => result == asynResult, 1000);
                    // Only the latest BeginConnect may start the listener and the first send.
                    // Otherwise each completed attempt would start another reading task on the
                    // same stream.
                    if (result == asynResult) // to ensure than multiple chained calls to this routine don't start up multiple background threads.
                    {
                        if (tcpClient.Connected)
                        {
                            tcpStream = tcpClient.GetStream();
                            // Sends whatever the last reported DriveState calls for. If the drive
                            // has not reported ReadyToReceive yet, nothing is sent until its first
                            // state byte arrives. This comes before the listener starts, so that
                            // the listener's answer to that byte is not sent a second time here.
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

        #region Drive Connection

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
                    // Ping.Send blocks the caller until it gets a reply or times out.
                    ping.Send(SelectedDrive.IpAddress);
                }

                ping.SendAsync(SelectedDrive.IpAddress, new object());
            }
            catch
            {
                // ignore IP not found
            }
        }

        #endregion

        /// <summary>
        /// A single received byte is read as a DriveState. Its enum name must also exist in
        /// FwUpgraderState, or Enum.Parse throws on the listening task. Each state then triggers
        /// the next part of the transfer.
        /// </summary>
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

        private void RaiseTcpMessage(string message)
        {
            if (TcpReceivedMessage != null)
            {
                MessageReceivedEventArgs args = new MessageReceivedEventArgs();
                args.Message = message;
                TcpReceivedMessage(this, args);
            }
        }

        /// <summary>
        /// The transfer order is ReadyToReceive → request header, ClientHeaderReceived → firmware
        /// header, FlashErased → program image. FlashProgramComplete and every other state send
        /// nothing.
        /// </summary>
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

        //There is a delay in reading from the buffer, without a delay it can't be read properly
        //The read event is not being used so that the bytes can be read from the buffer in a loop.
        private void StartListeningThread()
        {
            // The loop reads until listenFlag is cleared, the drive closes the connection or a read
            // fails. A reply of exactly one byte is a state code, and any other length is shown as
            // ASCII text.
            System.Threading.Tasks.Task.Run(() =>
            {
                while(listenFlag)
                {
                    try
                    {
                        // When the drive closes the connection, for example as it restarts after
                        // flashing, Read returns 0.
                        int bytesRead = tcpStream.Read(receiveBuffer, 0, receiveBuffer.Length);
                        if (bytesRead == 0)
                        {
                            break;
                        }
                        // Only the first bytesRead bytes are current. The rest of the shared
                        // buffer still holds bytes from earlier reads.
                        List<byte> receivedBytes = receiveBuffer.ToList().Take(bytesRead).ToList();

                        if (receivedBytes.Count == 1)
                        {
                            RaiseTcpMessage(receivedBytes[0]);
                        }
                        else
                        {
                            RaiseTcpMessage(System.Text.Encoding.ASCII.GetString(receivedBytes.ToArray()));
                        }
                        System.Threading.Thread.Sleep(100);
                    }
                    catch (Exception ex)
                    {
                        // The connection is not read again after a failed read.
                        RaiseTcpMessage(ex.Message);
                        break;
                    }
                }
                tcpClient.Close();
            });
        }

        /// <summary>
        /// EndWrite rethrows any write error here, on the callback thread; it is raised as a TCP
        /// text message.
        /// </summary>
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

        #region Communication Events

        private void NewUdpClient()
        {
            //Need to know when it has failed to connect to the drive
            seldelioUdpClientManager = SeldelioUdpClientManager.Instance;
            // The manager is a shared instance, so every upgrader sees every drive's replies.
            // Dispose must unsubscribe, or the manager keeps this object alive.
            seldelioUdpClientManager.UdpMessageReceived += new EventHandler<MessageReceivedEventArgs>(SeldelioUdpClientManager_UdpMessageReceived);
        }

        private void SeldelioUdpClientManager_UdpMessageReceived(object sender, MessageReceivedEventArgs args)
        {
            IResponseMessage responseMessage = args.DeviceUdpReply;
            if (responseMessage != null)        // only deal with valid messages
            {
                // Only replies with this drive's MAC are used. 'S' means boot mode was entered,
                // and any other code counts as a failure.
                if (responseMessage.MacIdString == SelectedDrive.MacIdString)
                {
                    if (responseMessage.MsgCode == 'S')
                    {
                        FwUpgraderState = FwUpgraderState.BootMode;
                    }
                    else
                    {
                        FwUpgraderState = FwUpgraderState.BootModeFailed;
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

        #endregion

        /// <summary>
        /// Stops the timer, detaches handlers and closes the TCP client, which ends a read in
        /// progress on the listening task.
        /// </summary>
        public void Dispose()
        {
            listenFlag = false;
            tcpClient.Close();
            if (bootModeKeepAwake != null)
            {
                bootModeKeepAwake.Stop();
                bootModeKeepAwake.Elapsed -= new ElapsedEventHandler(bootModeKeepAwake_Elapsed);
                bootModeKeepAwake.Dispose();
            }
            ping.PingCompleted -= new PingCompletedEventHandler(ping_PingCompleted);
            ping.Dispose();
            seldelioUdpClientManager.UdpMessageReceived -= new EventHandler<MessageReceivedEventArgs>(SeldelioUdpClientManager_UdpMessageReceived);
        }

    }

    internal static class TcpClientUtils
    {
        /// <summary>
        /// Sets Windows TCP keep-alive through IOControl. The 12 byte buffer holds three native
        /// ULONGs: on/off = 1, the idle time before the first probe and the interval between
        /// probes, both in milliseconds. For example (1, 5000, 1000) gives offsets 0, 4 and 8.
        /// </summary>
        public static void SetSocketKeepAliveValues(this TcpClient tcpc, int KeepAliveTime, int KeepAliveInterval)
        {
            //KeepAliveTime: default value is 2hr
            //KeepAliveInterval: default value is 1s and Detect 5 times
            //the native structure
            //struct tcp_keepalive {
            //ULONG onoff;
            //ULONG keepalivetime;
            //ULONG keepaliveinterval;
            //};

            //marshal the equivalent of the native structure into a byte array
            uint dummy = 0;
            byte[] inOptionValues = new byte[System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 3];
            System.BitConverter.GetBytes((uint)(true ? 1 : 0)).CopyTo(inOptionValues, 0);
            System.BitConverter.GetBytes((uint)KeepAliveTime).CopyTo(inOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy));
            System.BitConverter.GetBytes((uint)KeepAliveInterval).CopyTo(inOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 2);
            // of course there are other ways to marshal up this byte array, this is just one way
            // call WSAIoctl via IOControl
            tcpc.Client.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);
        }
    }
}
