using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.Scope
{
    /// <summary>
    /// Keeps channel setups as files in User\AppData\Local\ACxxScope\ and saves and reads scope
    /// data files chosen in the standard save and open dialogs. Both kinds of file hold a
    /// ScopeDataSaveObjectList written by XmlSerializer: a setup file only its ScopeChannels, a
    /// data file also one ScopeDataSaveObject per channel, in channel order, whose xValues are the
    /// sample times in ticks of 100 ns and yValues the sample values (NaN marks a gap).
    /// </summary>
    public class SaveScopeManager : ISaveScopeDataManager1
    {
        static readonly string applDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ACxxScope";
        const string channelSetupExtension = ".channelsetup";
        const string scopeDataFilter = "Scope data (*.xml)|*.xml";

        private List<ISaveChannelSetup> savedChannelSetups = new List<ISaveChannelSetup>();
        private XmlSerializer serializer = new XmlSerializer(typeof(ScopeDataSaveObjectList));

        /// <summary>
        /// Filled by ReadChannelSetupFromFile.
        /// </summary>
        public IEnumerable<ISaveChannelSetup> SavedChannelSetups => savedChannelSetups;

        public ISaveChannelSetup SelectedSavedChannelSetup { get; set; }

        /// <summary>
        /// Reads every channel setup file in the folder into SavedChannelSetups.
        /// </summary>
        public void ReadChannelSetupFromFile()
        {
            savedChannelSetups.Clear();
            if (!Directory.Exists(applDataFolder)) return;
            foreach (string file in Directory.GetFiles(applDataFolder, "*" + channelSetupExtension))
            {
                var setup = new SaveChannelSetup { Name = Path.GetFileNameWithoutExtension(file) };
                setup.ScopeChannelList.AddRange(ReadFile(file).ScopeChannels);
                savedChannelSetups.Add(setup);
            }
        }

        /// <summary>
        /// Saves the channels under the given name; a setup of the same name is replaced.
        /// </summary>
        public void SaveChannelSetupToFile(IEnumerable<IScopeChannel> channels, string channelCollectionName)
        {
            Directory.CreateDirectory(applDataFolder);
            var list = new ScopeDataSaveObjectList();
            list.AddChannelSetup(channels);
            WriteFile(applDataFolder + "\\" + channelCollectionName + channelSetupExtension, list);
        }

        public void DeleteSelectedChannelSetup()
        {
            if (SelectedSavedChannelSetup == null) return;
            File.Delete(applDataFolder + "\\" + SelectedSavedChannelSetup.Name + channelSetupExtension);
            savedChannelSetups.Remove(SelectedSavedChannelSetup);
            SelectedSavedChannelSetup = null;
        }

        /// <summary>
        /// Asks for the file in the save dialog; nothing is written when it is cancelled.
        /// </summary>
        public void SaveScopeData(IEnumerable<IEnumerable<IChartDataObject>> scopeDataAllChannels, IEnumerable<IScopeChannel> scopeChannels)
        {
            var dialog = new SaveFileDialog { Filter = scopeDataFilter };
            if (dialog.ShowDialog() != true) return;
            var list = new ScopeDataSaveObjectList();
            list.AddChannelSetup(scopeChannels);
            foreach (var channelData in scopeDataAllChannels)
            {
                var saveObject = new ScopeDataSaveObject();
                foreach (var point in channelData)
                {
                    saveObject.xValues.Add(point.TimeStamp.Ticks);
                    saveObject.yValues.Add(point.Value);
                }
                list.Add(saveObject);
            }
            WriteFile(dialog.FileName, list);
        }

        /// <summary>
        /// The x lists hold TimeSpan and the y lists double, as the chart series do.
        /// </summary>
        public void SaveScopeData(IEnumerable<IList> xValues, IEnumerable<IList> yValues, IEnumerable<IScopeChannel> scopeChannels)
        {
            SaveScopeData(xValues.Zip(yValues, (x, y) => x.Cast<TimeSpan>().Zip(y.Cast<double>(),
                (time, value) => (IChartDataObject)new ChartDataObject { TimeStamp = time, Value = (float)value })), scopeChannels);
        }

        /// <summary>
        /// Asks for the file in the open dialog; when it is cancelled the channels and data are
        /// empty and so is the file name.
        /// </summary>
        public IEnumerable<IScopeChannel2> ReadScopeDataFromFile(out IEnumerable<IEnumerable<IChartDataObject>> scopeDataAllChannels, out string scopeDataFileName)
        {
            var list = new ScopeDataSaveObjectList();
            scopeDataFileName = string.Empty;
            var dialog = new OpenFileDialog { Filter = scopeDataFilter };
            if (dialog.ShowDialog() == true)
            {
                list = ReadFile(dialog.FileName);
                scopeDataFileName = dialog.FileName;
            }
            scopeDataAllChannels = list.ScopeDataList.Select(d => d.xValues.Zip(d.yValues,
                (x, y) => (IChartDataObject)new ChartDataObject { TimeStamp = TimeSpan.FromTicks(x), Value = y }).ToList()).ToList();
            return list.ScopeChannels;
        }

        private void WriteFile(string fileName, ScopeDataSaveObjectList list)
        {
            using (var stream = File.Create(fileName))
            {
                serializer.Serialize(stream, list);
            }
        }

        private ScopeDataSaveObjectList ReadFile(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                return (ScopeDataSaveObjectList)serializer.Deserialize(stream);
            }
        }
    }
}
