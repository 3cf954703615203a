/*
 * Describes a connection profile for a TorsaRix store and the save parameters it carries, both
 * serializable under the store-db namespace. TorsaRixSaveParams holds key pairs to add, key names
 * to remove and a decimal count; GetKeys merges these with keys passed in by a caller, and its
 * static helpers intersect and subtract key arrays. TorsaRixProfile extends HistoryProfile with
 * server address, credentials, queue and overflow-buffer settings and flags, nests one
 * TorsaRixSaveParams under "saveParams", and offers CreateDefault for a populated starting
 * instance.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Db.Server.Shared;

// ReSharper disable once CheckNamespace

namespace RALROVO.SCADA.History.BasicPack.Shared
{
    [SerializationGuid("8717B8AF-6903-44BB-B348-BD4CA1778831")]
    public class TorsaRixSaveParams : IRalrovoSerializable
    {
        /// <summary>
        /// Used as the fallback when the "dec" attribute is missing on read.
        /// </summary>
        public const int DefaultDecimalsForDouble = 2;
        /// <summary>
        /// Key pairs added after the caller's keys in GetKeys; null means none.
        /// </summary>
        public KeyValuePair[] KeyAddSet;
        /// <summary>
        /// Key names stripped from the caller's keys in GetKeys; null means none.
        /// </summary>
        public string[] KeyRemoveSet;

        public int DecimalPlacesForDouble;

        /// <summary>
        /// Builds a new instance with both key arrays passed through the cloning helpers and the
        /// decimal count copied.
        /// </summary>
        public TorsaRixSaveParams Clone() =>
        new TorsaRixSaveParams()
        {
            KeyAddSet = KeyValuePair.Clone(KeyAddSet),
            KeyRemoveSet = ArrayHelpers.ShallowCopy(KeyRemoveSet),
            DecimalPlacesForDouble = DecimalPlacesForDouble
        };

        /// <summary>
        /// Works in three steps. It copies the parent keys, strips every pair whose Key is in
        /// KeyRemoveSet, then appends KeyAddSet, with idKeysOnly keeping only pairs marked IsId in
        /// both copy steps. Because removal runs before the additions, KeyRemoveSet never strips
        /// this instance's own KeyAddSet entries. Example: parent [a(id), b], remove ["b"], add
        /// [c(id), d] gives [a, c, d], or [a, c] with idKeysOnly. No deduplication is done, so a
        /// key in both parent and add sets appears twice.
        /// </summary>
        public KeyValuePair[] GetKeys(KeyValuePair[] parentKeysToMerge, bool idKeysOnly)
        {
            var set = new List<KeyValuePair>();

            if (parentKeysToMerge != null)
            {
                if (idKeysOnly)
                {
                    for (int i = 0; i < parentKeysToMerge.Length; i++)
                    {
                        if (parentKeysToMerge[i].IsId)
                        {
                            set.Add(parentKeysToMerge[i]);
                        }
                    }
                }
                else
                {
                    set.AddRange(parentKeysToMerge);
                }
            }
            if (this.KeyRemoveSet != null)
            {
                foreach (var key in this.KeyRemoveSet)
                {
                    // Removes by key name alone, so all parent pairs with that key go, whatever
                    // their value.
                    set.RemoveAll(v => v.Key == key);
                }
            }

            if (this.KeyAddSet != null)
            {
                if (idKeysOnly)
                {
                    for (int i = 0; i < this.KeyAddSet.Length; i++)
                    {
                        if (this.KeyAddSet[i].IsId)
                        {
                            set.Add(this.KeyAddSet[i]);
                        }
                    }
                }
                else
                {
                    set.AddRange(this.KeyAddSet);
                }
            }

            return set.ToArray();
        }

        /// <summary>
        /// Returns the items of firstKeys that equal some item of secondKeys, in firstKeys order.
        /// The break adds each first item at most once per position, but repeated items in
        /// firstKeys each appear. Both arrays must be non-null, or reading Length throws.
        /// </summary>
        public static KeyValuePair[] GetDuplicateKeyValuePairs(KeyValuePair[] firstKeys, KeyValuePair[] secondKeys)
        {
            var s = new List<KeyValuePair>();
            for (int i = 0; i < firstKeys.Length; i++)
            {
                for (int j = 0; j < secondKeys.Length; j++)
                {
                    if (secondKeys[j].Equals(firstKeys[i]))
                    {
                        s.Add(firstKeys[i]);
                        break;
                    }
                }
            }

            return s.ToArray();
        }

        /// <summary>
        /// Same intersection for key names. Both arrays must be non-null, and secondKeys must hold
        /// no null element, since Equals is called on it.
        /// </summary>
        public static string[] GetDuplicateKeys(string[] firstKeys, string[] secondKeys)
        {
            var s = new List<string>();
            for (var i = 0; i < firstKeys.Length; i++)
            {
                for (var j = 0; j < secondKeys.Length; j++)
                {
                    if (secondKeys[j].Equals(firstKeys[i]))
                    {
                        s.Add(firstKeys[i]);
                        break;
                    }
                }
            }

            return s.ToArray();
        }

        /// <summary>
        /// If either argument is null, the source reference comes back unchanged. Otherwise the
        /// method works on a copy: for each source item equal to any removeSet entry, List.Remove
        /// deletes the first equal item left. Example: source [x, y, x] with removeSet [x] removes
        /// one x at index 0 and another at index 2, leaving [y], so every occurrence goes.
        /// </summary>
        public static KeyValuePair[] RemoveKeyValuePairs(KeyValuePair[] source, KeyValuePair[] removeSet)
        {
            if (source != null && removeSet != null)
            {
                var s = new List<KeyValuePair>(source);
                for (var i = 0; i < source.Length; i++)
                {
                    for (var j = 0; j < removeSet.Length; j++)
                    {
                        if (source[i].Equals(removeSet[j]))
                        {
                            s.Remove(source[i]);
                            break;
                        }
                    }
                }

                return s.ToArray();
            }
            else return source;
        }

        /// <summary>
        /// Same subtraction for key names. A null argument returns source as is, and null elements
        /// in source throw when Equals is called on them.
        /// </summary>
        public static string[] RemoveKeys(string[] source, string[] removeSet)
        {
            if (source != null && removeSet != null)
            {
                var s = new List<string>(source);
                for (var i = 0; i < source.Length; i++)
                {
                    for (var j = 0; j < removeSet.Length; j++)
                    {
                        if (source[i].Equals(removeSet[j]))
                        {
                            s.Remove(source[i]);
                            break;
                        }
                    }
                }

                return s.ToArray();
            }
            else return source;
        }

        public string DefaultName =>
            "dbSaveParams";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            // A missing "dec" attribute gives DefaultDecimalsForDouble, which is 2.
            DecimalPlacesForDouble = reader.ReadValueAsAttribute(TorsaRixProfile.TorsaRixConfigurationProfileXmlNamespace,
                "dec", DefaultDecimalsForDouble);
            var keyset = reader.ReadListOfObjects<KeyValuePair>(TorsaRixProfile.TorsaRixConfigurationProfileXmlNamespace,
                "kvps", "kvp", null);
            // Assigns the key arrays only when their lists are present, so reading into an
            // existing instance keeps its earlier arrays when a list is absent.
            if (keyset != null)
            {
                KeyAddSet = new List<KeyValuePair>(keyset).ToArray();
            }

            var removeset = reader.ReadListOfValues<string>(TorsaRixProfile.TorsaRixConfigurationProfileXmlNamespace,
                "krs", "kr");
            if (removeset != null)
            {
                KeyRemoveSet = new List<string>(removeset).ToArray();
            }
        }

        public void WriteTo(IWriter writer)
        {
            // The decimal count is always written; the two key lists are written only when
            // non-null.
            writer.WriteValueAsAttribute(TorsaRixProfile.TorsaRixConfigurationProfileXmlNamespace, "dec", DecimalPlacesForDouble);

            if (this.KeyAddSet != null)
            {
                writer.WriteListOfObjects(TorsaRixProfile.TorsaRixConfigurationProfileXmlNamespace, "kvps", "kvp",
                    this.KeyAddSet);
            }
            if (this.KeyRemoveSet != null)
            {
                writer.WriteListOfValues(TorsaRixProfile.TorsaRixConfigurationProfileXmlNamespace, "krs", "kr", this.KeyRemoveSet);
            }
        }
    }

    [SerializationGuid("2FEB23DB-F183-4CEA-B8D3-A42231A3B650")]
    public class TorsaRixProfile : HistoryProfile
    {
        private const string DefaultTorsaRixServerUrl = "http://localhost:9876/TorsaRixAccess";

        public const string TorsaRixConfigurationProfileXmlNamespace =
            "http://config.example/scada/store-db-config";

        //----member variables--------
        static TimeSpan m_DefaultCommTimeout = TimeSpan.FromSeconds(30);

        public static readonly TimeSpan m_DefaultSavePeriod = TimeSpan.FromMinutes(5);

        private string m_Name;
        private string m_Url;
        private string m_UserName;
        private PasswordEntry m_Password;
        private int m_MaxValueRecordsInOneSave;
        private int m_MaxValueRecordsQueueLength;
        private bool m_FileOverflowBuffersEnabled;
        private string m_OverflowBuffersPath;
        private int m_OverflowBuffersMaxSize;
        private TimeSpan m_CommunicationTimeout;
        private bool m_ReadOnly;
        private TorsaRixSaveParams m_SaveParams;
        private bool m_AsyncGetDataUnsupported;
        private bool m_UseSourcePropertyTimestamp;

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public string Url
        {
            get { return m_Url; }
            set { m_Url = value; }
        }

        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        public PasswordEntry Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        public int MaxValueRecordsInOneSave
        {
            get { return m_MaxValueRecordsInOneSave; }
            set { m_MaxValueRecordsInOneSave = value; }
        }

        public int MaxValueRecordsQueueLength
        {
            get { return m_MaxValueRecordsQueueLength; }
            set { m_MaxValueRecordsQueueLength = value; }
        }

        public Boolean FileOverflowBuffersEnabled
        {
            get { return m_FileOverflowBuffersEnabled; }
            set { m_FileOverflowBuffersEnabled = value; }
        }

        public String PathForOverflowBuffers
        {
            get { return m_OverflowBuffersPath; }
            set { m_OverflowBuffersPath = value; }
        }

        public Int32 OverflowBuffersMaxSize
        {
            get { return m_OverflowBuffersMaxSize; }
            set { m_OverflowBuffersMaxSize = value; }
        }

        public TimeSpan CommunicationTimeout
        {
            get { return m_CommunicationTimeout; }
            set { m_CommunicationTimeout = value; }
        }

        public bool ReadOnly
        {
            get { return m_ReadOnly; }
            set { m_ReadOnly = value; }
        }

        public TorsaRixSaveParams SaveParams
        {
            get { return m_SaveParams; }
            set { m_SaveParams = value; }
        }

        public Boolean AsyncGetDataUnsupported
        {
            get { return m_AsyncGetDataUnsupported; }
            set { m_AsyncGetDataUnsupported = value; }
        }

        public bool UseSourcePropertyTimestamp
        {
            get { return m_UseSourcePropertyTimestamp; }
            set { m_UseSourcePropertyTimestamp = value; }
        }

        //----constructors-----
        public TorsaRixProfile()
        {
        }

        /// <summary>
        /// Sets both Id and Name to the given name and fills in the default server address, a user
        /// name, a clear-text password entry, the 30-second timeout and empty save params. Queue
        /// and save limits stay zero, overflow buffers stay off, and Triggers comes from the base
        /// constructor.
        /// </summary>
        public static TorsaRixProfile CreateDefault(string name)
        {
            return new TorsaRixProfile
            {
                m_Id = name,
                m_Name = name,
                m_Url = DefaultTorsaRixServerUrl,
                m_UserName = "root",
                m_Password = new PasswordEntry(PasswordEncoding.ClearText, "root"),
                m_CommunicationTimeout = m_DefaultCommTimeout,
                m_SaveParams = new TorsaRixSaveParams()
            };
        }

        public override string DefaultName
        {
            get { return "torsaRixConfigProfile"; }
        }

        /// <summary>
        /// Only this class's fields and the base Id are read here; Access and Triggers keep
        /// whatever the constructor or a caller set. URL, user name and overflow path are read as
        /// elements, the rest as attributes or nested objects.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            m_Url = reader.ReadValueAsElement(TorsaRixConfigurationProfileXmlNamespace, "url", DefaultTorsaRixServerUrl);
            // A missing user name reads as "admin", not the name CreateDefault assigns.
            m_UserName = reader.ReadValueAsElement(TorsaRixConfigurationProfileXmlNamespace, "userName", "admin"); 

            m_OverflowBuffersPath = reader.ReadValueAsElement(TorsaRixConfigurationProfileXmlNamespace, "overflowBuffersPath", string.Empty);
            //attributes now:
            m_Id = reader.ReadValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "id", string.Empty);
            m_Name = reader.ReadValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "name", string.Empty);
            m_Password = reader.ReadObject<PasswordEntry>(TorsaRixConfigurationProfileXmlNamespace, "password");
            m_MaxValueRecordsInOneSave = reader.ReadValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "maxSaveCount", 0);
            m_MaxValueRecordsQueueLength =
                reader.ReadValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "maxQueueLen", 0);
            m_FileOverflowBuffersEnabled = reader.ReadValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "overflowBuffersEnabled", false);
            m_OverflowBuffersMaxSize =
                reader.ReadValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "overflowBuffersMaxSize", 0);
            // A missing commTimeout reads as zero, not the 30-second value CreateDefault uses.
            m_CommunicationTimeout = reader.ReadValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "commTimeout", TimeSpan.Zero);
            m_ReadOnly = reader.ReadValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "readOnly", false);
            // Save params come back as a nested object under "saveParams", read through
            // TorsaRixSaveParams.ReadFrom.
            m_SaveParams = reader.ReadObject<TorsaRixSaveParams>(TorsaRixConfigurationProfileXmlNamespace, "saveParams");
            m_AsyncGetDataUnsupported = reader.ReadValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "asyncGetDataUnsupported", false);
            m_UseSourcePropertyTimestamp = reader.ReadValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "useSourcePropertyTimestamp", false);
        }

        /// <summary>
        /// Writes the same names and element or attribute placement that ReadFrom reads, so a
        /// written profile reads back field for field. Access and Triggers are not written.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsElement(TorsaRixConfigurationProfileXmlNamespace, "url", m_Url);
            writer.WriteValueAsElement(TorsaRixConfigurationProfileXmlNamespace, "userName", m_UserName);

            writer.WriteValueAsElement(TorsaRixConfigurationProfileXmlNamespace, "overflowBuffersPath", m_OverflowBuffersPath);

            writer.WriteValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "id", m_Id);
            writer.WriteValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "name", m_Name);
            writer.WriteObject(TorsaRixConfigurationProfileXmlNamespace, "password", m_Password);
            writer.WriteValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "maxSaveCount", m_MaxValueRecordsInOneSave);
            writer.WriteValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "maxQueueLen", m_MaxValueRecordsQueueLength);
            writer.WriteValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "overflowBuffersEnabled", m_FileOverflowBuffersEnabled);
            writer.WriteValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "overflowBuffersMaxSize",
                m_OverflowBuffersMaxSize);
            writer.WriteValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "commTimeout", m_CommunicationTimeout);
            writer.WriteValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "readOnly", m_ReadOnly);
            // Nested TorsaRixSaveParams is written through its own WriteTo under "saveParams".
            writer.WriteObject(TorsaRixConfigurationProfileXmlNamespace, "saveParams", m_SaveParams);
            writer.WriteValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "asyncGetDataUnsupported", m_AsyncGetDataUnsupported);
            writer.WriteValueAsAttribute(TorsaRixConfigurationProfileXmlNamespace, "useSourcePropertyTimestamp", m_UseSourcePropertyTimestamp);
        }
    }
}
