using System.Collections.Generic;

namespace Seldelio.DctEthernetComms.ParameterService
{
    /// <summary>
    /// One level of the drive's menu tree as menus.json gives it (read with Json.NET): the root
    /// object and every submenu have the same shape,
    /// {"name":"Setup","menu":[ ...submenus... ],"parameters":[{"name":"Ramp Up Time","pno":17,"type":0}]},
    /// and either list may be missing. The root usually has no name.
    /// </summary>
    public class Menu
    {
        public List<Menu> menu { get; set; }
        public string name { get; set; }
        public List<Parameter> parameters { get; set; }
    }
}
