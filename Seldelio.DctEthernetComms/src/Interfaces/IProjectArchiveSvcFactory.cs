/*
 * Factory contracts that build the library's service objects: file transfer, file browser, drive
 * browser, parameter service and scope. Each numbered version inherits the previous one and adds
 * creators, such as scopes bound to a drive, a multi-drive scope, a firmware manager and a
 * parameter-service proxy, plus DestroyDriveBrowser.
 */
using System.Net;

namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface IProjectArchiveSvcFactory
    {
        IFileTransfer CreateFileTransfer();
        IFileBrowser CreateFileBrowser();
        IDriveBrowser CreateDriveBrowser();
        IDriveParameterService CreateDriveParameterService();
        IDriveScope CreateDriveScope();
    }

    public interface IProjectArchiveSvcFactory1 : IProjectArchiveSvcFactory
    {
        IDriveScope CreateDriveScope(uint scopeId, string parentDriveName, IPAddress parentDriveIpAddress);
        IMultiDriveScope CreateMultiDriveScope();
    }

    public interface IProjectArchiveSvcFactory2 : IProjectArchiveSvcFactory1
    {
        IDriveFirmwareManager CreateDriveFirmwareManager();
    }

    public interface IProjectArchiveSvcFactory3 : IProjectArchiveSvcFactory2
    {
        void DestroyDriveBrowser();
    }

    public interface IProjectArchiveSvcFactory4 : IProjectArchiveSvcFactory3
    {
        IDriveParameterServiceProxy CreateDriveParameterServiceProxy();
        IDriveScope CreateDriveScope(uint scopeId, ISimpleDriveInfo5 drive);
    }
}
