namespace Seldelio.DctEthernetComms.ParameterService
{
    /// <summary>
    /// A parameter entry of a menus.json menu: its name, tag number and numeric type code (the
    /// codes of DriveParameterServiceAC10's type table).
    /// </summary>
    public class Parameter
    {
        public string name { get; set; }
        public long pno { get; set; }
        public int type { get; set; }
    }
}
