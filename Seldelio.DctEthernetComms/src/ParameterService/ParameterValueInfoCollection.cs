using System.Collections.Generic;
using System.Linq;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.ParameterService
{
    /// <summary>
    /// A reply of get_params.json to value requests, read with JavaScriptSerializer. It holds one
    /// entry per nK asked for, in the order of K:
    /// {"parameters":[{"value":"50.000000"},{"value":"FULL","eng":"FULL"},{"validtag":false}]}
    /// n = tag asks for the value alone; n = tag + 10000 also gets "timestamp", the drive's time in
    /// ms. value is the drive's text of the value (an ENUM's choice in the drive's language, a BOOL
    /// as 0 or 1, a REAL with six decimals, BYTE, WORD and DWORD in hex); an ENUM also sends its
    /// English text as eng. A tag the drive does not know gives {"validtag":false} in its place.
    /// </summary>
    public class ParameterValueInfoCollection : IParameterValueInfoCollection
    {
        private List<IParameterValueInfo1> parameterList = new List<IParameterValueInfo1>();

        /// <summary>
        /// The reply's "parameters" list; the same entries as ParameterList.
        /// </summary>
        public List<ParameterValueInfo> Parameters
        {
            get { return this.parameterList.Cast<ParameterValueInfo>().ToList(); }
            set { this.parameterList = value.Cast<IParameterValueInfo1>().ToList(); }
        }

        public List<IParameterValueInfo1> ParameterList
        {
            get { return this.parameterList; }
        }

        public IParameterValueInfo1 GetParameter(long tag)
        {
            return this.parameterList.FirstOrDefault(p => p.PNO == tag);
        }

        public void AddParameters(List<IParameterValueInfo1> parameters)
        {
            this.parameterList.AddRange(parameters);
        }

        /// <summary>
        /// The entry given for a tag that could not be read: its ValidTag is false.
        /// </summary>
        public static IParameterValueInfo2 GetInvalidParameter(long tag)
        {
            return new ParameterValueInfo() { PNO = tag, ValidTag = false };
        }
    }
}
