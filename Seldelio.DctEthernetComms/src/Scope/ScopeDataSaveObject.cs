/*
 * Serializable containers for saved scope captures: the list object pairs the channel setup with a
 * sequence of sample sets, and each sample set holds parallel x and y value lists.
 */
namespace Seldelio.DctEthernetComms.Scope
{
    using System.Collections.Generic;
    using Seldelio.DctEthernetComms.Interfaces;

    [System.Serializable]
    public class ScopeDataSaveObjectList
    {
       public List<ScopeChannel> ScopeChannels { get; set; }

       public List<ScopeDataSaveObject> ScopeDataList { get; set; }

       public ScopeDataSaveObjectList()
       {
           ScopeDataList = new List<ScopeDataSaveObject>();
           ScopeChannels = new List<ScopeChannel>();
       }

       public void Add(ScopeDataSaveObject chartDataSaveObject)
       {
           ScopeDataList.Add(chartDataSaveObject);
       }

       public void AddChannelSetup(IEnumerable<IScopeChannel> scopeChannels)
       {
           foreach (var scopeChannel in scopeChannels)
           {
               // Each channel must be the concrete ScopeChannel type; any other implementation
               // throws InvalidCastException here.
               ScopeChannels.Add((ScopeChannel)scopeChannel);
           }
       }

       /// <summary>
       /// Only the sample sets are removed; the stored channel setup stays.
       /// </summary>
       public void Clear()
       {
           ScopeDataList.Clear();
       }
    }

    [System.Serializable]
    public class ScopeDataSaveObject
    {
        public List<long> xValues { get; set; }

        /// <summary>
        /// The y values are nullable, so a sample can be stored without a value.
        /// </summary>
        public List<float?> yValues { get; set; }

        public ScopeDataSaveObject()
        {
            xValues = new List<long>();
            yValues = new List<float?>();
        }
    }
}
