using System.Collections.Generic;
using System.Net;
using System.Xml;

namespace Seldelio.DctEthernetComms.Interfaces
{
    /// <summary>
    /// Parameter access keyed by drive IP address and a numeric parameter tag; each numbered
    /// interface below extends the previous one, so existing implementations keep compiling.
    /// </summary>
    public interface IDriveParameterService
    {
        /// <summary>
        /// Returns the text choices for an enumerated parameter; for a tag that is not an enum the
        /// list is expected to be empty.
        /// </summary>
        List<string> GetEnumParameterValues(IPAddress ipaddress, long tag);

        Dictionary<long, string> GetAllParameterNames(IPAddress ipaddress);
        string GetParameterName(IPAddress ipaddress, long tag);

        /// <summary>
        /// Returns an untyped object because a value may be numeric, text or an enum string,
        /// depending on the parameter type.
        /// </summary>
        object GetParameterValue(IPAddress ipaddress, long tag);

        /// <summary>
        /// The value always travels as a string; the drive does the conversion, so a caller formats
        /// numbers before sending them.
        /// </summary>
        void SetParameterValue(IPAddress ipaddress, long tag, string value);
    }

    public interface IDriveParameterService1 : IDriveParameterService
    {
        /// <summary>
        /// Returns the drive menu tree as XML, which the scope also keeps as DriveMenus.
        /// </summary>
        XmlDocument GetDriveMenus(IPAddress ipaddress);
        IParameterNameInfo GetParameterNameInfo(IPAddress ipaddress, long tag);
        IParameterValueInfo GetParameterValueInfo(System.Net.IPAddress ipaddress, long tag);
    }

    public interface IDriveParameterService2 : IDriveParameterService1
    {
        IParameterNameInfoCollection GetAllParameters(IPAddress ipaddress);
        IParameterNameInfoCollection GetParameterNameInfos(IPAddress ipaddress, List<long> tagList);
        IParameterValueInfoCollection GetParameterValueInfos(IPAddress ipaddress, List<long> tagList);
        /// <summary>
        /// The timestamped variants return the IParameterValueInfo1 form, whose ValidTag field
        /// flags unknown tags instead of failing the whole batch.
        /// </summary>
        IParameterValueInfoCollection GetParameterValueInfosWithTimeStamp(IPAddress ipaddress, List<long> tagList);
        IParameterValueInfo1 GetParameterValueInfoWithTimeStamp(IPAddress ipaddress, long tag);
    }

    public interface IDriveParameterService3 : IDriveParameterService2
    {
        /// <summary>
        /// Returns the Enum String value for embedded drivers where the parameter is stored as an 
        /// integer but the drives ini file translates it into a string for the user and despatch
        /// Retained for backward compatibility and internal use only. 
        /// In earlier versions of the WebServices Wrapper means parameter was stored internally
        /// in English and returned that way in getParameterValue & getParameterValueInfoInAlt etc
        /// Microcontroller now stores ini files in a language pack which is string dependant
        /// Retained in case using in an embedded system
        /// </summary>
        IParameterValueInfo GetEnumParameterValueInfoInEnglish(System.Net.IPAddress ipaddress, long tag);
        IParameterValueInfo1 GetEnmParameterValueInfoInEnglishWithTimeStamp(System.Net.IPAddress ipaddress, long tag);

        object GetEnumParameterValueInEnglish(System.Net.IPAddress ipaddress, long tag);

        /// <summary>
        /// The timestamp comes back through the out parameter so that the return type stays object,
        /// matching GetEnumParameterValueInEnglish.
        /// </summary>
        object GetEnumParameterValueInEnglishWithTimeStamp(System.Net.IPAddress ipaddress, long tag, out System.TimeSpan timeStamp);
    }
    public interface IDriveParameterService4 : IDriveParameterService3
    {
        /// <summary>
        /// Returns TRUE If the SD card is installed. 
        /// Always FALSE for drives without AFE front ends
        /// </summary>
        bool IsSDCardReady(IPAddress ipaddress);

        /// <summary>
        /// Returns if Sd card or internal flash has and archive present.
        /// </summary>
        void IsArchivePresent(IPAddress ipaddress, out bool sdCardArchive, out bool internalFlashArchive);

        /// <summary>
        /// Returns web server enabled parameter.
        /// </summary>
        bool IsWebServerEnabled(IPAddress ipaddress);
    }

    /// <summary>
    /// Same operations as the IP-based services, but keyed by a drive object, so the proxy can read
    /// the type and port from it and choose the route.
    /// </summary>
    public interface IDriveParameterServiceProxy
    {
        XmlDocument GetDriveMenus(ISimpleDriveInfo5 drive);
        IParameterNameInfo GetParameterNameInfo(ISimpleDriveInfo5 drive, long tag);
        IParameterNameInfoCollection GetParameterNameInfos(ISimpleDriveInfo5 drive, List<long> tagList);
        IParameterValueInfo GetParameterValueInfo(ISimpleDriveInfo5 drive, long tag);
        IParameterValueInfo GetEnumParameterValueInfoInEnglish(ISimpleDriveInfo5 drive, long tag);
        IParameterValueInfoCollection GetParameterValueInfos(ISimpleDriveInfo5 drive, List<long> tagList);
        void IsArchivePresent(ISimpleDriveInfo5 drive, out bool sdCardArchive, out bool internalFlashArchive);
        bool IsSDCardReady(ISimpleDriveInfo5 drive);
        bool IsWebServerEnabled(ISimpleDriveInfo5 drive);
        void SetParameterValue(ISimpleDriveInfo5 drive, long tag, string value);
        ///<summary>
        ///Gets the version specific scope tags.
        ///</summary>
        Dictionary<ParameterTagsEnum, long> GetScopeParameterTags(InverterType driveType);
    }
}
