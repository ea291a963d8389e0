namespace Seldelio.DctEthernetComms.Interfaces
{
    /// <summary>
    /// State of a drive in boot mode, sent as one byte on the firmware TCP connection; the values
    /// are the wire codes.
    /// </summary>
    public enum DriveState : byte
    {
        Unknown = 0,
        ReadyToReceive = 1,
        BootMode = 2,
        ClientHeaderReceived = 3,
        FlashErased = 4,
        FlashProgramComplete = 5
    }

    /// <summary>
    /// Progress of a firmware upgrade; holds every DriveState name, since the upgraders parse a
    /// drive state's name into this type.
    /// </summary>
    public enum FwUpgraderState
    {
        Unknown,
        ReadyToReceive,
        BootMode,
        ClientHeaderReceived,
        FlashErased,
        FlashProgramComplete,
        TcpConnectSuccess,
        TcpConnectFailed,
        BootModeFailed
    }
}
