using Seldelio.DctEthernetComms.Protocols.Messages;
using System;

namespace Seldelio.DctEthernetComms.Interfaces
{
    /// <summary>
    /// Drives one firmware upgrade session over TCP and UDP, reporting raw messages through the
    /// events.
    /// </summary>
    public interface IFirmwareUpgrader
    {
        event EventHandler<MessageReceivedEventArgs> TcpReceivedMessage;
        event EventHandler<MessageReceivedEventArgs> UdpReceivedMessage;

        /// <summary>
        /// Applies the selected drive's TCP port and address before the connection opens.
        /// </summary>
        void UpdateTcpEthernetPortSettings();

        /// <summary>
        /// Go to boot mode. Can be long operation as has to do 
        /// a complete shutdown and restart
        /// </summary>
        bool GotoBootMode(bool waitForBootMode);

        /// <summary>
        /// Call after the drive is in boot mode; GotoBootMode comes first.
        /// </summary>
        void SendFwStream(IFirmwareFile1 selectedFirmwareFile);
        /// <summary>
        /// Returns the state of the drive at the time the connection is first opened.
        /// We wait until an ENQ or ACK is received. If ACK is received then moves to Boot Mode handshake.
        /// </summary>
        DriveState DriveState { get; }
        /// <summary>
        /// The drive being upgraded; its TcpPort can be changed for the session.
        /// </summary>
        ISimpleDriveInfo4 SelectedDrive { get; }
    }
}
