/*
 * A station in the vision model holds its name and id, four unsigned history and save-rate
 * settings, a scripting engine name with its script definitions, data points with their tree,
 * schemas and graph templates. ReadFrom rebuilds all lists from a reader. WriteTo emits data
 * points and the tree only when the writer's SerializationParameters carry SerializeDataPoints set
 * to true, so a plain write holds the station's settings, schemas and templates without its data
 * points. The named constructor creates every collection empty; the parameterless one leaves them
 * null until ReadFrom runs.
 */
namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema;
    using System;
    using System.Collections.Generic;

    [SerializationGuid("3549D4AA-01A1-46b8-9F62-801BFA80906C")]
    public class Station :
        IRalrovoSerializable, IVisionModelVisitorAcceptor
    {
        /// <summary>
        /// WriteTo asks for this key with a fallback of false, so data points are left out unless a
        /// caller sets it to true.
        /// </summary>
        public const string SerializeDataPoints_SerParamKey = "SerializeDataPoints";

        private string m_Name;
        private Guid m_Id;

        /// <summary>
        /// These four values are zeroed by the named constructor, and ReadFrom passes 0 as their
        /// fallback.
        /// </summary>
        private uint m_ShortHistoryF;
        private uint m_ShortHistoryP;
        private uint m_LongHistoryF;
        private uint m_TorsaRixSaveRate;

        private string m_ScriptingEngine;
        private Scripting m_ScriptingDefinitions;

        private List<DataPoint> m_DataPoints;
        private DataPointTree m_DataPointTree;
        

        private List<Schema> m_Schemas;
        private List<GraphTemplate> m_GraphTemplates;

        public uint ShortHistoryF
        {
            get
            {
                return m_ShortHistoryF;
            }
            set
            {
                m_ShortHistoryF = value;
            }
        }
        public uint ShortHistoryP
        {
            get
            {
                return m_ShortHistoryP;
            }
            set
            {
                m_ShortHistoryP = value;
            }
        }
        public uint LongHistoryF
        {
            get
            {
                return m_LongHistoryF;
            }
            set
            {
                m_LongHistoryF = value;
            }
        }
        
        public uint TorsaRixSaveRate
        {
            get
            {
                return m_TorsaRixSaveRate;
            }
            set
            {
                m_TorsaRixSaveRate = value;
            }
        }
        
        public string ScriptingEngine
        {
            get
            {
                return m_ScriptingEngine;
            }
            set
            {
                m_ScriptingEngine = value;
            }
        }
        public Scripting ScriptingDefinitions
        {
            get
            {
                return m_ScriptingDefinitions;
            }
            set
            {
                m_ScriptingDefinitions = value;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }
        public Guid Id
        {
            get
            {
                return m_Id;
            }
            set
            {
                m_Id = value;
            }
        }
        public List<DataPoint> DataPoints
        {
            get
            {
                return m_DataPoints;
            }
        }
        public DataPointTree DataPointTree
        {
            get
            {
                return m_DataPointTree;
            }
        }
        public List<Schema> Schemas
        {
            get
            {
                return m_Schemas;
            }
        }
        public List<GraphTemplate> GraphTemplates
        {
            get
            {
                return m_GraphTemplates;
            }
        }

        public Station()
        {
        }

        /// <summary>
        /// Zeroes the numeric settings, sets an empty engine name and creates all four collections;
        /// ScriptingDefinitions stays null, which ReadFrom also uses as its fallback.
        /// </summary>
        public Station(string name, Guid id)
        {
            m_Name = name;
            m_Id = id;

            m_ShortHistoryF = 0;
            m_ShortHistoryP = 0;
            m_LongHistoryF  = 0;
            m_TorsaRixSaveRate  = 0;

            m_ScriptingEngine = String.Empty;

            m_DataPoints = new List<DataPoint>();
            m_DataPointTree = new DataPointTree();

            m_Schemas = new List<Schema>();
            m_GraphTemplates = new List<GraphTemplate>();
        }

        /// <summary>
        /// Produces text such as "North - DP Count: 12"; it needs the data point list, so it throws
        /// on an instance built with the parameterless constructor before ReadFrom.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} - DP Count: {1}", m_Name, m_DataPoints.Count);
        }

        /// <summary>
        /// Returns the first data point whose Guid equals the given one, or the default value when
        /// none matches.
        /// </summary>
        public DataPoint GetDataPoint(Guid guid)
        {
            return m_DataPoints.Find(n => n.Guid == guid);
        }

        /// <summary>
        /// Replaces by name: with schemas "A" and "B" stored, passing a new "A" removes the old "A"
        /// and appends the new one, leaving the order B, A. Only the first same-named schema is
        /// removed, and the list is created here if it is still null.
        /// </summary>
        public void UpdateSchema(Schema schema)
        {
            if (m_Schemas == null)
            {
                m_Schemas = new List<Schema>();
            }

            Schema oldSchema = m_Schemas.Find(n => n.Name == schema.Name);

            if (schema != null)
            {
                if (oldSchema != null)
                    m_Schemas.Remove(oldSchema);
                m_Schemas.Add(schema);
            }
            else
            {
                throw new ArgumentException("Station does not exist.");
            }
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "station"; }
        }

        public void ReadFrom(IReader reader)
        {
            m_Name = reader.ReadValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "name", String.Empty);
            m_Id = reader.ReadValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "id", Guid.Empty);

            m_ShortHistoryF = reader.ReadValueAsAttribute<uint>(RwGlobal.RwGlobalXmlNamespace, "shortHistF", 0);
            m_ShortHistoryP = reader.ReadValueAsAttribute<uint>(RwGlobal.RwGlobalXmlNamespace, "shortHistP", 0);
            m_LongHistoryF = reader.ReadValueAsAttribute<uint>(RwGlobal.RwGlobalXmlNamespace, "longHistF", 0);
            m_TorsaRixSaveRate = reader.ReadValueAsAttribute<uint>(RwGlobal.RwGlobalXmlNamespace, "torsaRixSaveRate", 0);

            m_ScriptingEngine = reader.ReadValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "scriptingEngine", String.Empty);
            // Null is passed as the fallback, so a station without a scripting element keeps null
            // definitions.
            m_ScriptingDefinitions = reader.ReadObject<Scripting>(RwGlobal.RwGlobalXmlNamespace, "scripting", null);

            m_DataPoints = new List<DataPoint>();
            // The empty tree is created before the guarded read below so that, when that read
            // throws, the station keeps an empty tree instead of null.
            m_DataPointTree = new DataPointTree();
            m_DataPoints.AddRange(
                reader.ReadListOfObjects<DataPoint>(
                    RwGlobal.RwGlobalXmlNamespace, "dataPoints"));

            try
            {
                m_DataPointTree = reader.ReadObject<DataPointTree>(RwGlobal.RwGlobalXmlNamespace, "dataPointTree");
            }
            catch
            {
                // Tree is not in Xml -- operate with empty model
            }

            // Schemas and templates are always rebuilt as new lists, so earlier contents are
            // discarded.
            m_Schemas = new List<Schema>();
            m_GraphTemplates = new List<GraphTemplate>();
            m_Schemas.AddRange(
                reader.ReadListOfObjects<Schema>(RwGlobal.RwGlobalXmlNamespace, "schemas"));
            m_GraphTemplates.AddRange(
                reader.ReadListOfObjects<GraphTemplate>(RwGlobal.RwGlobalXmlNamespace, "graphTemplates"));
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public void WriteTo(IWriter writer)
        {
            // Attribute names here must stay equal to those in ReadFrom, for example shortHistF
            // for ShortHistoryF, or values are lost on the next load.
            writer.WriteValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "name", m_Name);
            writer.WriteValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "id", m_Id);

            writer.WriteValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "shortHistF", m_ShortHistoryF);
            writer.WriteValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "shortHistP", m_ShortHistoryP);
            writer.WriteValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "longHistF", m_LongHistoryF);
            writer.WriteValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "torsaRixSaveRate", m_TorsaRixSaveRate);

            writer.WriteValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "scriptingEngine", m_ScriptingEngine);
            writer.WriteObject(RwGlobal.RwGlobalXmlNamespace, "scripting", m_ScriptingDefinitions);

            // SerializationParameters may be null, in which case data points and the tree are
            // skipped just as when the flag is false.
            SerializationParameters sp = writer.SerializationParameters;
            if (sp != null && sp.GetData(SerializeDataPoints_SerParamKey, false))
            {
                writer.WriteListOfObjects(RwGlobal.RwGlobalXmlNamespace, "dataPoints", m_DataPoints);
                writer.WriteObject(RwGlobal.RwGlobalXmlNamespace, "dataPointTree", m_DataPointTree);
            }
            
            // Schemas and templates are written regardless of the flag, so they survive a write
            // that leaves data points out.
            writer.WriteListOfObjects(RwGlobal.RwGlobalXmlNamespace, "schemas", m_Schemas);
            writer.WriteListOfObjects(RwGlobal.RwGlobalXmlNamespace, "graphTemplates", m_GraphTemplates);
        }

        #endregion

        /// <summary>
        /// Visits only the station itself; data points, schemas and templates are not passed to the
        /// visitor here.
        /// </summary>
        public void Accept(IVisionModelVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
