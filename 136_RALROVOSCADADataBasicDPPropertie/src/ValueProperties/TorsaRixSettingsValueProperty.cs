/*
 * Holds history storage settings for a data point, marked obsolete, and ties them to the TorsaRix
 * infrastructure at run time. TorsaRixSettingsValue is the settings value, with value equality,
 * cloning and attribute-based serialization. It has a mode, two intervals, the names of the stored
 * and reference properties, storage key pairs, a decimal-place count and an optional type cast.
 * TorsaRixSettingsValueProperty keeps one such value under the base class's lock and clones it on
 * each locked get and set. On Start and Stop it registers and unregisters itself with the
 * infrastructure found through the server environment.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.Data.BasicDPProperties.TorsaRix;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [System.Obsolete("Use RALROVO.Data.HistoryProperties.*")]
    [SerializationGuid("4E30CFC1-E21C-4536-AF42-DF8AFEF5C444")]
    public struct TorsaRixSettingsValue : IRalrovoSerializable
    {
        /// <summary>
        /// Mode None, zero intervals, "Output" as stored property and no keys or type cast;
        /// ReadFrom, by contrast, defaults a missing mode to Sampling.
        /// </summary>
        public static readonly TorsaRixSettingsValue Empty = new TorsaRixSettingsValue(
            HistoryMode.None, TimeSpan.Zero, TimeSpan.Zero, "Output", null, null, 0, null)
        ;
        /// <summary>
        /// Variable that defines the mode in which the data will be stored to the database
        /// </summary>
        public HistoryMode Mode;

        /// <summary>
        /// Variable that defines the interval in which the data point will be stored to the database
        /// </summary>
        public TimeSpan Interval;

        /// <summary>
        /// Variable that defines the minimal time between two points stored in database - for hysteresis purposes
        /// </summary>
        public TimeSpan MinHystChangeRate;

        /// <summary>
        /// The value of this property will be stored in db. "AnalogOutput" for example.
        /// </summary>
        public string NameOfPropertyToStore;

        /// <summary>
        /// The hysteresis will be computed on this value. "Output" for example.
        /// </summary>
        public string NameOfPropertyAsHystReference;

        /// <summary>
        /// Collection of keys that property will be stored in DB as.
        /// </summary>
        public Db.Server.Shared.KeyValuePair[] Keys;

        /// <summary>
        /// Read back as 0 when the "ddp" attribute is absent.
        /// </summary>
        public int DecimalPlacesForDouble;

        /// <summary>
        /// Optional; null means no cast, and both equality and Clone handle null.
        /// </summary>
        public TypeCast ExplicitTypeCast;

        public TorsaRixSettingsValue(
              HistoryMode mode
            , TimeSpan interval
            , TimeSpan minHystChangeRate
            , string nameOfPropertyToStore
            , string nameOfPropertyAsHystReference
            , Db.Server.Shared.KeyValuePair[] keys
            , int decimalPlacesForDouble

            , TypeCast explicitTypecast)
        {
            Mode = mode;
            Interval = interval;
            MinHystChangeRate = minHystChangeRate;
            NameOfPropertyToStore = nameOfPropertyToStore;
            NameOfPropertyAsHystReference = nameOfPropertyAsHystReference;
            // Keys pass through KeyValuePair.Clone, here and again in Clone(), rather than being
            // stored as given.
            Keys = Db.Server.Shared.KeyValuePair.Clone(keys);
            DecimalPlacesForDouble = decimalPlacesForDouble;
            ExplicitTypeCast = explicitTypecast;
        }

        public TorsaRixSettingsValue Clone()
        {
            return new TorsaRixSettingsValue(
                Mode
                , Interval
                , MinHystChangeRate
                , NameOfPropertyToStore
                , NameOfPropertyAsHystReference
                , Db.Server.Shared.KeyValuePair.Clone(Keys)
                , DecimalPlacesForDouble

                , ExplicitTypeCast != null ? ExplicitTypeCast.Clone() : null
            );
        }

        /// <summary>
        /// Compares mode, both intervals, both names (string ==) and decimal places first. Then it
        /// compares the type cast, with null allowed on either side, and last the key arrays
        /// through KeyValuePair.Equals.
        /// </summary>
        public static bool operator ==(TorsaRixSettingsValue x, TorsaRixSettingsValue y)
        {
            if (x.Mode == y.Mode && x.Interval == y.Interval && x.MinHystChangeRate == y.MinHystChangeRate
                && x.NameOfPropertyToStore == y.NameOfPropertyToStore && x.NameOfPropertyAsHystReference == y.NameOfPropertyAsHystReference
                && x.DecimalPlacesForDouble == y.DecimalPlacesForDouble
                )
            {
                var etcEq = true;
                if (x.ExplicitTypeCast != null)
                {
                    // Reached only with a non-null left cast, so a null right cast is handled by
                    // that cast's Equals.
                    etcEq = x.ExplicitTypeCast.Equals(y.ExplicitTypeCast);
                }
                else
                {
                    etcEq = y.ExplicitTypeCast == null;
                }
                return etcEq && Db.Server.Shared.KeyValuePair.Equals(x.Keys, y.Keys);
            }
            return false;
        }



        public static bool operator !=(TorsaRixSettingsValue x,
                                        TorsaRixSettingsValue y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is TorsaRixSettingsValue)) return false;
            return this == (TorsaRixSettingsValue)obj;
        }

        public override int GetHashCode()
        {
            // Sums both intervals in milliseconds and the hashes of keys with a non-null Key and
            // Value. For example, Interval 1 s and MinHystChangeRate 500 ms give 1500 before keys;
            // mode, names and the type cast add nothing.
            int val = (int)Interval.TotalMilliseconds;
            val += (int)MinHystChangeRate.TotalMilliseconds;
            if (Keys != null)
            {
                for (int i = 0; i < Keys.Length; i++)
                {
                    if (Keys[i] != null && Keys[i].Key != null && Keys[i].Value != null)
                    {
                        val += Keys[i].GetHashCode();
                    }
                }
            }
            return val;
        }

        public override string ToString()
        {
            return String.Format("Mode: {0} Pairs: {1}", Mode, Db.Server.Shared.KeyValuePair.ToString(Keys));
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "torsaRixSettingsValue"; }
        }

        public void ReadFrom(IReader reader)
        {
            // Missing attributes fall back to mode Sampling, zero intervals, storeProp "Output",
            // an empty hystRefProp and ddp 0. The cast is null unless "tc" reads back as a
            // TypeCast.
            Mode = reader.ReadValueAsAttribute<HistoryMode>(NamespaceConstants.Basic_DP_Properties, "mode", HistoryMode.Sampling);
            Interval = reader.ReadValueAsAttribute<TimeSpan>(NamespaceConstants.Basic_DP_Properties, "interval", TimeSpan.Zero);
            MinHystChangeRate = reader.ReadValueAsAttribute<TimeSpan>(NamespaceConstants.Basic_DP_Properties, "minChangeRate", TimeSpan.Zero);
            NameOfPropertyToStore = reader.ReadValueAsAttribute<string>(NamespaceConstants.Basic_DP_Properties, "storeProp", "Output");
            NameOfPropertyAsHystReference = reader.ReadValueAsAttribute<string>(NamespaceConstants.Basic_DP_Properties, "hystRefProp", String.Empty);
            DecimalPlacesForDouble = reader.ReadValueAsAttribute<int>(NamespaceConstants.Basic_DP_Properties, "ddp", 0);
            ExplicitTypeCast = reader.ReadAbstractObject(NamespaceConstants.Basic_DP_Properties, "tc") as TypeCast;
            System.Collections.Generic.IList<Db.Server.Shared.KeyValuePair> keysList =
                reader.ReadListOfObjects<Db.Server.Shared.KeyValuePair>(NamespaceConstants.Basic_DP_Properties, "keys");
            // The list reader's result is copied into a new array; a null list leaves Keys null.
            if (keysList != null)
            {
                Keys = new Db.Server.Shared.KeyValuePair[keysList.Count];
                for (int i = 0; i < keysList.Count; i++)
                {
                    Keys[i] = keysList[i];
                }
            }
            else
            {
                Keys = null;
            }
        }

        public System.Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            // Empty or null names, a null cast and a null or empty key array are not written. With
            // ReadFrom's defaults, a null NameOfPropertyToStore reads back as "Output" and a null
            // NameOfPropertyAsHystReference reads back as an empty string.
            writer.WriteValueAsAttribute<HistoryMode>(NamespaceConstants.Basic_DP_Properties, "mode", Mode);
            writer.WriteValueAsAttribute<TimeSpan>(NamespaceConstants.Basic_DP_Properties, "interval", Interval);
            writer.WriteValueAsAttribute<TimeSpan>(NamespaceConstants.Basic_DP_Properties, "minChangeRate", MinHystChangeRate);
            if (!string.IsNullOrEmpty(NameOfPropertyToStore))
            {
                writer.WriteValueAsAttribute<string>(NamespaceConstants.Basic_DP_Properties, "storeProp", 
                    NameOfPropertyToStore);
            }
            if (!string.IsNullOrEmpty(NameOfPropertyAsHystReference))
            {
                writer.WriteValueAsAttribute<string>(NamespaceConstants.Basic_DP_Properties, "hystRefProp", 
                    NameOfPropertyAsHystReference);
            }
            writer.WriteValueAsAttribute<int>(NamespaceConstants.Basic_DP_Properties, "ddp", DecimalPlacesForDouble, 0);
            if (ExplicitTypeCast != null)
            {
                writer.WriteAbstractObject(NamespaceConstants.Basic_DP_Properties, "tc", ExplicitTypeCast);
            }
            if (Keys != null && Keys.Length > 0)
            {
                writer.WriteListOfObjects<Db.Server.Shared.KeyValuePair>(NamespaceConstants.Basic_DP_Properties, "keys", Keys);
            }
        }

        #endregion

        /// <summary>
        /// Builds the id keys used to fetch data in two passes. The first counts keys with IsId,
        /// leaving out a "propname" key (any letter case) unless includePropName is set. The second
        /// allocates that many and copies each into a new KeyValuePair marked as id. The value of a
        /// propname id key goes to propertyName, with the last one winning, whether or not it is
        /// included, and the result is null when no key qualifies.
        /// </summary>
        internal Db.Server.Shared.KeyValuePair[] ExtractKeysToGetData(out string propertyName, bool includePropName, bool useOutputAsDefaultPropName)
        {
            propertyName = null;
            Db.Server.Shared.KeyValuePair[] keysToGetData = null;
            if (Keys != null && Keys.Length > 0)
            {
                int keysLength = 0;
                for (int i = 0; i < Keys.Length; i++)
                {
                    if (Keys[i].IsId)
                    {
                        // For example, with keys {IsId PropName=Analog, IsId Dev=7, non-id Unit=V}
                        // and includePropName false, the count is 1; the result is [Dev=7] and
                        // propertyName is "Analog".
                        if (includePropName || Keys[i].Key.ToLower() != "propname")
                        {
                            keysLength++;
                        }
                    }
                }
                // When the propname key is the only id key and includePropName is false, the count
                // is 0, the second pass is skipped and propertyName stays null.
                if (keysLength > 0)
                {
                    keysToGetData = new Db.Server.Shared.KeyValuePair[keysLength];
                    keysLength = 0;
                    for (int i = 0; i < Keys.Length; i++)
                    {
                        if (Keys[i].IsId)
                        {
                            if (Keys[i].Key.ToLower() == "propname")
                            {
                                propertyName = Keys[i].Value;
                            }
                            if (includePropName || Keys[i].Key.ToLower() != "propname")
                            {
                                keysToGetData[keysLength++] = new Db.Server.Shared.KeyValuePair(true, Keys[i].Key, Keys[i].Value);
                            }
                        }
                    }
                }
            }
            // Falls back to "Output" only when no propname id key supplied a name and the caller
            // asks for the default.
            if (propertyName == null && useOutputAsDefaultPropName)
            {
                propertyName = "Output";
            }
            return keysToGetData;
        }
    }

    [System.Obsolete("Use RALROVO.Data.HistoryProperties.*")]
    [SerializationGuid("689E32FA-24A2-448E-9374-6158E6E6CB15")]
    public class TorsaRixSettingsValueProperty : DPValueProperty
    {
        public const string PropertyName = "TorsaRix_V1";
        private static readonly Type[] m_SupportedGetTypes = new[] { typeof(TorsaRixSettingsValue) };
        private static readonly Type[] m_SupportedSetTypes = new[] { typeof(TorsaRixSettingsValue) };

        private HysteresisContext m_HysteresisContext;
        /// <summary>
        /// Stored settings; the locked getters return clones and sets store a clone.
        /// </summary>
        private TorsaRixSettingsValue m_Value;

        public TorsaRixSettingsValue Value
        {
            // Returns the stored struct without Clone(), so its Keys field refers to the same
            // array this property holds.
            get { return m_Value; }
            private set { m_Value = value; }
        }

        internal HysteresisContext HysteresisContext
        {
            get { return m_HysteresisContext; }
            set { m_HysteresisContext = value; }
        }

        public TorsaRixSettingsValueProperty(DataPoint parentDataPoint)
            : this("???", parentDataPoint)
        {
        }

        public TorsaRixSettingsValueProperty(string name, DataPoint parentDataPoint)
            : base(name, String.Empty, parentDataPoint)
        {
        }

        public TorsaRixSettingsValueProperty(string name, DataPoint parentDataPoint, TorsaRixSettingsValue torsaRixSettingsValue)
            : base(name, String.Empty, parentDataPoint)
        {
            Value = torsaRixSettingsValue;
        }


        /// <summary>
        /// True: this is a server property, and Start throws when it is started without a server
        /// environment.
        /// </summary>
        /// <summary>History settings, as 263's file history settings.</summary>
        public override bool IsDefinitionProperty
        {
            get { return true; }
        }

        public override bool IsServerProperty
        {
            get { return true; }
        }

        public override Type[] SupportedGetTypes
        {
            get { return m_SupportedGetTypes; }
        }

        public override Type[] SupportedSetTypes
        {
            get { return m_SupportedSetTypes; }
        }

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);
            if (t == typeof(TorsaRixSettingsValue))
            {
                return m_Value.Clone();
            }
            else
            {
                throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
            }
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes
            , bool initOnly)
        {
            CheckSetValue(value);

            // True when the attributes changed, so the event fires even for equal settings.
            bool sendValueChanged = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);

            var newValue = (TorsaRixSettingsValue)value;
            // Uses the struct's == operator above, so only a compared field difference stores a
            // clone.
            if (m_Value != newValue)
            {
                sendValueChanged = true;
                m_Value = newValue.Clone();
            }

            if (sendValueChanged)
            {
                LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
            }
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return m_Value.Clone();
        }

        public override void Start(RunCommand runCommand, IServerEnvironment serverEnvironment, 
            ILocalRunServices localRunServices)
        {
            // A null server environment means the project is being started on a client and throws.
            // With an environment, the property registers only when runCommand includes the
            // ProcessVariables flag, and it throws when the infrastructure lookup returns null.
            if (serverEnvironment != null)
            {
                if ((runCommand & RunCommand.ProcessVariables) == (RunCommand.ProcessVariables))
                {
                    TorsaRixInfrastructure infrastructure = TorsaRixInfrastructure.GetTorsaRixInfrastructureFromKernelVolatileStorage(serverEnvironment);

                    if (infrastructure != null)
                    {
                        infrastructure.RegisterProperty(this, localRunServices);
                    }
                    else
                    {
                        throw new ApplicationException("TorsaRixSettings.Start() - infrastructure cannot be null");
                    }
                }
            }
            else
            {
                throw new ApplicationException("Cannot start project on a client.");
            }
        }

        public override void Stop(IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            // Unregisters whenever a server environment is given, without the run-command check
            // that Start makes; a null environment does nothing here rather than throwing.
            if (serverEnvironment != null)
            {
                TorsaRixInfrastructure infrastructure = TorsaRixInfrastructure.GetTorsaRixInfrastructureFromKernelVolatileStorage(serverEnvironment);

                if (infrastructure != null)
                {
                    infrastructure.UnregisterProperty(this, localRunServices);
                }
                else
                {
                    throw new ApplicationException("TorsaRixSettings.Stop() - infrastructure cannot be null");
                }
            }
        }

        public override string DefaultName
        {
            get { return "torsaRixSettingsValueProp"; }
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            // Read after the base content, mirroring the write order below.
            m_Value = reader.ReadObject<TorsaRixSettingsValue>(NamespaceConstants.Basic_DP_Properties, "v");
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            writer.WriteObject(NamespaceConstants.Basic_DP_Properties, "v", m_Value);
        }

        public override string ToString()
        {
            // Store property, mode and interval on the first line, then the key pairs on the next.
            return string.Format("Store: {0}, Mode:{1}, Interval: {2}\r\n{3}", 
                m_Value.NameOfPropertyToStore, m_Value.Mode, m_Value.Interval, Db.Server.Shared.KeyValuePair.ToString(m_Value.Keys));
        }
    }

    [System.Obsolete("Use RALROVO.Data.HistoryProperties.*")]
    public class TorsaRixSettingsValuePropertyDescription : Shared.Plugins.DPProperties.DPPropertyDescription
    {
        public TorsaRixSettingsValuePropertyDescription() : base("JalmeDor Db settings")
        {
        }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Expects the name at [0] and the parent DataPoint at [1]; m_Value stays
            // default(TorsaRixSettingsValue), not Empty.
            return new TorsaRixSettingsValueProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
        }
    }
}
