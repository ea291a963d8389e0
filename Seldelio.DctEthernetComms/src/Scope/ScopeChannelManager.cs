/*
 * Keeps a drive's scope channel list in step with the drive's channel-address parameters. The
 * constructor derives a block of seven consecutive address tags from the drive's tag table.
 * SetChannel and UpdateChannelSetup write a hexadecimal parameter tag into one slot of that block.
 * UpdateScopeChannelsFromDrive reads the whole block back and fills each channel's tag, name,
 * units and type from the parameter service. SetScopeChannelsToADDRESS_OSC writes to a separate
 * range based on the Channel tag and, per its summary, comes before the other scope parameters are
 * read.
 */
namespace Seldelio.DctEthernetComms.Scope
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;
    using Seldelio.DctEthernetComms.Interfaces;

    public class ScopeChannelManager : IScopeChannelManager
    {
        /// <summary>
        /// First of the seven channel-address tags; the channel at zero-based slot n is written at
        /// this value plus n.
        /// </summary>
        private long SCOPE_CHANNEL_ADDRESS_2;

        /// <summary>
        /// Scope tag table for this drive type, fetched once in the constructor; each lookup
        /// expects its key to be present, and a missing key throws KeyNotFoundException.
        /// </summary>
        private Dictionary<ParameterTagsEnum, long> tags;

        private List<long> channelAddressTags = new List<long>();

        private IDriveParameterServiceProxy parameterSvc;
        private ISimpleDriveInfo5 drive;

        public ScopeChannelManager(IDriveParameterServiceProxy parameterSvc, ISimpleDriveInfo5 drive)
        {
            this.parameterSvc = parameterSvc;
            this.drive = drive;
            this.tags = this.parameterSvc.GetScopeParameterTags(this.drive.DriveType);

            // The block starts one past ChannelAddress for the two AC15 types listed and two past
            // it otherwise; with ChannelAddress 1000, an AC15_AC20 drive uses tags 1001 to 1007
            // and other types use 1002 to 1008.
            if (this.drive.DriveType == InverterType.AC15_AC20
                 || this.drive.DriveType == InverterType.AC15_FR1)
            {
                SCOPE_CHANNEL_ADDRESS_2 = this.tags[ParameterTagsEnum.ChannelAddress] + 1;
            }
            else
            {
                SCOPE_CHANNEL_ADDRESS_2 = this.tags[ParameterTagsEnum.ChannelAddress] + 2;
            }

            // These seven consecutive tags are read together in one batch in
            // UpdateChannelParametersFromDrive.
            channelAddressTags.Add(SCOPE_CHANNEL_ADDRESS_2);
            channelAddressTags.Add(SCOPE_CHANNEL_ADDRESS_2 + 1);
            channelAddressTags.Add(SCOPE_CHANNEL_ADDRESS_2 + 2);
            channelAddressTags.Add(SCOPE_CHANNEL_ADDRESS_2 + 3);
            channelAddressTags.Add(SCOPE_CHANNEL_ADDRESS_2 + 4);
            channelAddressTags.Add(SCOPE_CHANNEL_ADDRESS_2 + 5);
            channelAddressTags.Add(SCOPE_CHANNEL_ADDRESS_2 + 6);
        }

        /// <summary>
        /// Colors are handed out by list position in UpdateScopeChannelsFromDrive; the list has
        /// sixteen entries, so a position of 16 or more throws ArgumentOutOfRangeException.
        /// </summary>
        private List<Color> channelColors = new List<Color>()
            {
                Colors.Red,
                Colors.Blue,
                Colors.Green,
                Colors.Purple,
                Colors.Brown,
                Colors.Orange,
                Colors.Violet,
                Colors.Pink,
                Colors.Red,
                Colors.Blue,
                Colors.Green,
                Colors.Purple,
                Colors.Brown,
                Colors.Turquoise,
                Colors.Orange,
                Colors.Pink
            };

        /// <summary>
        /// Sets the the scope channels asddress part to Address_OSC.
        /// This should be done as one of the first things in the scope sequence,
        /// as the response of the next scope parameters depends on this value already been set.
        /// </summary>
        public void SetScopeChannelsToADDRESS_OSC()
        {
            // Channel+1 gets "0" and Channel+2 through Channel+8 get "62", sent one call each in
            // rising tag order.
            SetParameterValue(this.drive, this.tags[ParameterTagsEnum.Channel] + 1, "0");

            SetParameterValue(this.drive, this.tags[ParameterTagsEnum.Channel] + 2, "62");

            SetParameterValue(this.drive, this.tags[ParameterTagsEnum.Channel] + 3, "62");
            SetParameterValue(this.drive, this.tags[ParameterTagsEnum.Channel] + 4, "62");
            SetParameterValue(this.drive, this.tags[ParameterTagsEnum.Channel] + 5, "62");
            SetParameterValue(this.drive, this.tags[ParameterTagsEnum.Channel] + 6, "62");
            SetParameterValue(this.drive, this.tags[ParameterTagsEnum.Channel] + 7, "62");
            SetParameterValue(this.drive, this.tags[ParameterTagsEnum.Channel] + 8, "62");
        }

        public IScopeChannel SetChannel(IEnumerable<IScopeChannel> scopeChannels, uint channelNo, long parameterTag)
        {
            // channelNo is one-based, so channel 1 writes to slot 0 of the address block; the tag
            // goes out as uppercase hex, so 300 becomes "12C".
            var channelTagsIndex = (int)channelNo - 1;
            this.SetParameterValue(this.drive, this.SCOPE_CHANNEL_ADDRESS_2 + channelTagsIndex, parameterTag.ToString("X"));

            // The channel is looked up by ChannelNo and must implement IScopeChannel3; the
            // read-back below uses its Index rather than channelNo.
            var channel = scopeChannels.Where(c => c.ChannelNo == channelNo).FirstOrDefault() as IScopeChannel3;

            // The slot is read back and parsed as hexadecimal, so the channel takes whatever tag
            // the drive actually holds.
            var newParameterTag = Convert.ToUInt32(this.GetParameterValue(this.drive, this.SCOPE_CHANNEL_ADDRESS_2 + channel.Index), 16);

            // Passing true lets percentage parameters get a fixed -110 to 110 range instead of
            // autoscaling.
            this.SetNameUnitsAndType(this.drive, channel, newParameterTag, autoSetMinMaxForPercentageParameters: true);

            return channel;
        }

        public List<IScopeChannel> UpdateScopeChannelsFromDrive(List<IScopeChannel> scopeChannels, uint newChannelCount)
        {
            var currentCount = scopeChannels.Count;
            int newChannelCountAsInt = (int)newChannelCount;

            // Surplus channels are dropped from the end, so the kept ones retain their positions
            // and settings.
            while (currentCount > newChannelCountAsInt)
            {
                scopeChannels.RemoveAt(scopeChannels.Count - 1);
                currentCount = scopeChannels.Count;
            }

            // New channels get an Index equal to their list position and the color at that
            // position; growing from 2 to 4 channels adds indexes 2 and 3, colored Green and
            // Purple.
            for (int i = currentCount; i < newChannelCountAsInt; i++)
            {
                var channel = new ScopeChannel();

                channel.ParentDriveName = this.drive.DriveName;

                channel.Index = (uint)(i);
                channel.Color = this.channelColors[i];

                scopeChannels.Add(channel);
            }

            // Every element must implement IScopeChannel3, or enumerating the cast throws
            // InvalidCastException.
            UpdateChannelParametersFromDrive(scopeChannels.Cast<IScopeChannel3>());

            return scopeChannels;
        }

        private void UpdateChannelParametersFromDrive(IEnumerable<IScopeChannel3> scopeChannels)
        {
            // One batch read of all seven address tags; each returned value is a hexadecimal
            // parameter tag.
            var scopeChannelTags = this.parameterSvc.GetParameterValueInfos(this.drive, this.channelAddressTags);

            var tagsAsLongs = new List<long>();

            foreach (var channel in scopeChannels)
            {
                // Results are picked by the channel's Index, so Index must be below the number of
                // returned entries.
                channel.ParameterTag = Convert.ToUInt32(scopeChannelTags.ParameterList[(int)channel.Index].Value, 16);
                tagsAsLongs.Add(channel.ParameterTag);
            }

            // Names are fetched in one batch for the tags in enumeration order and then picked by
            // Index, which matches list position when the channels were built by
            // UpdateScopeChannelsFromDrive.
            var channelNameUnit = this.parameterSvc.GetParameterNameInfos(this.drive, tagsAsLongs);

            foreach (var channel in scopeChannels)
            {
                // A failure for one channel is swallowed and leaves that channel's previous name,
                // units and type in place, so the remaining channels still update.
                try
                {
                    channel.Name = channelNameUnit.ParameterList[(int)channel.Index].Name;
                    channel.Units = channelNameUnit.ParameterList[(int)channel.Index].Units;
                    channel.ParameterType = channelNameUnit.ParameterList[(int)channel.Index].Type;
                }
                catch
                {
                }
            }
        }

        private string GetParameterValue(ISimpleDriveInfo5 driveInfo, long tag)
        {
            var value = this.parameterSvc.GetParameterValueInfo(driveInfo, tag);
            return value.Value;
        }

        private void SetParameterValue(ISimpleDriveInfo5 driveInfo, long tag, object value)
        {
            // A null value is skipped silently; anything else is sent as its ToString text.
            if (value != null)
            {
                this.parameterSvc.SetParameterValue(driveInfo, tag, value.ToString());
            }
        }

        private void SetNameUnitsAndType(ISimpleDriveInfo5 driveInfo, IScopeChannel3 channel, uint parameterTag, bool autoSetMinMaxForPercentageParameters = false)
        {
            var nameAndUnit = this.parameterSvc.GetParameterNameInfo(driveInfo, parameterTag);

            // By default the channel autoscales and keeps its current min and max; only a "%" unit
            // with the flag set switches to the fixed -110 to 110 range with autoscale off.
            bool autoScale = true;
            double min = channel.Min;
            double max = channel.Max;

            if (autoSetMinMaxForPercentageParameters)
            {
                if (nameAndUnit.Units == "%")
                {
                    autoScale = false;
                    min = -110;
                    max = 110;
                }
            }

            // Color and line width are passed through unchanged.
            channel.UpdateChannel(parameterTag, nameAndUnit.Name, nameAndUnit.Units, channel.Color, autoScale, max, min, nameAndUnit.Type, channel.LineWidth);
        }

        public void UpdateChannelSetup(IEnumerable<IScopeChannel> currentScopeChannels, IEnumerable<IScopeChannel> newScopeChannels)
        {
            foreach (IScopeChannel3 channel in newScopeChannels)
            {
                // The current channel is matched by the new channel's Index as a list position,
                // while the drive slot comes from its one-based ChannelNo.
                var currentChannel = (IScopeChannel3)currentScopeChannels.ElementAt((int)channel.Index);

                // The drive is written before the local channel is updated, so a failing write
                // leaves the local channel untouched.
                this.SetParameterValue(this.drive, this.SCOPE_CHANNEL_ADDRESS_2 + (channel.ChannelNo - 1L), (channel.ParameterTag.ToString("X")));

                currentChannel.UpdateChannel(channel.ParameterTag, channel.Name, channel.Units, channel.Color, channel.AutoScale, channel.Max, channel.Min, channel.ParameterType, channel.LineWidth);
            }
        }
    }
}
