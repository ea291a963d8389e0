/*
 * Drive stand-in: the drive's parameters over HTTP on port 80 (see DriveStandIn.cs). It
 * answers get_params.json, parameters.cgi and menus.json in the formats written at the top of the
 * library's DriveParameterServiceAC10, ParameterValueInfoCollection, ParameterNameInfoCollection
 * and Menu. The parameter list, defaults and menu tree come from Parameters.xml, embedded in this
 * assembly; the values live here and every answer is built from them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace DriveStandIn
{
    public partial class DriveStandIn
    {
        private const int TypeReal = 0;
        private const int TypeEnum = 13;

        private readonly XElement menus = LoadParameters();
        private readonly Dictionary<long, XElement> parameters = new Dictionary<long, XElement>();
        private readonly Dictionary<long, string> values = new Dictionary<long, string>();
        private readonly Stopwatch clock = Stopwatch.StartNew();

        private static XElement LoadParameters()
        {
            using (Stream stream = typeof(DriveStandIn).Assembly.GetManifestResourceStream("DriveStandIn.Parameters.xml"))
            {
                return XElement.Load(stream);
            }
        }

        partial void StartParameters()
        {
            foreach (XElement parameter in this.menus.Descendants("parameter"))
            {
                long tag = (long)parameter.Attribute("pno");
                this.parameters[tag] = parameter;
                this.values[tag] = Normalize(parameter, (string)parameter.Attribute("default"));
            }
            this.httpHandlers.Add(this.AnswerParameters);
        }

        /// <summary>
        /// The value of a parameter as the drive keeps it (an ENUM's choice number, a REAL with six
        /// decimals, BYTE/WORD/DWORD in hex), worked out now for one that moves with time; null
        /// for an unknown tag.
        /// </summary>
        internal string GetValue(long tag)
        {
            XElement parameter;
            string value;
            lock (this.values)
            {
                if (!this.parameters.TryGetValue(tag, out parameter) || !this.values.TryGetValue(tag, out value))
                {
                    return null;
                }
            }
            if (parameter.Attribute("amplitude") == null)
            {
                return value;
            }
            double seconds = this.clock.Elapsed.TotalSeconds;
            double moved = double.Parse(value, CultureInfo.InvariantCulture)
                + (double)parameter.Attribute("amplitude") * Math.Sin(2 * Math.PI * seconds / (double)parameter.Attribute("period"));
            return moved.ToString("F6", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Stores a value as parameters.cgi does; the drive ignores an unknown tag and a value its
        /// type cannot take.
        /// </summary>
        internal void SetValue(long tag, string value)
        {
            lock (this.values)
            {
                XElement parameter;
                if (this.parameters.TryGetValue(tag, out parameter))
                {
                    value = Normalize(parameter, value);
                    if (value != null)
                    {
                        this.values[tag] = value;
                    }
                }
            }
        }

        /// <summary>
        /// A REAL is kept with six decimals and an ENUM as a valid choice number; null refuses it.
        /// </summary>
        private static string Normalize(XElement parameter, string value)
        {
            int type = (int)parameter.Attribute("type");
            if (type == TypeReal)
            {
                double real;
                return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out real) ? real.ToString("F6", CultureInfo.InvariantCulture) : null;
            }
            if (type == TypeEnum)
            {
                int choice;
                return int.TryParse(value, out choice) && choice >= 0 && choice < parameter.Elements("choice").Count() ? choice.ToString() : null;
            }
            return value;
        }

        private bool AnswerParameters(HttpListenerContext context)
        {
            if (context.Request.Url.Port != 80)
            {
                return false;
            }
            string path = context.Request.Url.AbsolutePath;
            object reply;
            if (path == "/menus.json")
            {
                reply = MenuJson(this.menus);
            }
            else if (path == "/get_params.json" || path == "/parameters.cgi")
            {
                foreach (string key in context.Request.QueryString.AllKeys.Where(k => k != null && k.StartsWith("V")))
                {
                    this.SetValue(long.Parse(key.Substring(1)), context.Request.QueryString[key]);
                }
                var entries = new List<object>();
                for (int k = 0; context.Request.QueryString["n" + k] != null; k++)
                {
                    entries.Add(this.Entry(long.Parse(context.Request.QueryString["n" + k])));
                }
                reply = new Dictionary<string, object> { { "parameters", entries } };
            }
            else
            {
                return false;
            }

            byte[] body = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(reply));
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
            return true;
        }

        /// <summary>
        /// One get_params entry: n below 10000 a value, below 20000 a value with timestamp, else
        /// name info.
        /// </summary>
        private Dictionary<string, object> Entry(long n)
        {
            long tag = n % 10000;
            XElement parameter;
            string value = this.GetValue(tag);
            if (n >= 30000 || value == null || !this.parameters.TryGetValue(tag, out parameter))
            {
                return new Dictionary<string, object> { { "validtag", false } };
            }

            int type = (int)parameter.Attribute("type");
            List<XElement> choices = parameter.Elements("choice").ToList();
            if (n >= 20000)
            {
                return new Dictionary<string, object>
                {
                    { "name", (string)parameter.Attribute("name") },
                    { "type", type },
                    { "simple_pno", tag },
                    { "units", (string)parameter.Attribute("units") },
                    { "enum", choices.Select(c => c.Value).ToList() }
                };
            }

            var entry = new Dictionary<string, object>();
            if (type == TypeEnum)
            {
                XElement choice = choices[int.Parse(value)];
                entry["value"] = choice.Value;
                entry["eng"] = (string)choice.Attribute("eng");
            }
            else
            {
                entry["value"] = value;
            }
            if (n >= 10000)
            {
                entry["timestamp"] = ((long)this.clock.Elapsed.TotalMilliseconds).ToString();
            }
            return entry;
        }

        private static Dictionary<string, object> MenuJson(XElement menu)
        {
            var json = new Dictionary<string, object>();
            if (menu.Attribute("name") != null)
            {
                json["name"] = (string)menu.Attribute("name");
            }
            json["menu"] = menu.Elements("menu").Select(MenuJson).ToList();
            json["parameters"] = menu.Elements("parameter").Select(p => new Dictionary<string, object>
            {
                { "name", (string)p.Attribute("name") },
                { "pno", (long)p.Attribute("pno") },
                { "type", (int)p.Attribute("type") }
            }).ToList();
            return json;
        }
    }
}
