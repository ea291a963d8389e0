using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Xml;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Properties;

namespace Seldelio.DctEthernetComms.Scope

{
    public class MultiDriveScope : IMultiDriveScope3
    {
        #region Ethernet Scope
        public event EventHandler DataCaptured;

        public ObservableCollection<IScopeChannel> ChannelCollection { get { return channelCollection; } } //Used for the ScopeChart

        public bool IsPTPLocked
        {
            get
            {
                try
                {
                    // All drives must report a PTP lock; with no scopes this returns true, and any
                    // exception while reading reports false.
                    foreach (IDriveScope1 ds in scopes.Values) if (!ds.IsPTPLocked) return false;
                    return true;
                }
                catch { }
                return false;
            }
        }

        public ISaveScopeDataManager SaveScopeDataManager
        {
            get
            {
                if (saveScopeDataManager == null)
                {
                    saveScopeDataManager = new SaveScopeManager();
                }
                return saveScopeDataManager;
            }
        }

        /// <summary>
        /// Keyed by the drive IP address as text, so each drive can have only one scope.
        /// </summary>
        public Dictionary<string, IDriveScope1> Scopes { get { return scopes; } }

        public bool ScopeCapturing { get; private set; }

        public event EventHandler ScopeChannelsChanged;
        public event EventHandler ScopeCaptureStopped;

        private Dictionary<string, IDriveScope1> scopes = new Dictionary<string, IDriveScope1>();
        private ObservableCollection<IScopeChannel> channelCollection = new ObservableCollection<IScopeChannel>();
        private Dictionary<uint, Int32> channelIndexStart = new Dictionary<uint, int>();

        private List<Thread> threads = new List<Thread>();
        private uint lastScopeId = 0;

        private IProjectArchiveSvcFactory4 projectArchiveSvcFactoryProvider;
        private SaveScopeManager saveScopeDataManager;
        private IEnumerable<IEnumerable<IChartDataObject>> scopeDataAllChannels = null;

        public MultiDriveScope(IProjectArchiveSvcFactory4 projectArchiveSvcFactoryProvider)
        {
            this.projectArchiveSvcFactoryProvider = projectArchiveSvcFactoryProvider;
        }

        /// <summary>
        /// Add a drive scope to the MultiDriveScope
        /// </summary>
        public IDriveScope1 AddScope(ISimpleDriveInfo1 drive)
        {

            if (drive != null)
            {
                if (!scopes.ContainsKey(drive.IpAddress.ToString()))
                {
                    // The id is taken before it is incremented, giving ids 0, 1, 2... in order of
                    // adding; it returns to 0 only when all scopes are removed.
                    IDriveScope1 scope = (projectArchiveSvcFactoryProvider.CreateDriveScope(lastScopeId, drive as ISimpleDriveInfo5) as IDriveScope1);
                    scope.DataCaptured += DriveScope_DataCaptured;
                    scope.ScopeChannelsChanged += DriveScope_ScopeChannelsChanged;
                    scope.ScopeCaptureStopped += DriveScope_ScopeCaptureStopped;
                    scopes.Add(scope.ParentDriveIpAddress.ToString(), scope);
                    // Rebuilds the combined list now because the scope raised its first channel
                    // change before these handlers were hooked.
                    InitializeChannels();
                    ++lastScopeId;
                    return scope;
                }
            }
            // Null for a null drive or for a drive whose address already has a scope.
            return null;
        }

        public IEnumerable<IEnumerable<IChartDataObject>> ReadScopeDataFromFile(out string scopeDataFileName)
        {
            // The loaded data is kept in a field as well as returned.
            var scopeChannels = SaveScopeDataManager.ReadScopeDataFromFile(out scopeDataAllChannels, out scopeDataFileName);

            UpdateChannelSetup(scopeChannels.ToList());
            return scopeDataAllChannels;
        }

        //updates the ChannelCollection and ScopeChannelsChanged fromk a list of scope channels.  If used on a multidrive scope data channels are stored with an absolute index e.g 5, 9, 22...
        private void UpdateChannelSetup(List<IScopeChannel2> scopeChannels)
        {
            ChannelCollection.Clear();
            uint channelIndex = 0;
            foreach (IScopeChannel2 scopeChannel in scopeChannels)
            {
                // Channels are renumbered from 0 across the whole loaded list, unlike
                // InitializeChannels, which restarts at 0 for each drive.
                scopeChannel.Index = channelIndex;
                ChannelCollection.Add(scopeChannel);
                ++channelIndex;
            }
            ScopeChannelsChanged?.Invoke(this, new EventArgs());
        }

        public void SaveScopeDataToFile()
        {
        }

        public void SaveScopeDataToFile(IEnumerable<IList> xValues, IEnumerable<IList> yValues)
        {
            ((ISaveScopeDataManager1)SaveScopeDataManager).SaveScopeData(xValues, yValues, ChannelCollection.ToList());
        }

        static readonly string applDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ACxxScope";
        static readonly string specialVarXmlFile = applDataFolder + "\\SpecialScopeVariables.xml";
        static readonly string specialVarXmlFileAC15AC20 = applDataFolder + "\\SpecialScopeVariablesAC15AC20.xml";

        /// <summary>Create SpecialScopeVariables.xml file in User\AppData\Local\ACxxScope\ </summary>
        public void CreateSpecialScopeVariablesFile()
        {
            //Technically this file could actually be used on any drives but in particular on Ac15 and AC20 drives it is to be sent to the dev team

            if (!System.IO.Directory.Exists(applDataFolder)) System.IO.Directory.CreateDirectory(applDataFolder);
            #region SpecialScopeVariables.xml
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Resources.SpecialScopeVariables);
            // Each file is written only when absent; an existing file is never overwritten and an
            // error box is shown instead.
            string mess = string.Format("Could not create {1}{0} Because file exists already !", System.Environment.NewLine, specialVarXmlFile);
            if (System.IO.File.Exists(specialVarXmlFile)) MessageBox.Show(mess, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            else
            {
                doc.Save(specialVarXmlFile);
                MessageBox.Show(specialVarXmlFile, "File created", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            #endregion

            #region SpecialScopeVariablesAC15AC20.xml
            if (System.IO.File.Exists(specialVarXmlFileAC15AC20))
            {
                mess = string.Format("Could not create {1}{0} Because file exists already !", System.Environment.NewLine, specialVarXmlFileAC15AC20);
                MessageBox.Show(mess, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                doc = new XmlDocument();
                doc.LoadXml(Resources.SpecialScopeVariablesAC15AC20);
                doc.Save(specialVarXmlFileAC15AC20);
                MessageBox.Show(specialVarXmlFileAC15AC20, "File created", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            #endregion
        }

        /// <summary>
        /// Event that gets fired when the channels on a driveScope change.
        /// Updates the ChannelCollection with channel infor from each of the multiDrive scopes
        /// </summary>
        private void DriveScope_ScopeChannelsChanged(object sender, EventArgs e)
        {
            InitializeChannels();
        }
        //initializes the ChannelCollection from the map of ChannelCollections from each of the scopes and calls ScopeCHannelsChanged.  This will make the ScopeChart update y scales and legends
        private void InitializeChannels()
        {
            ChannelCollection.Clear();
            // Indexes restart at 0 for each drive, so channels of different drives can share an
            // index; they are told apart by their scope.
            foreach (IDriveScope4 driveScope in scopes.Values)
            {
                uint channelIndex = 0;
                foreach (IScopeChannel scopeChannel in driveScope.CurrentScopeChannels)
                {
                    scopeChannel.Index = channelIndex;
                    ChannelCollection.Add(scopeChannel);
                    ++channelIndex;
                }
            }
            if (ScopeChannelsChanged != null) ScopeChannelsChanged(this, new EventArgs());
        }

        /// <summary>
        /// used when all scopes are running and passes on the event (but not clear what happens when a scope no longer exists and one remains.)
        /// </summary>
        private void DriveScope_DataCaptured(object sender, EventArgs e)
        {
            // Passes the drive scope as sender so listeners can tell which drive's data arrived.
            if (DataCaptured != null) DataCaptured(sender, e);
        }

        /// <summary>
        /// Remove a scope from the MultiDriveScope
        /// </summary>
        public void RemoveScope(IDriveScope1 driveScope)
        {
            RemoveScope(driveScope.ParentDriveIpAddress);
        }

        public void RemoveScope(ISimpleDriveInfo1 drive)
        {
            RemoveScope(drive.IpAddress);
        }

        private void RemoveScope(IPAddress ipAddress)
        {
            if (scopes.ContainsKey(ipAddress.ToString()))
            {
                IDriveScope1 driveScope = scopes[ipAddress.ToString()];
                driveScope.DataCaptured -= this.DriveScope_DataCaptured;
                driveScope.ScopeCaptureStopped -= this.DriveScope_ScopeCaptureStopped;
                driveScope.ScopeChannelsChanged -= this.DriveScope_ScopeChannelsChanged;

                // Events are unhooked before removal and disposal so the disposed scope cannot
                // call back into the collection.
                scopes.Remove(ipAddress.ToString());
                driveScope.Dispose();
                InitializeChannels();
                if (scopes.Count == 0)
                {
                    lastScopeId = 0;
                }
            }
        }


        /// <summary>
        /// May need more work in particular if can't kill the thread if, for instance there's problems re-connecting to the drive and the port is still in use.
        /// </summary>
        private void DriveScope_ScopeCaptureStopped(object sender, EventArgs e)
        {
            // True when any scope is still capturing; threads are aborted only once every scope
            // has stopped.
            bool anyCapturing = false;
            foreach (IDriveScope1 driveScope in scopes.Values)
            {
                if (driveScope.ScopeCapturing)
                {
                    anyCapturing = true;
                    break;
                }
            }
            if (!anyCapturing) KillScopeThreads();
        }

        /// <summary>
        /// the multi scope creates a new thread for each of the drive scopes and then starts the capture within 
        /// </summary>
        public void StartCapture()
        {
            // One thread per drive so the protocol Start calls on each drive run at the same time
            // and do not wait on each other.
            ScopeCapturing = true;
            foreach (IDriveScope1 driveScope in scopes.Values)
            {
                Thread scopeThread = new Thread(new ParameterizedThreadStart(StartCaptureAsync));
                threads.Add(scopeThread);
                scopeThread.Start(driveScope);
            }
        }

        //the threaded method to start the scope capture
        private void StartCaptureAsync(Object scope)
        {
            IDriveScope1 driveScope = scope as IDriveScope1;
            driveScope.StartCapture();
        }

        /// <summary>
        /// basically tell all the individual drive scopes to stop.
        /// </summary>
        public void StopCapture()
        {
            foreach (IDriveScope1 driveScope in scopes.Values)
            {
                driveScope.StopCapture();
            }
            // Threads are aborted even if a drive has not yet reported stopping.
            KillScopeThreads();
        }

        private void KillScopeThreads()
        {
            // ScopeCaptureStopped is raised here for the whole collection; it runs on whichever
            // thread called this method.
            ScopeCapturing = false;
            foreach (Thread thread in threads)
            {
                thread.Abort();
            }
            threads.Clear();
            if (ScopeCaptureStopped != null) ScopeCaptureStopped(this, new EventArgs());
        }

        /// <summary>
        /// ScopeCaptureStopped handlers stay hooked, and the scopes remain in the dictionary after
        /// disposal.
        /// </summary>
        public void Dispose()
        {
            foreach (IDriveScope1 driveScope in scopes.Values)
            {
                driveScope.DataCaptured -= this.DriveScope_DataCaptured;
                driveScope.ScopeChannelsChanged -= this.DriveScope_ScopeChannelsChanged;


                driveScope.Dispose();
            }
        }
        #endregion
    }
}
