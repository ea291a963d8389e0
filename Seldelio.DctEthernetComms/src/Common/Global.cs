using System.Windows;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.Common
{
    /// <summary>
    /// Values shared across the application: the drive last chosen, the main window, and whether
    /// a UDP socket could not be opened during the last drive search.
    /// </summary>
    public static class Global
    {
        public static ISimpleDriveInfo5 TheDriveInfo { get; set; }

        public static Window TheMainWindow { get; set; }

        public static bool UDP_DCT_SocketError { get; set; }
    }
}
