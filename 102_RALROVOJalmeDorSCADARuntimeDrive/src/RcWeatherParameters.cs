/*
 * Holds one weather driver's connection and variable settings and moves them to and from XML.
 * SaveToXML writes a WeatherParameters element, and the static LoadFromXML reads one back into a
 * fresh instance. The explicit IDriverParameters.LoadFromXML copies that instance's fields into
 * the current object. ReadFrom and WriteTo route these same XML methods through
 * LegacyXmlSerialization. Missing or empty elements keep constructor defaults, and unparsable ones
 * fall back to fixed values.
 */
using System.Collections.Generic;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.RcWeather
{
    /// <summary>
    /// Configuration class for <see cref="RcWeatherDriverClient"/>.
    /// </summary>
    public class RcWeatherParameters : IDriverParameters
    {
        /// <summary>
        /// Parses into a separate instance, then copies every private instance field declared on
        /// the runtime type into this object by reflection. A field added here is carried over
        /// automatically. The loaded list object itself becomes m_CommonNames.
        /// </summary>
        void IDriverParameters.LoadFromXML(XmlReader reader) { RcWeatherParameters loaded = LoadFromXML(reader); foreach (System.Reflection.FieldInfo field in GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)) field.SetValue(this, field.GetValue(loaded)); }
        public string DefaultName => "rcWeatherParameters";
        /// <summary>
        /// Reads through the interface LoadFromXML, so the current object is filled in place rather
        /// than replaced.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => LegacyXmlSerialization.ReadFrom(reader, ((IDriverParameters)this).LoadFromXML);
        /// <summary>
        /// Derived from the runtime type, so a subclass reports its own id.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        private bool m_Enable100ContinueExpectation;
        private string m_ServerUrl;
        private string m_ServerHttpProxy;
        private string m_ServerHttpProxyUser;
        private string m_ServerHttpProxyPassword;
        private int m_FcstPointId;
        private string m_License;
        /// <summary>
        /// Exposed only by reference: callers change the variable set by editing this list, never
        /// by replacing it.
        /// </summary>
        private List<string> m_CommonNames;

        /// <summary>
        /// Common Names - Ex. "RC4RALROVO_1_1;Air_Temperature"; "JalmeDor Id; weather variable unique name"
        /// </summary>
        public List<string> CommonNames => m_CommonNames;


        /// <summary>
        /// Licence Number
        /// </summary>
        public string License
        {
            get { return m_License; }
            set { m_License = value; }
        }

        /// <summary>
        /// Activate "Expected: 100-Continue" in the HTTP Headers
        /// </summary>
        public bool Enable100ContinueExpectation
        {
            get { return m_Enable100ContinueExpectation; }
            set { m_Enable100ContinueExpectation = value; }
        }

        /// <summary>
        /// WebServices Url
        /// </summary>
        public string ServerUrl
        {
            get { return m_ServerUrl; }
            set { m_ServerUrl = value; }
        }

        /// <summary>
        /// type http://localhost:8080
        /// </summary>
        public string ServerHttpProxy
        {
            get { return m_ServerHttpProxy; }
            set { m_ServerHttpProxy = value; }
        }

        /// <summary>
        /// Read when building proxy credentials; SaveToXML, LoadFromXML and Clone do not carry it,
        /// nor the password below.
        /// </summary>
        public string ServerHttpProxyUser
        {
            get { return m_ServerHttpProxyUser; }
            set { m_ServerHttpProxyUser = value; }
        }

        public string ServerHttpProxyPassword
        {
            get { return m_ServerHttpProxyPassword; }
            set { m_ServerHttpProxyPassword = value; }
        }

        /// <summary>
        /// Sent with every request as the point the values are asked for.
        /// </summary>
        public int FcstPointId
        {
            get { return m_FcstPointId; }
            set { m_FcstPointId = value; }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public RcWeatherParameters()
        {
            m_Enable100ContinueExpectation = false;
            m_ServerUrl = "http://forecast-service.example:9876/WeatherForecast";
            // An empty proxy string makes the service calls clear any proxy and connect directly.
            m_ServerHttpProxy = "";
            m_License = string.Empty;
            m_FcstPointId = 0;
            m_CommonNames = new List<string>();
        }


        /// <summary>
        /// Reads elements until the closing WeatherParameters tag and ignores unknown names. An
        /// empty element such as &lt;License/&gt; is skipped, so its field keeps the constructor
        /// default.
        /// </summary>
        public static RcWeatherParameters LoadFromXML(XmlReader reader)
        {
            RcWeatherParameters parameters = new RcWeatherParameters();

            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    switch (reader.LocalName)
                    {
                        case "Url":
                            parameters.ServerUrl = reader.ReadString();
                            break;

                        case "HttpProxy":
                            parameters.ServerHttpProxy = reader.ReadString();
                            break;

                        case "Expect100Continue":
                            try
                            {
                                // XmlConvert accepts only XML boolean forms; anything else, e.g.
                                // "yes", is caught and gives false.
                                parameters.Enable100ContinueExpectation = XmlConvert.ToBoolean(reader.ReadString());
                            }
                            catch
                            {
                                parameters.Enable100ContinueExpectation = false;
                            }
                            break;

                        case "FcstPointId":
                            try
                            {
                                // An unparsable value such as "abc" becomes 1, while an absent
                                // element leaves the constructor's 0.
                                parameters.FcstPointId = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch
                            {
                                parameters.FcstPointId = 1;
                            }
                            break;

                        case "License":
                            parameters.License = reader.ReadString();
                            break;

                        case "Variables":
                            // Replaces rather than appends, so a later Variables element discards
                            // names from an earlier one.
                            parameters.CommonNames.Clear();
                            while (Auxiliary.ReadAndMoveToContent(reader))
                            {
                                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement &&
                                    reader.LocalName == "Variable")
                                {
                                    // Each non-empty Variable element's text is added in document
                                    // order; duplicates are kept.
                                    parameters.CommonNames.Add(reader.ReadString());
                                }

                                // Stops the inner loop at the closing Variables tag so the outer
                                // loop resumes with the next sibling.
                                if (reader.LocalName == "Variables" && reader.NodeType == XmlNodeType.EndElement)
                                    break;
                            }
                            break;
                    }
                }

                // Ends parsing at the closing WeatherParameters tag; any content after it is left
                // unread.
                if (reader.LocalName == "WeatherParameters" && reader.NodeType == XmlNodeType.EndElement)
                    break;
            }

            return parameters;
        }

        /// <summary>
        /// Element names and order mirror what LoadFromXML expects. Booleans and numbers use
        /// XmlConvert so they round-trip through XmlConvert parsing.
        /// </summary>
        public void SaveToXML(XmlWriter writer)
        {
            writer.WriteStartElement("WeatherParameters");
            writer.WriteElementString("Url", ServerUrl);
            writer.WriteElementString("HttpProxy", ServerHttpProxy);
            writer.WriteElementString("Expect100Continue", XmlConvert.ToString(Enable100ContinueExpectation));
            writer.WriteElementString("FcstPointId", XmlConvert.ToString(FcstPointId));
            writer.WriteElementString("License", License);

            // Always written, even with no names; an empty Variables element is skipped on load,
            // leaving the list empty.
            writer.WriteStartElement("Variables");
            foreach(string val in CommonNames)
            {
                writer.WriteElementString("Variable", val);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }


        /// <summary>
        /// The clone gets its own list, so later edits to either CommonNames do not affect the
        /// other.
        /// </summary>
        public RcWeatherParameters Clone()
        {
            RcWeatherParameters clone = new RcWeatherParameters();
            // The freshly constructed list is already empty; the Clear only guarantees the clone
            // holds exactly the copied names.
            clone.CommonNames.Clear();
            clone.CommonNames.AddRange(m_CommonNames);
            clone.Enable100ContinueExpectation = Enable100ContinueExpectation;
            clone.FcstPointId = FcstPointId;
            clone.License = License;
            clone.ServerUrl = ServerUrl;
            clone.ServerHttpProxy = ServerHttpProxy;

            return clone;
        }


    }
}
