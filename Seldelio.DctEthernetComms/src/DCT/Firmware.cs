/*
 * Holds a firmware image's version, factory-application flag and path, and infers the drive type
 * from the version's leading number.
 */
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.DCT
{
    internal class Firmware : IFirmware
    {
        public InverterType DriveType { get; set; }

        public bool FactoryApplicationIncluded { get; private set; }
        public string Version { get; private set; }
        public string Name { get; set; }
        public string Path { get; set; }

        public Firmware(IFirmwareFile1 firmwareFile, string path)
        {
            Path = path;
            Version = firmwareFile.FwVersion;
            FactoryApplicationIncluded = firmwareFile.FactoryApplicationIncluded;

            // Must run after Version is assigned, because the drive type is read from the version
            // prefix.
            SetDriveType();
        }

        private void SetDriveType()
        {
            // Checks are independent; a version matching none leaves DriveType at its enum
            // default. For example, "2.5.1" yields AC30PDA.
            if (Version.StartsWith("1."))
            {
                DriveType = InverterType.AC30V;
            }
            if (Version.StartsWith("2."))
            {
                DriveType = InverterType.AC30PDA;
            }
            if (Version.StartsWith("3."))
            {
                DriveType = InverterType.AC30EIPS;
            }
            if (Version.StartsWith("4"))
            {
                DriveType = InverterType.AC30PNIO;
            }
        }

        /// <summary>
        /// Shows only the version, not the name or path.
        /// </summary>
        public override string ToString()
        {
            return Version;
        }
    }
}
