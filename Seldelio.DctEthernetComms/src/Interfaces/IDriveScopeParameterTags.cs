/*
 * Maps each scope parameter role to the numeric drive tag that holds it.
 */
using System.Collections.Generic;
using System.Xml.Schema;

namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface IDriveScopeParameterTags
    {
        Dictionary<ParameterTagsEnum, long> ScopeParameterTags { get; }
    }
}
