using System;
using System.Collections.Generic;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.Scope
{
    /// <summary>
    /// A channel setup read from its file; Name is the file name without its extension.
    /// </summary>
    public class SaveChannelSetup : ISaveChannelSetup
    {
        public Guid Id { get; } = Guid.NewGuid();

        public string Name { get; set; }

        public List<IScopeChannel2> ScopeChannelList { get; } = new List<IScopeChannel2>();
    }
}
