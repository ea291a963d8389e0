using System.Collections.Generic;

namespace Seldelio.DctEthernetComms.Interfaces
{
    /// <summary>
    /// Maps scope channels to drive parameters and keeps them in step with the drive.
    /// </summary>
    public interface IScopeChannelManager
    {
        /// <summary>
        /// Sets the scope channel to the specified parameter tag. Scope 
        /// channels contain a parameter tag, a name, and an index for display and ease of use. 
        /// Method returns selected scope channel.
        /// 
        /// IF "empty is set, it reverts back to ADRESS_OSC  for the next signal initialisation
        /// </summary>
        /// <param name="channelNo">The channel number.</param>
        /// <param name="parameterTag">The parameter tag.</param>
        IScopeChannel SetChannel(IEnumerable<IScopeChannel> scopeChannels, uint channelNo, long parameterTag);

        /// <summary>
        /// The channel setup is set to the number of channels specified by scopeChannelCount.
        /// This should only be performed if we were not in scrolling mode and switch to a n
        /// on scrolling mode or increase the number of scope channels. If scrolling mode is being
        /// used, then the scope will ignore the parameters and continuously scroll the analogue signal iniitalisation
        /// buffer (default 16384 items) through the scope samples.
        /// </summary>
        void SetScopeChannelsToADDRESS_OSC();

        /// <summary>
        /// Updates the scope channels from drive.
        /// </summary>
        /// <param name="scopeChannels">The scope channels.</param>
        /// <param name="newChannelCount">The new channel count.</param>
        List<IScopeChannel> UpdateScopeChannelsFromDrive(List<IScopeChannel> scopeChannels, uint newChannelCount);

        /// <summary>
        /// Updates the channel setup with the latest settings from the drive (from the ini file). 
        /// </summary>
        void UpdateChannelSetup(IEnumerable<IScopeChannel> currentScopeChannels, IEnumerable<IScopeChannel> newScopeChannels);
    }    
}
