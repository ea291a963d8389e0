/*
 * Console start of the drive stand-in (see DriveStandIn.cs):
 *   mono DriveStandIn.exe 127.0.0.2
 * serves a drive on that loopback address until Enter is pressed.
 */
using System;
using System.Net;

namespace DriveStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            IPAddress address;
            if (args.Length < 1 || !IPAddress.TryParse(args[0], out address) || !IPAddress.IsLoopback(address))
            {
                Console.Error.WriteLine("usage: DriveStandIn.exe <loopback address, e.g. 127.0.0.2>");
                return 2;
            }

            using (var drive = new DriveStandIn(address))
            {
                drive.Start();
                Console.WriteLine("Drive stand-in " + drive.DriveName + " on " + address + "; Enter stops it.");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
