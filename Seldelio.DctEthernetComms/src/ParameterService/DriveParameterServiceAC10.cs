/*
 * Reads and writes a drive's parameters with plain HTTP GET requests to the address given on each
 * call, and turns the drive's menu tree into XML. A single read puts one tag in an n0 query,
 * offset by 10000 for a value or 20000 for name info. GetParameterValueInfos splits a tag list
 * into batches of up to 50, numbered n0, n1, ... in one query each, while name-info lists cost one
 * request per tag. Parameter requests go through GetResponse, which swallows failures. Callers
 * then fall back to the invalid entries of ParameterValueInfoCollection or
 * ParameterNameInfoCollection, or ignore the error. The constructor fills the scope tag table from
 * an embedded XML resource before any other call.
 */
using Newtonsoft.Json;
using Seldelio.DctEthernetComms.Interfaces;
using Seldelio.DctEthernetComms.Properties;
using Seldelio.DctEthernetComms.Protocols.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using System.Xml;

namespace Seldelio.DctEthernetComms.ParameterService
{
    /// <summary>
    /// Parameters of a drive over HTTP (port 80), keyed by its IP address. Requests:
    /// get_params.json?n0=T0&amp;n1=T1&amp;... asks for several entries at once, each T being a tag
    /// (its value), tag + 10000 (its value with a timestamp) or tag + 20000 (its name info); the
    /// replies are described in ParameterValueInfoCollection and ParameterNameInfoCollection.
    /// parameters.cgi?V{tag}={value} stores a value, and with a further get_params query part
    /// also answers as get_params.json does. menus.json gives the menu tree (see Menu).
    /// </summary>
    public class DriveParameterServiceAC10 : IDriveParameterService4, IDriveScopeParameterTags
    {
        /// <summary>
        /// Upper bound on tags per get_params request in GetParameterValueInfosBase; a list of 120
        /// tags goes out as batches of 50, 50 and 20.
        /// </summary>
        private const int MAX_NO_PARAMS_PER_REQUEST = 50;
        /// <summary>
        /// Inclusive tag ranges that GetAllParameters asks name info for: 0–2149 gives 2150 tags
        /// and 3000–3300 gives 301, so 2451 tags in all.
        /// </summary>
        private const int RANGE1START = 0;
        private const int RANGE1END = 2149;
        private const int RANGE2START = 3000;
        private const int RANGE2END = 3300;

        private char[] delimiter = new char[] { Convert.ToChar(31), ',' };

        /// <summary>
        /// Each format string takes the IP address first; GET_PARAMETER_INFO_JSON carries a single
        /// n0 tag, while GET_PARAMETERS_INFO_JSON takes an already built query part such as
        /// "n0=5&amp;n1=7&amp;".
        /// </summary>
        string GET_PARAMETER_INFO_JSON = "http://{0}/get_params.json?n0={1}";
        string GET_PARAMETERS_INFO_JSON = "http://{0}/get_params.json?{1}";
        /// <summary>
        /// Writes value {2} to tag {1}; the value is inserted exactly as given, with no encoding.
        /// </summary>
        string SET_PARAMETER_VALUE = "http://{0}/parameters.cgi?V{1}={2}";
        string SET_GET_PARAMETER_VALUE = "http://{0}/parameters.cgi?V{1}={2}&{3}";
        string GET_DRIVE_MENUS = "http://{0}/menus.json";
        /// <summary>
        /// Scope tag number for each ParameterTagsEnum, filled once in the constructor and exposed
        /// through ScopeParameterTags; IsWebServerEnabled looks up its WebAccess entry here.
        /// </summary>
        private Dictionary<ParameterTagsEnum, long> tagDictionary = new Dictionary<ParameterTagsEnum, long>();
        /// <summary>
        /// Maps the numeric type code in name-info replies to a type name, e.g. "4" becomes "DINT";
        /// codes not listed, such as "9", are left as the drive sent them. Protected so derived
        /// services can use the same table.
        /// </summary>
        protected Dictionary<string, string> typeDictionary = new Dictionary<string, string>() 
        { 
            {"0","REAL"},{"1","BOOL"},{"2","SINT"},{"3","INT"},{"4","DINT"},{"5","USINT"},{"6","UINT"},{"7","UDINT"},{"8","BYTE"},{"10","DWORD"},{"12","STRING"},{"13","ENUM"},{"14","WORD"},{"16","TIME"},{"17","TIME_OF_DAY"},{"18","DATE"},{"19","DATE_AND_TIME"}
        };

        /// <summary>
        /// Loads the scope tags at construction, so ScopeParameterTags and IsWebServerEnabled work
        /// without a further setup call.
        /// </summary>
        public DriveParameterServiceAC10()
        {
            PopulateTagDictionary();
        }

        /// <summary>
        /// The scope parameter tags read from Resources.ScopeParameterTags.
        /// </summary>
        public Dictionary<ParameterTagsEnum, long> ScopeParameterTags
        {
            get { return tagDictionary; }
        }

        private void PopulateTagDictionary()
        {
            // The tag number for this service is read from the tagAC10 attribute of each
            // ScopeParameterTag element; its name attribute is parsed case-insensitively into
            // ParameterTagsEnum.
            string attribute = "tagAC10";

            XmlDocument parameterTags = new XmlDocument();
            parameterTags.LoadXml(Resources.ScopeParameterTags);

            foreach (XmlElement item in parameterTags.GetElementsByTagName("ScopeParameterTag"))
            {

                ParameterTagsEnum tagName = ParameterTagsEnum.ERROR;
                Enum.TryParse<ParameterTagsEnum>(item.GetAttribute("name"), true, out tagName);
    
                int val = 0;
                // A missing or non-numeric tagAC10 attribute leaves val at 0, so that entry maps
                // to tag 0 rather than being skipped.
                int.TryParse(item.GetAttribute(attribute),out val);

                // When a name appears more than once, the first element wins and later ones are
                // ignored.
                if (!tagDictionary.ContainsKey(tagName)) tagDictionary.Add(tagName,val);
            }
        }



        /// <summary>
        /// Fetches menus.json and returns an XmlDocument whose root "menu" element holds the tree;
        /// any exception is swallowed, so the caller may get an empty document or one built
        /// partway.
        /// </summary>
        public virtual XmlDocument GetDriveMenus(IPAddress ipaddress)
        {
            XmlDocument xml = new XmlDocument();
            try
            {
                string address = string.Format(GET_DRIVE_MENUS, ipaddress.ToString());
    
                HttpWebRequest request = HttpFactory.CreateGet(new Uri(address));
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    Stream responseStream = response.GetResponseStream();
                    StreamReader responseStreamReader = new StreamReader(responseStream);
                    // Every '&' is stripped from the whole body before parsing, so no name in the
                    // resulting XML contains one.
                    string jsonmenus = responseStreamReader.ReadToEnd().Replace("&","");
                    

                    Menu menus = JsonConvert.DeserializeObject<Menu>(jsonmenus);
                    // The root element is created and appended before CreateMenuXml fills it, so a
                    // failure while walking the tree still leaves a root in the returned document.
                    XmlElement menu = xml.CreateElement("menu");
                    xml.AppendChild(menu);
                    CreateMenuXml(menus, xml, menu);

                    responseStreamReader.Close();
                    responseStream.Close();
                }
            }catch(Exception){}
            return xml;
        }

        /// <summary>
        /// Recursive walk: each submenu becomes a nested "menu" element with a name attribute and
        /// is filled before its next sibling; after all submenus, the menu's parameters are
        /// appended as "parameter" elements with name, pno and type, so under each parent, menus
        /// come before parameters. Either list may be null and is then skipped.
        /// </summary>
        private void CreateMenuXml(Menu menu, XmlDocument doc, XmlElement parentElement)
        {
            if (menu.menu != null)
            {
                foreach (Menu m in menu.menu)
                {
                    XmlElement mElement = doc.CreateElement("menu");
                    XmlAttribute mNameAttribute = doc.CreateAttribute("name");
                    mNameAttribute.Value = m.name;
                    mElement.Attributes.Append(mNameAttribute);
                    parentElement.AppendChild(mElement);
                    CreateMenuXml(m, doc, mElement);
                }
            }
            if (menu.parameters != null)
            {
                foreach (Parameter p in menu.parameters)
                {
                    XmlElement pElement = doc.CreateElement("parameter");
                    XmlAttribute pName = doc.CreateAttribute("name");
                    pName.Value = p.name;
                    XmlAttribute ppNo = doc.CreateAttribute("pno");
                    ppNo.Value = p.pno.ToString();
                    XmlAttribute pType = doc.CreateAttribute("type");
                    pType.Value = p.type.ToString();
                    pElement.Attributes.Append(pName);
                    pElement.Attributes.Append(ppNo);
                    pElement.Attributes.Append(pType);
                    parentElement.AppendChild(pElement);
                }
            }
        }



        /// <summary>
        /// This and GetParameterName each make one name-info request; on a failed read they return
        /// whatever the entry from ParameterNameInfoCollection.GetInvalidParameter holds.
        /// </summary>
        public List<string> GetEnumParameterValues(IPAddress ipaddress, long tag)
        {
            IParameterNameInfo parameterNameInfo = GetParameterNameInfo(ipaddress, tag);
            return parameterNameInfo.EnumValues;
        }

        public string GetParameterName(IPAddress ipaddress, long tag)
        {
            IParameterNameInfo parameterNameInfo = GetParameterNameInfo(ipaddress, tag);
            return parameterNameInfo.Name;
        }

        /*RANGE 1: 0 to 2149, RANGE 2: 3000 to 3300*/
        public Dictionary<long, string> GetAllParameterNames(IPAddress ipaddress)
        {
            Dictionary<long, string> parameters = new Dictionary<long, string>();
            // Name info is fetched one request per tag over both ranges, so this makes 2451 HTTP
            // calls; Dictionary.Add throws if two entries come back with the same PNO.
            foreach (IParameterNameInfo1 param in GetAllParameters(ipaddress).ParameterList)
            {
                parameters.Add(param.PNO, param.Name);
            }
            return parameters;
        }

        /// <summary>
        /// Sends n0 = tag + 10000, the same request GetParameterValueInfoWithTimeStamp sends, and
        /// replaces a null Value with an empty string.
        /// </summary>
        public object GetParameterValue(IPAddress ipaddress, long tag)
        {
            IParameterValueInfo parameter = GetParameterValueInfo(ipaddress, tag);
            return parameter.Value != null ? parameter.Value : String.Empty;
        }

        public object GetEnumParameterValueInEnglish(IPAddress ipaddress, long tag)
        {
            // The reply object is changed in place: when the drive sent an English text in Eng, it
            // overwrites Value, so Value then holds that text instead of the raw value.
            IParameterValueInfo2 parameter = GetParameterValueInfo(ipaddress, tag) as IParameterValueInfo2;
            if (parameter.Eng != null)
            {
                parameter.Value = parameter.Eng;
            }
            return parameter.Value != null ? parameter.Value : String.Empty;
        }

        public object  GetParameterValueWithTimeStamp(IPAddress ipaddress, long tag, out TimeSpan timeStamp)
        {
            //Pno: 10,000

            IParameterValueInfo1 parameter = GetParameterValueInfoWithTimeStamp(ipaddress, tag);
            // Time_Stamp and Value come from the same reply to the tag + 10000 request.
            timeStamp = parameter.Time_Stamp;
            return parameter.Value != null ? parameter.Value : String.Empty;
        }

        public object  GetEnumParameterValueInEnglishWithTimeStamp(IPAddress ipaddress, long tag, out TimeSpan timeStamp)
        {
            // GetParameterValueInfo sends the same tag + 10000 request as the time-stamped read,
            // so Time_Stamp is taken from this reply as well.
            IParameterValueInfo2 parameter = GetParameterValueInfo(ipaddress, tag) as IParameterValueInfo2;
            if (parameter.Eng != null)
            {
                parameter.Value = parameter.Eng;
            }
            timeStamp = parameter.Time_Stamp;
            return parameter.Value != null ? parameter.Value : String.Empty;
        }

        /// <summary>
        /// Chooses by tag: below 5000 it asks the drive for tag + 20000 (tag 15 goes out as
        /// n0=20015) and returns the first entry, with its type code mapped through typeDictionary;
        /// from 5001 to 9999 and above 10000 it builds a placeholder such as "Scope Var 6000" or
        /// "Symbol Var 12000" without any request. Tags of exactly 5000 or 10000, and any
        /// exception, give GetInvalidParameter(tag).
        /// </summary>
        public virtual IParameterNameInfo GetParameterNameInfo(IPAddress ipaddress, long tag)
        {
        try
        {
            if(tag<5000)//Parameters
                {
            
            string address = String.Format(GET_PARAMETER_INFO_JSON, ipaddress.ToString(), (tag + 20000).ToString()); 
            //json_request=nx=Pno
            //Response example: {"parameters":[{"name":"Name","type":0,"simple_pno":15,"full_pno":588615,"full_w_pno":6491459296142453319,"default":50,"units":"(%)","min":-300.000000,"max":300.000000,"dp":0,"enum":[]}]}

            HttpWebRequest request = HttpFactory.CreateGet(new Uri(address));

            string response = GetResponse(request);

            JavaScriptSerializer deserializer = new JavaScriptSerializer();

            ParameterNameInfoCollection results = deserializer.Deserialize<ParameterNameInfoCollection>(response);

            // A null result or an empty parameter list throws here, and the catch below turns that
            // into the invalid entry.
            if (typeDictionary.ContainsKey(results.Parameters[0].Type))
            {
                results.Parameters[0].Type = typeDictionary[results.Parameters[0].Type];
            }

            return (results == null) ? ParameterNameInfoCollection.GetInvalidParameter(tag) : results.Parameters[0];
            }
            else if (tag>5000 && tag<10000) //Scope & DataLog Vars
            {
                // Placeholders for scope and data-log tags are built locally with units "units";
                // PNO keeps the tag so callers such as GetAllParameterNames can key on it.
                IParameterNameInfo1 scopevar = new ParameterNameInfo();
                scopevar.Name = "Scope Var "+tag.ToString();
                scopevar.PNO = tag;
                scopevar.Units = "units";
                
                return scopevar;
            }
            else if (tag>10000) //Symbols
            {
                IParameterNameInfo1 symbol = new ParameterNameInfo();
                symbol.Name = "Symbol Var "+tag.ToString();
                symbol.PNO = tag;
                symbol.Units = "units";
                
                return symbol;
            }
        }
        catch
        {
        }
            return ParameterNameInfoCollection.GetInvalidParameter(tag);
        }
        /// <summary>
        /// Reads one value as the first entry of the reply; a reply that reads as null gives
        /// GetInvalidParameter(tag) directly, and any exception, such as an empty parameter list,
        /// gives the same through the catch.
        /// </summary>
        public IParameterValueInfo  GetParameterValueInfo(
            IPAddress ipaddress, long tag)
        {
        
        try
        {
            /*Value of the Parameter only*/

            string address = String.Format(GET_PARAMETER_INFO_JSON, ipaddress.ToString(), (tag + 10000).ToString()); //json_request=nPno
            //Response example: {"parameters":[{"value":"50.000000"}]}

            HttpWebRequest request = HttpFactory.CreateGet(new Uri(address));

            string response = GetResponse(request);
            JavaScriptSerializer deserializer = new JavaScriptSerializer();

            ParameterValueInfoCollection results = deserializer.Deserialize<ParameterValueInfoCollection>(response);
            return (results == null) ? ParameterValueInfoCollection.GetInvalidParameter(tag) : results.Parameters[0];
        }
        catch
        {
        }
            return ParameterValueInfoCollection.GetInvalidParameter(tag);
        }
        /// <summary>
        /// Same English substitution as GetEnumParameterValueInEnglish, but returns the whole
        /// entry, with Value overwritten only when Eng is set.
        /// </summary>
        public IParameterValueInfo GetEnumParameterValueInfoInEnglish(IPAddress ipaddress, long tag)
        {
            IParameterValueInfo2 parameter = GetParameterValueInfo(ipaddress, tag) as IParameterValueInfo2;
            if (parameter.Eng != null)
            {
                parameter.Value = parameter.Eng;
            }
            return parameter;
        }
        /// <summary>
        /// Tag 4656 and value "10" go out as parameters.cgi?V4656=10; the reply body is read and
        /// dropped and every error is swallowed, so the caller gets no sign whether the write took
        /// effect.
        /// </summary>
        public void  SetParameterValue(IPAddress ipaddress, long tag, string value)
        {
        
        try
        {
            string address = String.Format(SET_PARAMETER_VALUE, ipaddress.ToString(), tag.ToString(), value);// "V4656=10";

            HttpWebRequest request = HttpFactory.CreateGet(new Uri(address));
            GetResponse(request);
        }
        catch
        {
        }
        }
        /// <summary>
        /// Sends n0 = tag + 10000, so tag 15 goes out as n0=10015; failures give
        /// GetInvalidParameter(tag) as in GetParameterValueInfo.
        /// </summary>
        public IParameterValueInfo1 GetParameterValueInfoWithTimeStamp(
            IPAddress ipaddress, long tag)
        {
        try
        {
            string address = String.Format(GET_PARAMETER_INFO_JSON, ipaddress.ToString(), (tag + 10000).ToString()); //json_request=nPno
            //Response example: {"parameters":[{"value":"50.000000"}]}

            HttpWebRequest request = HttpFactory.CreateGet(new Uri(address));

            string response = GetResponse(request);
            JavaScriptSerializer deserializer = new JavaScriptSerializer();

            ParameterValueInfoCollection results = deserializer.Deserialize<ParameterValueInfoCollection>(response);
            return (results == null) ? ParameterValueInfoCollection.GetInvalidParameter(tag) : results.Parameters[0];
        }
        catch
        {
        }
            return ParameterValueInfoCollection.GetInvalidParameter(tag);
        }

        /// <summary>
        /// English substitution on the time-stamped read; returns the same entry, with Value
        /// replaced by Eng when Eng is set.
        /// </summary>
        public IParameterValueInfo1 GetEnmParameterValueInfoInEnglishWithTimeStamp(IPAddress ipaddress, long tag)
        {
            IParameterValueInfo2 parameter = GetParameterValueInfoWithTimeStamp(ipaddress, tag) as IParameterValueInfo2;
            if (parameter.Eng != null)
            {
                parameter.Value = parameter.Eng;
            }
            return parameter;
        }

        /*Parameters from range 0 to 2149 and range 3000 to 3300*/
        public IParameterNameInfoCollection GetAllParameters(
            IPAddress ipaddress)
        {
            IParameterNameInfoCollection parameterInfoCollection = new ParameterNameInfoCollection();
            // Enumerable.Range takes a start and a count, hence end - start + 1 so that the end
            // tag is included; entries are added range 1 first, then range 2.
            List<long> tagList = Enumerable.Range(RANGE1START, RANGE1END - RANGE1START + 1).ToList().ConvertAll(r => (long)r);
            List<long> tagList2 = Enumerable.Range(RANGE2START, RANGE2END - RANGE2START + 1).ToList().ConvertAll(r => (long)r);

            IParameterNameInfoCollection range1 = GetParameterNameInfos(ipaddress, tagList);
            IParameterNameInfoCollection range2 = GetParameterNameInfos(ipaddress, tagList2);

            parameterInfoCollection.AddParameters(range1.ParameterList);
            parameterInfoCollection.AddParameters(range2.ParameterList);

            return parameterInfoCollection;
        }

        /// <summary>
        /// Not batched: each tag costs its own call to GetParameterNameInfo, so tags of 5000 and up
        /// get placeholders and failed tags get invalid entries rather than being left out; the
        /// result keeps the order of tagList.
        /// </summary>
        public IParameterNameInfoCollection GetParameterNameInfos(IPAddress ipaddress, List<long> tagList)
        {
            IParameterNameInfoCollection parameterInfoCollection = new ParameterNameInfoCollection();

            for (int i = 0; i < tagList.Count; i++)
            {
                long tag = tagList[i];
                IParameterNameInfo1 parameter = GetParameterNameInfo(ipaddress, tag) as IParameterNameInfo1;
                parameterInfoCollection.ParameterList.Add(parameter);
            }
            return parameterInfoCollection;
        }

        /// <summary>
        /// Builds one query for the whole batch, each tag offset by 20000 and numbered from n0,
        /// e.g. tags 15 and 16 give "n0=20015&amp;n1=20016&amp;" with the trailing '&amp;' kept.
        /// Maps each type code as the single read does, returns null on any failure and applies no
        /// batch size limit.
        /// </summary>
        private IParameterNameInfoCollection GetBatchOfParameterNameInfos(IPAddress ipaddress, List<long> batchOfTags)
        {
        try
        {
            string address = "";
            int tagNo = 0;

            foreach (long param in batchOfTags)
            {
                address = address + "n" + tagNo.ToString() + "=" + (param + 20000).ToString() + "&";
                tagNo++;
            }
            address = String.Format(GET_PARAMETERS_INFO_JSON, ipaddress.ToString(),  address);

            HttpWebRequest request = HttpFactory.CreateGet(new Uri(address));

            string response = GetResponse(request);

            JavaScriptSerializer deserializer = new JavaScriptSerializer();

            ParameterNameInfoCollection results = deserializer.Deserialize<ParameterNameInfoCollection>(response);

            foreach(ParameterNameInfo p in results.Parameters)
            {
                if (typeDictionary.ContainsKey(p.Type))
                {
                    p.Type = typeDictionary[p.Type];
                }
            }

            return results;
            
        }
        catch
        {
            return null;
        }
        }
         
        public IParameterValueInfoCollection GetParameterValueInfos(IPAddress ipaddress, List<long> tagList)
        {
            return GetParameterValueInfosBase(ipaddress, tagList, false);
        }

        public IParameterValueInfoCollection GetParameterValueInfosWithTimeStamp(
            IPAddress ipaddress, List<long> tagList)
        {
            return GetParameterValueInfosBase(ipaddress, tagList, true);
        }

        private IParameterValueInfoCollection GetParameterValueInfosBase(IPAddress ipaddress,
            List<long> tagList, bool withTimeStamp)
        {
            // make a copy so we're not destructive to the user
            List<long> tempTagList = new List<long>(tagList);
            IParameterValueInfoCollection parameterInfoCollection = new ParameterValueInfoCollection();
            // For 120 tags, 120 / 50 = 2.4 rounds up to 3 batches; an empty list gives 0 batches,
            // so an empty collection is returned without any request.
            int numberOfBatches = (int)Math.Ceiling(((decimal)tempTagList.Count / MAX_NO_PARAMS_PER_REQUEST));

            for (int i = 0; i < numberOfBatches; i++)
            {
                // turn tempTagList into a batch of 50 params
                IParameterValueInfoCollection parameterInfoCollectionBatch =
                    GetBatchOfParameterValueInfos(ipaddress,
                    tempTagList.Take(MAX_NO_PARAMS_PER_REQUEST).ToList(), withTimeStamp);

                // Each batch's entries are appended in turn, so the result keeps the order of
                // tagList.
                parameterInfoCollection.AddParameters(parameterInfoCollectionBatch.ParameterList);

                // The last batch may be shorter than 50, so it is cleared instead of removed by
                // range, which would throw.
                if (tempTagList.Count >= MAX_NO_PARAMS_PER_REQUEST)
                {
                    tempTagList.RemoveRange(0, MAX_NO_PARAMS_PER_REQUEST);
                }
                else
                {
                    tempTagList.Clear();
                }
            }

            return parameterInfoCollection;
        }

        private IParameterValueInfoCollection GetBatchOfParameterValueInfos(IPAddress ipaddress,
            List<long> batchOfTags, bool withTimeStamp)
        {
            // Without a time stamp each tag is sent as is, and with one it is offset by 10000:
            // tags 5 and 7 give "n0=5&n1=7&" or "n0=10005&n1=10007&".
            string address = "";
            int tagNo = 0;

            foreach (long param in batchOfTags)
            {
                if (withTimeStamp)
                {
                    address = address + "n" + tagNo.ToString() + "=" + (param +10000).ToString() + "&";
                }
                else
                {
                    address = address + "n" + tagNo.ToString() + "=" + param.ToString() + "&";
                }
                tagNo++;
            }
            address = String.Format(GET_PARAMETERS_INFO_JSON, ipaddress.ToString(), address);

            HttpWebRequest request = HttpFactory.CreateGet(new Uri(address));

            string response = GetResponse(request);

            JavaScriptSerializer deserializer = new JavaScriptSerializer();

            // A failed request gives an empty reply, which reads as null; each tag of the batch then
            // gets the invalid entry that a single read gives.
            ParameterValueInfoCollection results = deserializer.Deserialize<ParameterValueInfoCollection>(response);
            return (results == null) ? new ParameterValueInfoCollection() { Parameters = batchOfTags.ConvertAll(t => (ParameterValueInfo)ParameterValueInfoCollection.GetInvalidParameter(t)) } : results;
        }


        /// <summary>
        /// Reads the whole body as text; any exception from the request or the read is swallowed,
        /// and a failure before the read completes leaves string.Empty.
        /// </summary>
        private string GetResponse(HttpWebRequest request)
        {
            string response = string.Empty;

            try
            {
                using (HttpWebResponse latestResponse = (HttpWebResponse)request.GetResponse())
                {                    
                    Stream myResponseStream = latestResponse.GetResponseStream();

                    StreamReader myStreamReader = new StreamReader(myResponseStream);

                    response = myStreamReader.ReadToEnd();

                    myStreamReader.Close();

                    myResponseStream.Close();
                    myResponseStream = null;
                }
            }
            catch{}

            return response;
        }

        // not implemented for this driveType
        public bool IsSDCardReady(IPAddress ipaddress)
        {
            // This drive type has no SD card check, so the answer is always false.
            return false;
        }
        public void IsArchivePresent(IPAddress ipaddress, out bool sdCardArchive, out bool internalFlashArchive)
        {
            // Both archive flags are always false for this drive type.
            sdCardArchive = false;
            internalFlashArchive = false;
        }

        public bool IsWebServerEnabled(IPAddress ipaddress)
        {
         // Looks up the WebAccess tag in the scope table, which throws KeyNotFoundException if the
         // resource lacked it, then reads that tag's English enum text and treats only "FULL" as
         // enabled.
         return GetEnumParameterValueInfoInEnglish(ipaddress, tagDictionary[ParameterTagsEnum.WebAccess]).Value == "FULL";

        }

    }

    }
