/*
 * A firmware file (.30p or .30x, one format). The whole file is the program image that the drive
 * flashes, and its first 32 bytes are also the firmware header, which the upgraders send on its own
 * before the image (see SeldelioFwUpgrader): the drive checks it, erases its flash and answers
 * FlashErased, then takes the image, whose length the "Flash Upgrade" request gave.
 *
 * offset size field
 *   0     4   "S30F" in ASCII
 *   4    12   firmware version, ASCII, zero padded (e.g. "2.14.1")
 *  16     1   flags: bit0 boot loader only, bit1 factory application included
 *  17    15   zero
 *  32         the rest of the program image
 *
 * Bytes shorter than the header or without the signature are not firmware: ValidFirmware is false
 * and there is no header nor version.
 */
using System.Linq;
using System.Text;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.DCT
{
    /// <summary>
    /// A firmware file read from its bytes: the header and program parts the upgraders send, and
    /// what the header says.
    /// </summary>
    public class FirmwareFile : IFirmwareFile1
    {
        public const string Signature = "S30F";
        public const int HeaderLength = 32;

        /// <summary>
        /// Reads the file's bytes; bytes that are not firmware give ValidFirmware false.
        /// </summary>
        public FirmwareFile(byte[] fileBytes)
        {
            this.FirmwareProgramBytes = fileBytes;
            this.FirmwareFileSize = fileBytes.Length;
            this.ValidFirmware = fileBytes.Length >= HeaderLength && Encoding.ASCII.GetString(fileBytes, 0, 4) == Signature;
            if (this.ValidFirmware)
            {
                this.FirmwareHeaderBytes = fileBytes.Take(HeaderLength).ToArray();
                this.FwVersion = Encoding.ASCII.GetString(fileBytes, 4, 12).TrimEnd('\0');
                this.IsBootLoaderOnly = (fileBytes[16] & 0x01) != 0;
                this.FactoryApplicationIncluded = (fileBytes[16] & 0x02) != 0;
            }
        }

        public byte[] FirmwareHeaderBytes { get; private set; }
        public byte[] FirmwareProgramBytes { get; private set; }
        public string FwVersion { get; private set; }
        public bool IsBootLoaderOnly { get; private set; }
        public bool ValidFirmware { get; private set; }
        public bool FactoryApplicationIncluded { get; private set; }
        public int FirmwareFileSize { get; private set; }
    }
}
