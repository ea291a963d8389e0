/*
 * Describes one firmware entry: target drive type, name, path, version and factory-application
 * flag.
 */
namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface IFirmware
    {
        InverterType DriveType { get; set; }
        bool FactoryApplicationIncluded { get; }
        string Name { get; set; }
        string Path { get; set; }
        string Version { get; }
    }
}
