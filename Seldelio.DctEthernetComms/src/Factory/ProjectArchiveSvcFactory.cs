/*
 * Hands out the communication services a client needs for drives: drive browser, firmware manager,
 * file browser and transfer, parameter services and scopes. Most Create methods build their object
 * on the first call and return the same cached instance afterwards. The matching Destroy method
 * disposes it and clears the field, so the next Create builds a new one. Scopes are not cached:
 * each CreateDriveScope call builds a new scope from the cached parameter service proxy, a new
 * sampling manager and channel manager, and a transport and protocol chosen by drive type. Dispose
 * runs the four Destroy methods.
 */
using System.Net;
using System.Text;
using Seldelio.DctEthernetComms.Common;
using Seldelio.DctEthernetComms.DCT;
using Seldelio.DctEthernetComms.FileTransfer;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.ParameterService;
using Seldelio.DctEthernetComms.Protocols.Messages;
using Seldelio.DctEthernetComms.Scope;

namespace Seldelio.DctEthernetComms.Factory
{
    public class ProjectArchiveSvcFactory : IProjectArchiveSvcFactory4, IProjectArchiveSvcFactory3, System.IDisposable
    {

        /// <summary>
        /// Each field caches the object its Create method returns until the matching Destroy method
        /// clears it. The two parameter-service fields have no Destroy method and last for the
        /// factory's lifetime.
        /// </summary>
        private IDriveBrowser driveBrowser;
        private IDriveFirmwareManager driveFirmwareManager;

        private IFileBrowser fileBrowser;
        private IFileTransfer fileTransfer;

        private IDriveParameterServiceProxy driveParameterServiceProxy;
        private IDriveParameterService driveParameterService;

        /// <summary>
        /// IfileTransfer implementation object
        /// </summary>
        /// <returns></returns>
        public IFileTransfer CreateFileTransfer()
        {
            if (fileTransfer == null)
            {
                fileTransfer = new HttpFileTransfer();
            }

            return fileTransfer;
        }

        /// <summary>
        /// IFileBrowser implementation object
        /// </summary>
        /// <returns></returns>
        public IFileBrowser CreateFileBrowser()
        {
            if (fileBrowser == null)
            {
                fileBrowser = new HttpFileBrowser();
            }

            return fileBrowser;
        }
        /// <summary>
        /// IDriveBrowser implementation object
        /// </summary>
        /// <returns></returns>
        public IDriveBrowser CreateDriveBrowser()
        {
            if (driveBrowser == null)
            {
                driveBrowser = new DriveBrowser();
            }

            return driveBrowser;
        }

        public IDriveFirmwareManager CreateDriveFirmwareManager()
        {
            if (driveFirmwareManager == null)
            {
                string firmwareFolder = GetFirmwareFolder();
                // The folder is fixed by GetFirmwareFolder, and the manager scans it once, in its
                // constructor.
                driveFirmwareManager = new DriveFirmwareManager(firmwareFolder);
            }
            return driveFirmwareManager;
        }

        public IDriveParameterServiceProxy CreateDriveParameterServiceProxy()

        {
            if (driveParameterServiceProxy == null)
            {
                // One proxy is shared by every scope, sampling manager and channel manager this
                // factory creates.
                driveParameterServiceProxy = new DriveParameterServiceProxy();
            }
            return driveParameterServiceProxy;
        }

        /// <summary>
        /// IDriveParameterService implementation object, keyed by the drive's IP address
        /// </summary>
        /// <returns></returns>
        public IDriveParameterService CreateDriveParameterService()
        {
            if (driveParameterService == null)
            {
                // The concrete type is DriveParameterServiceAC10, whatever drive is later
                // addressed.
                driveParameterService = new DriveParameterServiceAC10();
            }
            return driveParameterService;
        }

        /// <summary>
        /// Scope 0 of the drive last chosen, Global.TheDriveInfo.
        /// </summary>
        public IDriveScope CreateDriveScope()
        {
            return CreateDriveScope(0, Global.TheDriveInfo);
        }

        /// <summary>
        /// Only the name and address are known, so the drive is described by a reply that carries
        /// no more than them and gives the drive type as UNKNOWN, which gets the HTTP transport.
        /// </summary>
        public IDriveScope CreateDriveScope(uint scopeId, string parentDriveName, IPAddress parentDriveIpAddress)
        {
            // The buffer has the length ResponseMessage uses. It is zero apart from the ASCII
            // signature written at offset 0 and the type byte at offset 7.
            byte[] reply = new byte[ResponseMessage.Length];
            Encoding.ASCII.GetBytes(ResponseMessage.Signature).CopyTo(reply, 0);
            reply[7] = (byte)InverterType.UNKNOWN;
            ISimpleDriveInfo5 drive = new SimpleDriveInfo(new ResponseMessage(reply), IPAddress.Any, IPAddress.Any, string.Empty);
            // Name and address are set on the new object after construction.
            drive.DriveName = parentDriveName;
            drive.IpAddress = parentDriveIpAddress;
            return CreateDriveScope(scopeId, drive);
        }

        public IDriveScope CreateDriveScope(uint scopeId, ISimpleDriveInfo5 drive)
        {
            var driveParameterServiceProxy = CreateDriveParameterServiceProxy();
            // The as cast yields null if the returned manager does not implement
            // IScopeSamplingAndTriggerManager1, and that null is passed on to DriveScope.
            var samplingManager = CreateScopeSamplingManager(drive) as IScopeSamplingAndTriggerManager1;
            // The channel manager is built per call but shares the cached proxy.
            var channelManager = new ScopeChannelManager(driveParameterServiceProxy, drive);
            ITransport transport = null;
            IScopeProtocol protocol = null;
            // AC30 and T21X drives get a WebSocket transport. Every other type, including UNKNOWN,
            // gets the HTTP transport.
            switch (drive.DriveType)
            {
                case InverterType.AC30:
                case InverterType.T21X:
                    transport = new Protocols.Transport.WebSocketTransport();
                    protocol = new Protocols.Http.ScopeProtocolWebSocket(transport, driveParameterServiceProxy);
                    break;

                default:
                    transport = new Protocols.Transport.HttpTransport();
                    protocol = new Protocols.Http.ScopeProtocolHttp(transport, driveParameterServiceProxy);
                    break;
            }

            var driveScope = new DriveScope(
                scopeId: scopeId,
                drive: drive,
                parameterSvc: driveParameterServiceProxy,
                scopeSamplingManager: samplingManager,
                scopeChannelManager: channelManager,
                scopeProtocol: protocol
            );
            return driveScope;
        }

        public IMultiDriveScope CreateMultiDriveScope()
        {
            // Passes this factory itself, rather than ready-made scopes, so the multi-drive scope
            // can use these Create methods.
            return new MultiDriveScope(this);
        }

        public IScopeSamplingAndTriggerManager CreateScopeSamplingManager(ISimpleDriveInfo5 drive)
        {
            // A new sampling manager is made on every call, using the shared proxy.
            return new ScopeSamplingAndTriggerManager(drive, this.CreateDriveParameterServiceProxy());
        }
      
        public void DestroyDriveBrowser()
        {
            // Does nothing when no browser is cached. Afterwards, CreateDriveBrowser builds a new
            // DriveBrowser, which subscribes again to the UDP manager.
            if (driveBrowser != null)
            {
                driveBrowser.Dispose();
                driveBrowser = null;
            }
        }
     
        public void DestroyDriveFirmwareManager()
        {
            if (driveFirmwareManager != null)
            {
                // DriveFirmwareManager.Dispose releases nothing, so this mainly drops the cached
                // list. The next Create rescans the firmware folder.
                driveFirmwareManager.Dispose();
                driveFirmwareManager = null;
            }
        }
        /// <summary>
        /// Destroy IFileBrowser object 
        /// </summary>
        public void DestroyFileBrowser()
        {
            if (this.fileBrowser != null)
            {
                fileBrowser.Dispose();
                fileBrowser = null;
            }
        }
        /// <summary>
        /// Destroy IFileTransfer object 
        /// </summary>
        public void DestroyFileTransfer()
        {
            if (this.fileTransfer != null)
            {
                fileTransfer.Dispose();
                fileTransfer = null;
            }
        }
        private string GetFirmwareFolder()
        {
            // A fixed absolute path that is not read from configuration. A missing folder leaves
            // the firmware list empty.
            return @"C:\Program Files (x86)\Seldelio Fennotor Manufacturing Ltd\PDQ\3S CoDeSys\QuickTool\AC30Firmware";
        }

        public void Dispose()
        {
            // Disposes the cached browser first, which also disposes the UDP manager it uses. The
            // parameter service and proxy are not disposed here.
            DestroyDriveBrowser();
            DestroyDriveFirmwareManager();
            DestroyFileBrowser();
            DestroyFileTransfer();
        }
    }
}
