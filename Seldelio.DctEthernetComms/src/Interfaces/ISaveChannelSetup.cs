/*
 * A named saved list of scope channel settings, identified by a Guid.
 */
using System;
using System.Collections.Generic;


namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface ISaveChannelSetup
    {
        Guid Id { get; }
        string Name { get; set; }
        List<IScopeChannel2> ScopeChannelList { get; }
    }
}
