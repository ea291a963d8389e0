using System.Collections.Generic;

namespace Seldelio.DctEthernetComms.Interfaces
{
    /// <summary>
    /// Stores channel setups and scope data files; SelectedSavedChannelSetup is the target of the
    /// delete.
    /// </summary>
    public interface ISaveScopeDataManager
    {
        IEnumerable<ISaveChannelSetup> SavedChannelSetups { get; }
        ISaveChannelSetup SelectedSavedChannelSetup { get; set; }

        void ReadChannelSetupFromFile();

        void SaveChannelSetupToFile(IEnumerable<IScopeChannel> channels, string channelCollectionName);

        /// <summary>
        /// Deletes the selected channel setup.
        /// </summary>
        void DeleteSelectedChannelSetup();

        /// <summary>
        /// Saves the scope data file.
        /// </summary>
        void SaveScopeData(IEnumerable<IEnumerable<IChartDataObject>> scopeDataAllChannels, IEnumerable<IScopeChannel> scopeChannels);

        /// <summary>
        /// Reads the scope data from file.
        /// </summary>
        /// <param name="scopeDataFileName">Scope data file name.</param>
        /// <returns>An enumerable of </returns>
        IEnumerable<IScopeChannel2> ReadScopeDataFromFile(out IEnumerable<IEnumerable<IChartDataObject>> scopeDataAllChannels, out string scopeDataFileName);
    }

    public interface ISaveScopeDataManager1 : ISaveScopeDataManager
    {
        /// <summary>
        /// Overload that takes chart x and y lists paired per channel.
        /// </summary>
        void SaveScopeData(IEnumerable<System.Collections.IList> xValues, IEnumerable<System.Collections.IList> yValues, IEnumerable<IScopeChannel> scopeChannels);
    }
}
