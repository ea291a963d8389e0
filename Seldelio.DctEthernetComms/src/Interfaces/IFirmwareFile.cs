namespace Seldelio.DctEthernetComms.Interfaces
{
    /// <summary>
    /// The firmware image split into header and program bytes, both read from disk beforehand.
    /// </summary>
    public interface IFirmwareFile
    {
        byte[] FirmwareHeaderBytes { get; }
        byte[] FirmwareProgramBytes { get; }
        string FwVersion { get; }
        bool IsBootLoaderOnly { get; }
        /// <summary>
        /// Check ValidFirmware before sending the stream to a drive.
        /// </summary>
        bool ValidFirmware { get; }
    }

    public interface IFirmwareFile1 : IFirmwareFile
    {
        /// <summary>
        /// The factory app is bundled with the main firmware in firmware.bin
        /// </summary>
        bool FactoryApplicationIncluded { get; }
        /// <summary>
        /// Size in bytes, usable for progress reporting during upload.
        /// </summary>
        int FirmwareFileSize { get; }
    }
}
