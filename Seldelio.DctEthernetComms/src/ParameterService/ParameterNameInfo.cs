using System.Collections.Generic;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.ParameterService
{
    /// <summary>
    /// One entry of a name-info reply (see ParameterNameInfoCollection). JavaScriptSerializer
    /// matches the keys to the properties without regard to case; keys with no property here
    /// (full_pno, min, max, dp, ...) are skipped.
    /// </summary>
    public class ParameterNameInfo : IParameterNameInfo1
    {
        public ParameterNameInfo()
        {
            this.ValidTag = true;
        }

        public long PNO { get; set; }

        /// <summary>
        /// The drive sends the tag number as simple_pno; it is kept in PNO.
        /// </summary>
        public long Simple_Pno
        {
            get { return this.PNO; }
            set { this.PNO = value; }
        }

        public string Name { get; set; }

        /// <summary>
        /// The reply's "enum" list: the texts of an enumerated parameter's choices in order of
        /// their numbers, empty for other types.
        /// </summary>
        public List<string> Enum { get; set; }

        public object Enums
        {
            get { return this.Enum; }
        }

        public List<string> EnumValues
        {
            get { return this.Enum; }
        }

        public string Units { get; set; }

        /// <summary>
        /// The drive's numeric type code as text, until DriveParameterServiceAC10 maps it to a name.
        /// </summary>
        public string Type { get; set; }

        public bool ValidTag { get; set; }
    }
}
