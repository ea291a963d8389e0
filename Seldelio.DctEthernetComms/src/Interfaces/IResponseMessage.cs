/*
 * Read-only view of a drive's reply message. It carries the raw AutoFlags, SFlags and TpFlags
 * bytes, the TCP port, network addresses, the drive type, boot, firmware and version details,
 * identity strings and status flags. ToByteArray returns its byte form, as IRequestMessage does
 * for requests.
 */
using System;
using System.Net;

namespace Seldelio.DctEthernetComms.Interfaces
{
	public interface IResponseMessage
	{
		byte AutoFlags { get; }
		byte SFlags { get; }
		byte TpFlags { get; }
		ushort TcpPort { get; }
		bool AutoIPEnabledAutoFlag { get; }
		bool BootMode { get; }
		string BootVersion { get; }
		bool DhcpEnabledAutoFlag { get; }
		bool DriveRunning { get; }
		InverterType DriveType { get; }
		bool DuplicateIpAddress { get; }
		bool FullDuplex { get; }
		string FwVersion { get; }
		IPAddress Gateway { get; }
        bool HttpServerEnabled { get; }
		IPAddress IpAddress { get; }
		bool Link100Mbps { get; }
		byte[] MacId { get; }
        string MacIdString { get; }
		char MsgCode { get; }
		String MsgType { get; }
		IPAddress Subnet { get; }
		string SerialNo { get; }
		string ShortName { get; }
		bool TamperProofSet { get; }
        Version Version { get; }

        byte[] ToByteArray();
	}
}
