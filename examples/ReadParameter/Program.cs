/*
 * Example of the Seldelio.DctEthernetComms library: reads one parameter of the drive at an
 * address, and writes it first when a value is given.
 *   ReadParameter.exe <drive address> <tag> [value]
 * e.g. ReadParameter.exe 127.0.0.31 17 12.5
 */
using System;
using System.Net;
using Seldelio.DctEthernetComms.Factory;
using Seldelio.DctEthernetComms.Interfaces;

namespace ReadParameter
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            IPAddress address;
            long tag;
            if (args.Length < 2 || !IPAddress.TryParse(args[0], out address) || !long.TryParse(args[1], out tag))
            {
                Console.Error.WriteLine("usage: ReadParameter.exe <drive address> <tag> [value]");
                return 2;
            }

            IDriveParameterService4 parameterService = (IDriveParameterService4)new ProjectArchiveSvcFactory().CreateDriveParameterService();
            if (args.Length > 2)
            {
                parameterService.SetParameterValue(address, tag, args[2]);
            }

            IParameterNameInfo1 info = (IParameterNameInfo1)parameterService.GetParameterNameInfo(address, tag);
            if (!info.ValidTag)
            {
                Console.Error.WriteLine("The drive at " + address + " has no parameter " + tag + ".");
                return 1;
            }
            Console.WriteLine(tag + " " + info.Name + " (" + info.Type + ") = "
                + parameterService.GetParameterValue(address, tag) + " " + info.Units);
            return 0;
        }
    }
}
