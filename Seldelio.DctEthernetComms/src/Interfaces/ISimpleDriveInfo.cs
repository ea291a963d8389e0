using System;
using System.Net;

namespace Seldelio.DctEthernetComms.Interfaces
{
    /// <summary>
    /// Drive identity reported by discovery; each numbered interface adds fields.
    /// </summary>
    public interface ISimpleDriveInfo
    {
        string DriveName { get; }
        bool FileBrowserSupport { get; }
        string Firmware { get; }
        /// <summary>
        /// Returns the current IP Address of the drive
        /// Useful if you've pinged the drives.
        /// </summary>
        IPAddress IpAddress { get; }
        /// <summary>
        /// Raw MAC bytes; the string form is MacIdString on ISimpleDriveInfo3.
        /// </summary>
        byte[] MacId { get; }
    }

    public interface ISimpleDriveInfo1 : ISimpleDriveInfo
    {
        /// <summary>
        /// Returns the drive type as an enum for easy comparison
        /// e.g. if driveType.DriveType == InverterType.AC30V
        /// </summary>
        InverterType DriveType { get; }
    }

    public interface ISimpleDriveInfo2 : ISimpleDriveInfo1
    {
        /// <summary>
        /// true if webserver enabled for the drive. Does not include AC30V embedded with no AFE.
        /// </summary>
        bool WebServerEnabled { get; set; }
    }

    /// <summary>
    /// ICloneable lets a copy be edited and passed to UpdateDriveSettings while the original
    /// settings stay as they are.
    /// </summary>
    public interface ISimpleDriveInfo3 : ISimpleDriveInfo2, ICloneable
    {
        /// <summary>
        /// Raw flag bytes from the drive response; the bool members are decoded from them.
        /// </summary>
        byte AutoFlags { get; }
        byte TpFlags { get; }
        byte SFlags { get; }
        bool AutoIpEnabled { get; set; }
        string BootLoaderVersion { get; }
        /// <summary>
        /// Local adapter and subnet on which the drive was seen; replies go out through it.
        /// </summary>
        IPAddress LocalEthernetAdapter { get; }
        IPAddress LocalSubnet { get; }
        bool FullDuplex { get; }
        bool Link100Mbps { get; }
        bool DhcpEnabled { get; set; }
        bool DriveRunning { get; }
        /// <summary>
        /// Set when another device answered on the same IP address, so the address must be changed
        /// before use.
        /// </summary>
        bool DuplicateIpAddress { get; }
        IPAddress Gateway { get; set; }
        String MsgType { get; }
        IPAddress Subnet { get; set; }
        string SerialNo { get; }
        bool TamperProofSet { get; set; }
        /// <summary>
        /// Read-only here; ISimpleDriveInfo4 hides it with a setter for changes.
        /// </summary>
        ushort TcpPort { get; }
        string Version { get; }
        ///<summary>
        ///Returns the MAC Id identifier as a string
        ///</summary>
        string MacIdString { get; }

        ///<summary>
        ///Drive name changeable by user
        ///</summary>
        string DriveName { get; set;}

        /// <summary>
        /// Overrides the IP Address for when 
        /// a change is going to be made.
        /// </summary>
        IPAddress IpAddress { get; set; }
    }

    public interface ISimpleDriveInfo4 : ISimpleDriveInfo3
    {
        /// <summary>
        /// Overrides the TCP Port for when 
        /// a change is going to be made.
        /// </summary>
        new ushort TcpPort { get; set; }
    }

    public interface ISimpleDriveInfo5 : ISimpleDriveInfo4
    {
        /// <summary>
        /// The local Ethernet adapter name in case we are broadcasting on a different 
        /// Ethernet adapter than the main one.
        /// </summary>
        string LocalEthernetAdapterName { get; }

        /// <summary>
        /// Flag to indicate if drive supports scope.
        /// </summary>
        /// <value><c>true</c> if drive supports scope, otherwise, <c>false</c>.</value>
        bool ScopeSupport { get; }
    }

}
