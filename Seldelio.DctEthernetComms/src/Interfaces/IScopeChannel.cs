/*
 * Scope channel contracts, each version building on the last. The base has an index, a channel
 * number, a parameter tag, a name and a display colour. Version 1 adds units and a ChannelChanged
 * event, and version 2 adds scaling, parameter type and line width. Version 3 adds UpdateChannel,
 * which sets all of these in one call, and a parent drive name.
 */
using System.Windows.Media;

namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface IScopeChannel
    {
        uint Index { get; set; }
        uint ChannelNo { get; }
        uint ParameterTag { get; set; }
        string Name { get; set; }        
        Color Color { get; set; }
    }

    public interface IScopeChannel1 : IScopeChannel
    {
        string Units { get; set; }       
        event System.EventHandler ChannelChanged; 
    }

    public interface IScopeChannel2 : IScopeChannel1
    {
        bool AutoScale { get; set; }
        double Max { get; set; }
        double Min { get; set; }
        string ParameterType { get; set; }
        uint LineWidth { get; set; }
    }

    public interface IScopeChannel3 : IScopeChannel2
    {
        void UpdateChannel(uint parameterTag, string name, string units,
            Color color, bool autoScale, double max, double min,
            string parameterType, uint lineWidth);
        string ParentDriveName { get; set; }
    }
}
