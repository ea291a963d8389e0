/*
 * Extends the firmware upgrader with settable firmware metadata, a step that reads firmware bytes
 * from a stream, and a SendFwStream overload that takes no file argument.
 */
using System.IO;
using Seldelio.DctEthernetComms.Protocols.Messages;

namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface ILegacyFirmwareUpgrader : IFirmwareUpgrader
    {
        string FirmwareVersion { get; set; }
        bool IsBootLoaderOnly { get; set; }
        bool ValidFirmware { get; set; }
        void GetFwBytes(Stream myStream);
        void SendFwStream();
    }
}
