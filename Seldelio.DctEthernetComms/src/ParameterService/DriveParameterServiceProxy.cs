/*
 * Each method turns the drive into its IP address and passes the call to one
 * DriveParameterServiceAC10 instance, returning its result as is. No exception is caught here, so
 * failures reach the caller. The only state is that one service object, shared by every call and
 * every drive.
 */
using System.Collections.Generic;
using System.Xml;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.ParameterService
{
    /// <summary>
    /// The drive-keyed parameter service: every call goes to DriveParameterServiceAC10 at the
    /// drive's IP address, whatever the drive type.
    /// </summary>
    public class DriveParameterServiceProxy : IDriveParameterServiceProxy
    {
        /// <summary>
        /// Created with the proxy and used by every method below.
        /// </summary>
        private DriveParameterServiceAC10 parameterService = new DriveParameterServiceAC10();

        public XmlDocument GetDriveMenus(ISimpleDriveInfo5 drive)
        {
            return this.parameterService.GetDriveMenus(drive.IpAddress);
        }

        public IParameterNameInfo GetParameterNameInfo(ISimpleDriveInfo5 drive, long tag)
        {
            return this.parameterService.GetParameterNameInfo(drive.IpAddress, tag);
        }

        public IParameterNameInfoCollection GetParameterNameInfos(ISimpleDriveInfo5 drive, List<long> tagList)
        {
            return this.parameterService.GetParameterNameInfos(drive.IpAddress, tagList);
        }

        public IParameterValueInfo GetParameterValueInfo(ISimpleDriveInfo5 drive, long tag)
        {
            // ScopeProtocolBase reads the Value text of this result directly when it polls scope
            // parameters.
            return this.parameterService.GetParameterValueInfo(drive.IpAddress, tag);
        }

        public IParameterValueInfo GetEnumParameterValueInfoInEnglish(ISimpleDriveInfo5 drive, long tag)
        {
            return this.parameterService.GetEnumParameterValueInfoInEnglish(drive.IpAddress, tag);
        }

        public IParameterValueInfoCollection GetParameterValueInfos(ISimpleDriveInfo5 drive, List<long> tagList)
        {
            return this.parameterService.GetParameterValueInfos(drive.IpAddress, tagList);
        }

        /// <summary>
        /// Both out values are those the service assigns.
        /// </summary>
        public void IsArchivePresent(ISimpleDriveInfo5 drive, out bool sdCardArchive, out bool internalFlashArchive)
        {
            this.parameterService.IsArchivePresent(drive.IpAddress, out sdCardArchive, out internalFlashArchive);
        }

        public bool IsSDCardReady(ISimpleDriveInfo5 drive)
        {
            return this.parameterService.IsSDCardReady(drive.IpAddress);
        }

        public bool IsWebServerEnabled(ISimpleDriveInfo5 drive)
        {
            return this.parameterService.IsWebServerEnabled(drive.IpAddress);
        }

        public void SetParameterValue(ISimpleDriveInfo5 drive, long tag, string value)
        {
            // The value travels as the drive's own text: ScopeProtocolBase writes "0" or "1", or
            // hex with no prefix.
            this.parameterService.SetParameterValue(drive.IpAddress, tag, value);
        }

        /// <summary>
        /// Every drive type reads the tagAC10 numbers of Resources.ScopeParameterTags, the table
        /// DriveParameterServiceAC10 loads.
        /// </summary>
        public Dictionary<ParameterTagsEnum, long> GetScopeParameterTags(InverterType driveType)
        {
            // driveType is not used, so whatever DriveType ScopeProtocolBase.Start passes, every
            // drive indexes the same tag table.
            return this.parameterService.ScopeParameterTags;
        }
    }
}
