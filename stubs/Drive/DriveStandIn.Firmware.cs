/*
 * Stand-in drive (see DriveStandIn.cs): firmware upgrade on TCP port 1000 of its address, taken
 * only while the drive is in boot mode (entered over UDP, DriveStandIn.Udp.cs). On each connection
 * it sends its state as one byte (1 ReadyToReceive, 3 ClientHeaderReceived, 4 FlashErased,
 * 5 FlashProgramComplete) and waits for the next part:
 *   - the 128-byte request: "Flash Upgrade" in ASCII at offset 0, the image length in ASCII
 *     decimal at offset 64, zero bytes elsewhere;
 *   - the 32-byte firmware header;
 *   - the program image, as many bytes as the request gave; its bytes 4 to 15 hold the firmware
 *     version, ASCII, zero padded (the firmware file format).
 * It then leaves boot mode with the image's version, and closes the connection as it restarts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DriveStandIn
{
    public partial class DriveStandIn
    {
        private const int FirmwarePort = 1000;
        private const int FirmwareHeaderLength = 32;

        private TcpListener firmwareListener;

        partial void StartFirmware()
        {
            this.firmwareListener = new TcpListener(this.Address, FirmwarePort);
            this.firmwareListener.Start();
            new Thread(this.ServeFirmware) { IsBackground = true }.Start();
        }

        partial void StopFirmware()
        {
            this.firmwareListener.Stop();
        }

        private void ServeFirmware()
        {
            while (this.running)
            {
                TcpClient client;
                try
                {
                    client = this.firmwareListener.AcceptTcpClient();
                }
                catch
                {
                    return;
                }
                new Thread(() => this.TakeFirmware(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// ReadBytes (DriveStandIn.Scope.cs) throws IOException when the host closes the
        /// connection first; the upgrade then ends unfinished.
        /// </summary>
        private void TakeFirmware(TcpClient client)
        {
            using (client)
            {
                if (!this.BootMode)
                {
                    return;
                }
                try
                {
                    NetworkStream stream = client.GetStream();
                    stream.WriteByte(1);

                    byte[] request = ReadBytes(stream, 128);
                    if (Encoding.ASCII.GetString(request, 0, 13) != "Flash Upgrade")
                    {
                        return;
                    }
                    int length = int.Parse(Encoding.ASCII.GetString(request, 64, 64).TrimEnd('\0'));
                    stream.WriteByte(3);

                    ReadBytes(stream, FirmwareHeaderLength);
                    stream.WriteByte(4);

                    byte[] image = ReadBytes(stream, length);
                    this.FirmwareVersion = Encoding.ASCII.GetString(image, 4, 12).TrimEnd('\0');
                    this.BootMode = false;
                    stream.WriteByte(5);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
