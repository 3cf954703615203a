/*
 * Builds and serializes a three-level index of where data items are used. At the top are
 * DataOccurrences entries per data id and type; below each are SchemaDataOccurrence entries per
 * schema id, and below those ControlDataOccurrence entries per control. AddDataOccurrence creates
 * any missing level and adds nothing on repeat calls. SetActualSchemaGuid and
 * ClearActualSchemaGuid bracket a page's fill so the shorter overload knows the current schema. On
 * writing, a dpCount serialization parameter can limit which data items are emitted.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Occurrences
{
    [SerializationGuid ("1256BFB9-0B28-4CD3-A4CF-7DEB276FB494")]
    public class DataOccurrencesRoot : IRalrovoSerializable, INextOffsetResponse
    {
        public List<DataOccurrences> DataOccurrencesList;

        /// <summary>
        /// The current schema context, set by SetActualSchemaGuid; empty values mean no schema is
        /// active.
        /// </summary>
        private Guid m_ActualSchemaGuid = Guid.Empty;
        private string m_ActualSchemaName = "";
        private int m_NextOffset;
        private DateTime m_ServerTime;
        private string m_ServerState;
        private DateTime m_SaveTime;

        public int NextOffset
        {
            get
            {
                return m_NextOffset;
            }

            set
            {
                m_NextOffset = value;
            }
        }

        public DateTime ServerTime
        {
            get
            {
                return m_ServerTime;
            }

            set
            {
                m_ServerTime = value;
            }
        }

        public string ServerState
        {
            get
            {
                return m_ServerState;
            }

            set
            {
                m_ServerState = value;
            }
        }

        public DataOccurrencesRoot GetDataOccurrencesForId (Guid dataId)
        {
            DataOccurrencesRoot root = new DataOccurrencesRoot ();

            return root;
        }

        public void AddDataOccurrence (string dataId, OccurrenceDataType type, Guid schemaId, string schemaName, string controlName, string controlId)
        {
            throw new System.NotImplementedException ("AddDataOccurence for string dataId is not implemented");
        }

        /// <summary>
        /// Uses the stored schema context, so it must run between SetActualSchemaGuid and
        /// ClearActualSchemaGuid to record the right schema.
        /// </summary>
        public void AddDataOccurrence (Guid projectId, Guid dataId, OccurrenceDataType type, string controlName, string controlId)
        {
            AddDataOccurrence (projectId, dataId, type, m_ActualSchemaGuid, m_ActualSchemaName, controlName, controlId);
        }

        /// <summary>
        /// Example: two calls with the same data id and type, the same schema and control id "c1"
        /// give one data entry, one schema entry and one control entry. A second control "c2" adds
        /// just one more control entry.
        /// </summary>
        public void AddDataOccurrence (Guid projectId, Guid dataId, OccurrenceDataType type, Guid schemaId, string schemaName, string controlName, string controlId)
        {
            if (DataOccurrencesList == null)
                DataOccurrencesList = new List<DataOccurrences> ();
            // Matching uses data id and type only, not project id, so an existing entry keeps the
            // URI built from the project of its first call.
            DataOccurrences dataOccurences = DataOccurrencesList.Find (n => n.DataId == dataId && n.DataType == type);
            if (dataOccurences == null)
            {
                dataOccurences = new DataOccurrences
                {
                    DataId = dataId,
                    DataType = type,
                    DataUri = CreateDataUri (dataId, projectId, null, type),
                    Occurrences = new List<IDataOccurrence> ()
                };
                DataOccurrencesList.Add (dataOccurences);
            }
            // Every item in Occurrences is cast to SchemaDataOccurrence here, so this list must
            // hold only that type.
            IDataOccurrence schemaOccurence = dataOccurences.Occurrences.Find (n => ((SchemaDataOccurrence)n).DataId == dataId && ((SchemaDataOccurrence)n).SchemaId == schemaId);
            if (schemaOccurence == null)
            {
                schemaOccurence = new SchemaDataOccurrence
                {
                    SchemaId = schemaId,
                    SchemaName = schemaName,
                    DataId = dataId,
                    SchemaUri = new Uri ($"schema://{projectId}/{schemaId}"),
                    ControlOccurrences = new List<ControlDataOccurrence> ()
                };
                dataOccurences.Occurrences.Add (schemaOccurence);
            }
            // A control is a duplicate only when both its id and its name match.
            ControlDataOccurrence controlOccurrence = (schemaOccurence as SchemaDataOccurrence).ControlOccurrences.Find (n => n.ControlId == controlId && n.ControlName == controlName);
            if (controlOccurrence == null)
            {
                controlOccurrence = new ControlDataOccurrence
                {
                    ControlId = controlId,
                    ControlName = controlName,
                    DataId = dataId,
                };
                (schemaOccurence as SchemaDataOccurrence).ControlOccurrences.Add (controlOccurrence);
            }
        }

        /// <summary>
        /// Stores the schema id and name that the five-argument AddDataOccurrence will use.
        /// </summary>
        internal void SetActualSchemaGuid (Guid id, string name)
        {
            m_ActualSchemaGuid = id;
            m_ActualSchemaName = name;
        }

        internal void ClearActualSchemaGuid ()
        {
            m_ActualSchemaGuid = Guid.Empty;
            m_ActualSchemaName = "";
        }

        private static Uri CreateDataUri (Guid dataId, Guid projectId, string dataIdExt, OccurrenceDataType dataType)
        {
            switch (dataType)
            {
                case OccurrenceDataType.DataPoint:
                default:
                    return new Uri ($"dp://{projectId}/{dataId}");
                case OccurrenceDataType.DataPointProperty:
                    return new Uri ($"dp://{projectId}/{dataId}/{dataIdExt}");
            }
        }

        #region DataSerialization
        public string DefaultName
        {
            get { return "dataOccurrencesRoot"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid (GetType ()); }
        }

        public void ReadFrom (IReader reader)
        {
            // The stored save time is read here, but WriteTo always writes the current UTC time
            // instead.
            m_SaveTime = reader.ReadValueAsAttribute<DateTime> ("http://dev.vendor.example/scada/schemas", "saveTime", DateTime.MinValue);
            IList<DataOccurrences> dos = reader.ReadListOfObjects<DataOccurrences> ("http://dev.vendor.example/scada/schemas", "dataOccurrencesList", "doli");
            if (dos != null)
            {
                DataOccurrencesList = new List<DataOccurrences> (dos);
            }
            else
                DataOccurrencesList = null;
        }

        public void WriteTo (IWriter writer)
        {
            writer.WriteValueAsAttribute ("http://dev.vendor.example/scada/schemas", "saveTime", DateTime.UtcNow);
            if (DataOccurrencesList != null)
            {
                int count;
                // If dpCount is present, only entries whose DataId matches one of the listed ids
                // are written. Otherwise the whole list is written.
                if (writer.SerializationParameters.TryGetData ("dpCount", out count))
                {
                    // The count only sets the initial capacity and does not limit how many entries
                    // are added.
                    List<DataOccurrences> included = new List<DataOccurrences> (count);
                    foreach (DataOccurrences dp in DataOccurrencesList)
                        if (IncludesDataId (writer.SerializationParameters, dp.DataId, true))
                            included.Add (dp);
                    writer.WriteListOfObjects<DataOccurrences> ("http://dev.vendor.example/scada/schemas", "dataOccurrencesList", "doli", included);
                }
                else
                    writer.WriteListOfObjects<DataOccurrences> ("http://dev.vendor.example/scada/schemas", "dataOccurrencesList", "doli", DataOccurrencesList);
            }
        }

        /// <summary>
        /// Checks ids stored under keys dp0 to dp{count-1}; for example, dpCount 2 with dp0=A and
        /// dp1=B accepts only A and B. A count of zero or less accepts every id when zeroMeansYes
        /// is true.
        /// </summary>
        private static bool IncludesDataId (SerializationParameters serParams, Guid id, bool zeroMeansYes)
        {
            int count = serParams.GetData ("dpCount", 0);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        // A key that is missing or fails to read throws; the empty catch skips
                        // that index and keeps checking the rest.
                        if (serParams.GetData<Guid> ($"dp{i}", Guid.Empty) == id)
                            return true;
                    }
                    catch
                    { }
                }
            }
            else if (zeroMeansYes)
                return true;
            return false;
        }
        #endregion
    }
}
