/*
 * Reads an XML meter definition file from the folder of the running assembly and answers editor
 * queries about it with namespace-qualified XPath. The constructor loads the document and
 * registers the namespace prefix once, and every query method then reuses that shared document and
 * manager; nothing reloads or changes the file afterwards. GetMeterList gives the selectable meter
 * names, GetValuesList builds value descriptors for one meter from two kinds of element, and
 * GetParams maps one meter's parameter elements onto an object that keeps its defaults for
 * anything missing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Collections.Generic;

using RALROVO.JalmeDor.SCADA.Runtime.Drivers.MBus;
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MBus.Editor
{
    public class MBusMeterDefAccessor
    {

        /// <summary>
        /// Joined to the assembly's directory in the constructor, so the file must sit next to the
        /// executing assembly.
        /// </summary>
        private const string xmlFileName = "MBusMeterDef.xml";
        /// <summary>
        /// Every XPath expression below uses this prefix, so elements in the file only match if
        /// they are in the namespace mapped to it.
        /// </summary>
        private const string meterDefinitionNamespace = "mbdef";
        private const string meterDefinitionScheme = "http://dev.jalmedor.net/drivers/m-bus/definition";

        private const string selectAllMetersExpression = "mbdef:mbus-meter-definition/mbdef:meter";
        /// <summary>
        /// The {0} slot is filled by string.Format with the meter name and sits inside double
        /// quotes in the predicate.
        /// </summary>
        private const string selectValuesOfMeterExpression = "mbdef:mbus-meter-definition/mbdef:meter[@name = \"{0}\"]/mbdef:values/mbdef:value";
        private const string selectFixedValuesOfMeterExpression = "mbdef:mbus-meter-definition/mbdef:meter[@name = \"{0}\"]/mbdef:values/mbdef:fixedValue";
         
        /// <summary>
        /// The trailing * selects every child element of params whatever its name; GetParams
        /// decides what to do from each element's name.
        /// </summary>
        private const string selectParamsExpression = "mbdef:mbus-meter-definition/mbdef:meter[@name = \"{0}\"]/mbdef:params/*";
        

        
        /// <summary>
        /// Loaded once in the constructor and then only read by the query methods.
        /// </summary>
        private XmlDocument xdoc;
        private XmlNamespaceManager xmlnsManager;
        
        public MBusMeterDefAccessor()
        {
            xdoc = new XmlDocument();
            xdoc.PreserveWhitespace = false;
            // Load throws if the file is missing or not well-formed XML, and the exception
            // escapes, so no accessor is created in that case.
            xdoc.Load(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + '\\' + xmlFileName);
            // The manager must be built on the document's own name table so its prefix resolves in
            // SelectNodes on this document.
            xmlnsManager = new XmlNamespaceManager(xdoc.NameTable);
            xmlnsManager.AddNamespace(meterDefinitionNamespace, meterDefinitionScheme);
        }

        public List<string> GetMeterList()
        {
            XmlNodeList al = xdoc.SelectNodes(selectAllMetersExpression, xmlnsManager );
            List<string> metersList = new List<string>();
            // The placeholder always comes first, so index 0 is never a real meter and defined
            // meters start at index 1, in document order.
            metersList.Add( "<--- Not specified --->");
            foreach (XmlNode metersNode in al)
			{
                // Meter elements without a name attribute are skipped silently.
                if(metersNode.Attributes["name"] != null)
                {
                    metersList.Add( metersNode.Attributes["name"].Value );
                }
			}
            return metersList;
        }
        
        public List<MBusMeterValueInfo> GetValuesList(string MeterName)
        {
            XmlNodeList al = xdoc.SelectNodes( string.Format( selectValuesOfMeterExpression, MeterName ) ,xmlnsManager );
            List<MBusMeterValueInfo> valuesList = new List<MBusMeterValueInfo>();
            // The name-only constructor gives this placeholder the default values, so offset,
            // divVif and telegramNo are all "0".
            valuesList.Add( new MBusMeterValueInfo("<--- User specified --->"));
            #region Standard values loading section
            MBusMeterValueInfo metervalueInfoStd;
            foreach (XmlNode metervalueNode in al)
            {
                // All four attributes are required; a value element missing any of them is left
                // out of the list without error.
                if(metervalueNode.Attributes["name"] != null &&
                    metervalueNode.Attributes["offset"] != null && 
                    metervalueNode.Attributes["divVif"] != null &&
                    metervalueNode.Attributes["telegramNo"] != null    
                    )
                {
                    metervalueInfoStd = new MBusMeterValueInfo();
                    metervalueInfoStd.Name = metervalueNode.Attributes["name"].Value;
                    metervalueInfoStd.Offset = metervalueNode.Attributes["offset"].Value;
                    metervalueInfoStd.DivVif = metervalueNode.Attributes["divVif"].Value;
                    metervalueInfoStd.TelegramNo = metervalueNode.Attributes["telegramNo"].Value;
                    // A missing attribute makes the indexer return null, and the resulting
                    // exception lands in the catch, as does text XmlConvert rejects; "1" gives
                    // true, while "yes" or no attribute gives false.
                    try
                    {
                        metervalueInfoStd.ConvertToBaseUnit = XmlConvert.ToBoolean(metervalueNode.Attributes["convertToBaseUnit"].Value);
                    }
                    catch
                    {
                        metervalueInfoStd.ConvertToBaseUnit = false;
                    } //For Ultraheat optinal parameters
                     
                    try
                    {
                        metervalueInfoStd.Signed = XmlConvert.ToBoolean(metervalueNode.Attributes["signed"].Value);
                    }
                    catch
                    {
                        metervalueInfoStd.Signed = false;
                    } //For Ultraheat optinal parameters
                     

                    metervalueInfoStd.FixedStructure =false; //means standard meter optimized for EN13757-3 spec.
                    valuesList.Add( metervalueInfoStd );
                }
            }
            #endregion Standard values loading section
            
            #region Fixed values loading section
            // The second query runs after the first loop, so the list order is the placeholder,
            // then all standard values, then all fixed values.
            al = xdoc.SelectNodes( string.Format( selectFixedValuesOfMeterExpression, MeterName ) ,xmlnsManager );
            MBusMeterValueInfo metervalueInfoFix;

            foreach (XmlNode metervalueNode in al)
            {
                // <fixedValue name="HCA" divVif="-1" unit="unit" signed="true"  convertToBaseUnit="true"/> 
                if(metervalueNode.Attributes["name"] != null &&  
                    metervalueNode.Attributes["divVif"] != null  
                    )
                {
                    metervalueInfoFix = new MBusMeterValueInfo();
                    metervalueInfoFix.Name = metervalueNode.Attributes["name"].Value;
                    // Fixed entries always get offset "19" and telegram number "1" as strings,
                    // whatever the file says.
                    metervalueInfoFix.Offset = XmlConvert.ToString(19);
                    metervalueInfoFix.DivVif = metervalueNode.Attributes["divVif"].Value;
                    metervalueInfoFix.TelegramNo = XmlConvert.ToString(1);
                    metervalueInfoFix.FixedStructure = true; //means NON standard meter optimized for ULTRAHEAT protocol
                    try
                    {
                        metervalueInfoFix.ConvertToBaseUnit = XmlConvert.ToBoolean(metervalueNode.Attributes["convertToBaseUnit"].Value);
                    }
                    catch
                    {
                        metervalueInfoFix.ConvertToBaseUnit = false;
                    } //For Ultraheat optinal parameters

                    try
                    {
                        metervalueInfoFix.Signed = XmlConvert.ToBoolean(metervalueNode.Attributes["signed"].Value);
                    }
                    catch
                    {
                        metervalueInfoFix.Signed = false;
                    } //For Ultraheat optinal parameters
                     

                    valuesList.Add( metervalueInfoFix );
                }
            }
            #endregion Fixed values loading section
            return valuesList;
        }
        
        
        public MBusMeterParamsInfo GetParams(string MeterName)
        {
            XmlNodeList al = xdoc.SelectNodes( string.Format( selectParamsExpression, MeterName ) ,xmlnsManager );
            MBusMeterParamsInfo meterParams = new MBusMeterParamsInfo();
            foreach (XmlNode paramsNode in al)
            {
                // XmlNode.Name is the qualified name, so these cases match only elements written
                // without a prefix, for example in a default namespace.
                switch (paramsNode.Name)
                {
                        #region Protocols specific parameters
                    case "communicationProcess":
                        if(paramsNode.Attributes["type"] != null)
                        {
                            // Parsing ignores case, but a value that names no enum member throws,
                            // and nothing here catches it, so the whole call fails.
                            meterParams.CommProcessType = (MBusHWAddress.CommunicationProcessType) Enum.Parse(typeof(MBusHWAddress.CommunicationProcessType),paramsNode.Attributes["type"].Value, true);
                        }
                             
                        if (paramsNode.Attributes["telegramCount"] != null)
                        {
                            // Stored as raw text without any numeric check.
                            meterParams.TelegramCount = paramsNode.Attributes["telegramCount"].Value;
                        }

                        break;
                    case "send_SND_NKE"://EN13757-3
                        {
                            // Whitespace is trimmed first; text other than the forms XmlConvert
                            // accepts throws out of GetParams.
                            meterParams.Send_SND_NKE = XmlConvert.ToBoolean(paramsNode.InnerText.Trim());
                        }
                        break;
                    case "send_ULTRAHEAT_reset":
                        {
                            meterParams.Send_ULTRAHEAT_reset = XmlConvert.ToBoolean(paramsNode.InnerText.Trim());
                        }
                        break;
                    case "telegramTimeout":
                        meterParams.TelegramTimeout = paramsNode.InnerText.Trim();
                        break;
                        #endregion Protocols specific parameters
                    // Unknown parameter elements are ignored, and if an element appears twice the
                    // later one overwrites the earlier value.
                    default:
                        break;
                }
                    
            }
            // Settings with no matching element keep the defaults set by the MBusMeterParamsInfo
            // constructor.
            return meterParams;
        }
    }
}
