/*
 * Holds the contents of an EDE data set: header properties, three lookup tables keyed by unsigned
 * code (state texts, object types, unit texts) and an ordered list of records. Each table keeps
 * the first item added for a key, so later adds for that key leave it untouched; removing or
 * clearing is the way to replace one. Record queries read object-type and device obj.-instance
 * through Record.TryGetValue and return arrays, so later changes to the list don't affect a result
 * already returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Bacnet.Ede
{
    public class Model
    {
        private Dictionary<uint, StateTextsItem> m_StateTexts;

        private Dictionary<uint, ObjectTypeItem> m_ObjectTypes;

        private Dictionary<uint, UnitTextItem> m_UnitTexts;

        private List<Record> m_Records;

        public string ProjectName { get; set; }

        public double VersionOfReferenceFile { get; set; }

        public string TimeStampOfLastChange { get; set; }

        public string AuthorOfLastChange { get; set; }

        public double VersionOfLayout { get; set; }

        /// <summary>
        /// These expose the live Values views of the tables, not copies, so they reflect later adds
        /// and removes.
        /// </summary>
        public IEnumerable<StateTextsItem> StateTexts => m_StateTexts?.Values;

        public IEnumerable<ObjectTypeItem> ObjectTypes => m_ObjectTypes?.Values;

        public IEnumerable<UnitTextItem> UnitTexts => m_UnitTexts?.Values;

        public IEnumerable<Record> Records => m_Records;

        /// <summary>
        /// The user becomes AuthorOfLastChange; an EDE import can overwrite it from an
        /// AUTHOR_OF_LAST_CHANGE row.
        /// </summary>
        public Model(string user)
        {
            this.AuthorOfLastChange = user;
            this.m_StateTexts = new Dictionary<uint, StateTextsItem>();
            this.m_UnitTexts = new Dictionary<uint, UnitTextItem>();
            this.m_ObjectTypes = new Dictionary<uint, ObjectTypeItem>();
            this.m_Records = new List<Record>();
        }

        /// <summary>
        /// Returns null rather than throwing when the reference number is unknown.
        /// </summary>
        public StateTextsItem GetStateTexts(uint referenceNumber)
        {
            if (this.m_StateTexts.TryGetValue(referenceNumber, out StateTextsItem stateTextsItem))
            {
                return stateTextsItem;
            }
            return null;
        }

        /// <summary>
        /// Returns the stored item for the reference number; if one already exists, the given texts
        /// are ignored and the existing item comes back.
        /// </summary>
        public StateTextsItem AddStateTexts(uint referenceNumber, IEnumerable<string> stateTexts)
        {
            if (!this.m_StateTexts.ContainsKey(referenceNumber))
            {
                this.m_StateTexts.Add(referenceNumber, new StateTextsItem(referenceNumber, stateTexts));
            }
            return m_StateTexts[referenceNumber];
        }

        /// <summary>
        /// Null is ignored, and an item whose ReferenceNumber is already present is dropped rather
        /// than replacing the stored one.
        /// </summary>
        public void AddStateTexts(StateTextsItem stateTextsItem)
        {
            if (stateTextsItem == null)
            {
                return;
            }
            if (!this.m_StateTexts.ContainsKey(stateTextsItem.ReferenceNumber))
            {
                this.m_StateTexts.Add(stateTextsItem.ReferenceNumber, stateTextsItem);
            }
        }

        /// <summary>
        /// An unknown reference number is a no-op.
        /// </summary>
        public void RemoveStateTexts(uint referenceNumber)
        {
            if (m_StateTexts.ContainsKey(referenceNumber))
            {
                m_StateTexts.Remove(referenceNumber);
            }
        }

        public void ClearStateTexts()
        {
            this.m_StateTexts.Clear();
        }

        public UnitTextItem GetUnitText(uint code)
        {
            if (this.m_UnitTexts.TryGetValue(code, out UnitTextItem stateTextsItem))
            {
                return stateTextsItem;
            }
            return null;
        }

        /// <summary>
        /// Follows the same first-wins rule as AddStateTexts: for an existing code, the stored item
        /// is returned and unitText is discarded.
        /// </summary>
        public UnitTextItem AddUnitText(uint code, string unitText)
        {
            if (!this.m_UnitTexts.ContainsKey(code))
            {
                this.m_UnitTexts.Add(code, new UnitTextItem(code, unitText));
            }
            return m_UnitTexts[code];
        }

        public void AddUnitText(UnitTextItem unitTextItem)
        {
            if (unitTextItem == null)
            {
                return;
            }
            if (!this.m_UnitTexts.ContainsKey(unitTextItem.Code))
            {
                this.m_UnitTexts.Add(unitTextItem.Code, unitTextItem);
            }
        }

        public void RemoveUnitText(uint code)
        {
            if (m_UnitTexts.ContainsKey(code))
            {
                m_UnitTexts.Remove(code);
            }
        }

        public void ClearUnitTexts()
        {
            this.m_UnitTexts.Clear();
        }

        public ObjectTypeItem GetObjectType(uint code)
        {
            if (this.m_ObjectTypes.TryGetValue(code, out ObjectTypeItem stateTextsItem))
            {
                return stateTextsItem;
            }
            return null;
        }

        /// <summary>
        /// Returns the item stored for code, which is the existing one whenever the code was
        /// already present, whatever objectType is.
        /// </summary>
        public ObjectTypeItem AddObjectType(uint code, string objectType)
        {
            if (!this.m_ObjectTypes.ContainsKey(code))
            {
                this.m_ObjectTypes.Add(code, new ObjectTypeItem(code, objectType));
            }
            return m_ObjectTypes[code];
        }

        public void AddObjectType(ObjectTypeItem objectTypeItem)
        {
            if (objectTypeItem == null)
            {
                return;
            }
            if (!this.m_ObjectTypes.ContainsKey(objectTypeItem.Code))
            {
                this.m_ObjectTypes.Add(objectTypeItem.Code, objectTypeItem);
            }
        }

        public void RemoveObjectType(uint code)
        {
            if (m_ObjectTypes.ContainsKey(code))
            {
                m_ObjectTypes.Remove(code);
            }
        }

        public void ClearObjectTypes()
        {
            this.m_ObjectTypes.Clear();
        }

        /// <summary>
        /// Records are neither deduplicated nor validated here, so the same record can be added
        /// twice.
        /// </summary>
        public void AddRecord(Record record)
        {
            this.m_Records.Add(record);
        }

        public void ClearRecords()
        {
            this.m_Records.Clear();
        }

        /// <returns>device record</returns>
        public IEnumerable<Record> GetDeviceRecords()
        {
            // A record is a device record when its object-type converts to the unsigned value 8.
            // Records without object-type are left out of both this method and GetVariableRecords.
            return m_Records.Where(record => record.TryGetValue("object-type", out uint objectType) && objectType == 8).ToArray();
        }

        /// <returns>non-device records</returns>
        public IEnumerable<Record> GetVariableRecords()
        {
            return m_Records.Where(record => record.TryGetValue("object-type", out uint objectType) && objectType != 8).ToArray();
        }

        /// <returns>non-device records linked to given device object instance</returns>
        public IEnumerable<Record> GetVariableRecords(uint deviceObjInstance)
        {
            // Both object-type and device obj.-instance must be present and convert to uint, and
            // the instance must equal deviceObjInstance.
            return m_Records.Where(record => record.TryGetValue("object-type", out uint objectType) && objectType != 8 && record.TryGetValue("device obj.-instance", out uint deviceObjectInstance) && deviceObjectInstance == deviceObjInstance).ToArray();
        }

        /// <summary>
        /// Collects the distinct parameter ids used by any record, keeping only ids listed in
        /// ParameterInfosDictionary, so other imported column names are left out. The order comes
        /// from the HashSet and is not guaranteed to follow record order.
        /// </summary>
        public IEnumerable<string> GetUsedParameterIds()
        {
            HashSet<string> uniqueParameterIds = new HashSet<string>();
            foreach (Record record in m_Records)
            {
                IEnumerable<string> parameterIds = record.GetParameterIds();
                if (parameterIds != null)
                {
                    foreach (string parameterId in parameterIds)
                    {
                        if (!uniqueParameterIds.Contains(parameterId) && ParameterInfos.ParameterInfosDictionary.ContainsKey(parameterId))
                        {
                            uniqueParameterIds.Add(parameterId);
                        }
                    }
                }
            }
            return uniqueParameterIds.ToArray();
        }

        /// <summary>
        /// Clears every table and the records but leaves the header properties as they are.
        /// </summary>
        public void ClearAll()
        {
            this.ClearStateTexts();
            this.ClearUnitTexts();
            this.ClearObjectTypes();
            this.ClearRecords();
        }
    }
}
