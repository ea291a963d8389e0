using System.Collections.Generic;
using System.Linq;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.ParameterService
{
    /// <summary>
    /// A reply of get_params.json to name-info requests (tag + 20000), read with
    /// JavaScriptSerializer. It holds one entry per nK asked for, in the order of K:
    /// {"parameters":[{"name":"Ramp Up Time","type":0,"simple_pno":17,"default":10,"units":"s","enum":[]}]}
    /// type is the drive's numeric type code; enum lists the choices of an ENUM parameter. The
    /// drive answers a tag it does not know with {"validtag":false} in that place.
    /// </summary>
    public class ParameterNameInfoCollection : IParameterNameInfoCollection
    {
        private List<IParameterNameInfo1> parameterList = new List<IParameterNameInfo1>();

        /// <summary>
        /// The reply's "parameters" list; the same entries as ParameterList.
        /// </summary>
        public List<ParameterNameInfo> Parameters
        {
            get { return this.parameterList.Cast<ParameterNameInfo>().ToList(); }
            set { this.parameterList = value.Cast<IParameterNameInfo1>().ToList(); }
        }

        public List<IParameterNameInfo1> ParameterList
        {
            get { return this.parameterList; }
        }

        public IParameterNameInfo1 GetParameter(long tag)
        {
            return this.parameterList.FirstOrDefault(p => p.PNO == tag);
        }

        public void AddParameters(List<IParameterNameInfo1> parameters)
        {
            this.parameterList.AddRange(parameters);
        }

        /// <summary>
        /// The entry given for a tag that could not be read: its ValidTag is false.
        /// </summary>
        public static IParameterNameInfo1 GetInvalidParameter(long tag)
        {
            return new ParameterNameInfo() { PNO = tag, ValidTag = false };
        }
    }
}
