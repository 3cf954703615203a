/*
 * Forwards a data point value to a value property of another data point, identified by that data
 * point's Guid and a property name. The reference is stored by the constructor, by
 * InitializeReferenceData or by ReadFrom, and Initialize resolves it to a live property by looking
 * it up in the data point collection. Until it is resolved, every forwarding member throws through
 * CheckReferencedProperty. The public get and set entry points are overridden to call the
 * referenced property, so the base class's lock-held template methods are not reached here and
 * throw MissingMethodException.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("D9AA3A08-0635-4556-8F38-E9D8179F7D09")]
    public class ReferenceValueProperty : DPValueProperty
    {
        private Guid m_ReferencedDpId = Guid.Empty;
        private String m_ReferencedPropertyName = null;
        /// <summary>
        /// Null until Initialize or ReadFrom sets it; every forwarding member needs it.
        /// </summary>
        private DPValueProperty m_ReferencedValueProperty = null;


        public Guid ReferencedDpId
        {
            get { return m_ReferencedDpId; }
            private set { m_ReferencedDpId = value; }
        }
     
        public String ReferencedPropertyName
        {
            get { return m_ReferencedPropertyName; }
            private set { m_ReferencedPropertyName = value; }
        }
        
        public DPValueProperty ReferencedValueProperty
        {
            get { return m_ReferencedValueProperty; }
        }


        public ReferenceValueProperty(DataPoint parentDataPoint)
            : this("???", String.Empty, parentDataPoint, Guid.Empty, null) {}


        public ReferenceValueProperty(string name, String unit, DataPoint parentDataPoint, Guid referencedDpId, string referencedPropertyName)
            : base(name, unit, parentDataPoint)
        {
            // With a null parent the ids are not stored, so the reference stays Guid.Empty and
            // null.
            if (parentDataPoint != null)
            {
                m_ReferencedDpId = referencedDpId;
                m_ReferencedPropertyName = referencedPropertyName;
            }
        }

        
        public override bool IsServerProperty
        {
            get { return false; }
        }

        /// <summary>
        /// Throws ArgumentNullException whenever the reference has not been resolved yet.
        /// </summary>
        private void CheckReferencedProperty()
        {
            if (m_ReferencedValueProperty == null)
            {
                throw new ArgumentNullException("m_ReferencedValueProperty cannot be null.");
            }
        }

        public override Type[] SupportedGetTypes
        {
            get
            {
                CheckReferencedProperty();
                return m_ReferencedValueProperty.SupportedGetTypes;
            }
        }

        public override Type[] SupportedSetTypes
        {
            get
            {
                CheckReferencedProperty();
                return m_ReferencedValueProperty.SupportedSetTypes;
            }
        }

        public override String Unit
        {
            get
            {
                CheckReferencedProperty();
                return m_ReferencedValueProperty.Unit;
            }

            // The setter discards the value; the unit always comes from the referenced property.
            set
            {
            }
        }

        /// <summary>
        /// Needs the id and name set beforehand. It throws ArgumentNullException when the data
        /// point or its named property is not found, with the parent's name in the message.
        /// </summary>
        public override void Initialize(DataPointsCollection dpCollection)
        {
            DataPoint dataPoint = dpCollection[m_ReferencedDpId];
            if (dataPoint == null)
            {
                throw new ArgumentNullException(string.Format("Reference property from \"{0}\" - \"{1}\" references nonexisting DP {2} looking for it's \"{3}\" property.",
                    m_ParentDataPoint.Name, m_ParentDataPoint.Id, m_ReferencedDpId, m_ReferencedPropertyName));
            }
            m_ReferencedValueProperty = dataPoint.ValueProperties[m_ReferencedPropertyName];
            if (m_ReferencedValueProperty == null)
            {
                throw new ArgumentNullException(String.Format("Reference property from \"{0}\" references DP's {1} nonexisting property \"{2}\".", 
                    m_ParentDataPoint.Name, m_ReferencedDpId, m_ReferencedPropertyName));
            }
        }

        /// <summary>
        /// Only stores the ids and does not resolve them, so Initialize has to run afterwards
        /// before any value access.
        /// </summary>
        public void InitializeReferenceData(Guid referencedDpId, string referencedPropertyName)
        {
            m_ReferencedDpId = referencedDpId;
            m_ReferencedPropertyName = referencedPropertyName;
        }
        /// <summary>
        /// Not reached, because GetValue and the typed getters below call the referenced property
        /// directly.
        /// </summary>
        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            throw new MissingMethodException("ReferenceValueProperty", "GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()");
        }

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            throw new MissingMethodException("ReferenceValueProperty", "GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)");
        }
        
        public override Object GetValue()
        {
            CheckReferencedProperty();
            return m_ReferencedValueProperty.GetValue();
        }

        
        public override Object GetValue(out ValuePropertyAttributes attributes)
        {
            CheckReferencedProperty();
            return m_ReferencedValueProperty.GetValue(out attributes);
        }

        
        public override T GetTypedValue<T>()
        {
            CheckReferencedProperty();
            return m_ReferencedValueProperty.GetTypedValue<T>();
        }

        public override T GetTypedValue<T>(out ValuePropertyAttributes attributes)
        {
            CheckReferencedProperty();
            return m_ReferencedValueProperty.GetTypedValue<T>(out attributes);
        }

        /// <summary>
        /// Writes into the referenced property; this property keeps no value of its own.
        /// </summary>
        public override void SetValue(Object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckReferencedProperty();
            m_ReferencedValueProperty.SetValue(value, attributes, initOnly);
        }


        public override Object GetTypedValue(Type[] prioritiezedAllowedTypes, out ValuePropertyAttributes attributes)
        {
            CheckReferencedProperty();
            return m_ReferencedValueProperty.GetTypedValue(prioritiezedAllowedTypes, out attributes);
        }
        
        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            throw new MissingMethodException("ReferenceValueProperty", "SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes)");
        }
        
        /// <summary>
        /// Attributes also come from the referenced property, as values do.
        /// </summary>
        public override ValuePropertyAttributes GetAttributes()
        {
            CheckReferencedProperty();
            return m_ReferencedValueProperty.GetAttributes();
        }


        public override string DefaultName
        {
            get { return "reference"; }
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            // Not reached, because ReadFrom and WriteTo are overridden whole instead of the base
            // content hooks.
            throw new MissingMethodException("ReferenceValueProperty", "ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess()");
        }

        public override void ReadFrom(IReader reader)
        {
            // Reads the name, then the ids with an empty string as the default property name, then
            // the referenced property object. A result that is not a DPValueProperty leaves the
            // field null through the as cast.
            base.DeserializeName(reader);
            m_ReferencedDpId = reader.ReadValueAsAttribute<Guid>(NamespaceConstants.Basic_DP_Properties, "refDpId", Guid.Empty);
            m_ReferencedPropertyName = StringHelper.InternSafe(reader.ReadValueAsAttribute<String>(NamespaceConstants.Basic_DP_Properties, "refPropName", String.Empty));
            m_ReferencedValueProperty = reader.ReadAbstractObjectProperty(NamespaceConstants.Basic_DP_Properties, "referencedProperty", new object[] { null }) as DPValueProperty;
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            throw new MissingMethodException("ReferenceValueProperty", "WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess()");
        }

        public override void WriteTo(IWriter writer)
        {
            // Always writes the ids, but writes the resolved property only when it is set, so a
            // property written before Initialize holds just the ids.
            base.SerializeNameIfNeeded(writer);
            writer.WriteValueAsAttribute<Guid>(NamespaceConstants.Basic_DP_Properties, "refDpId", m_ReferencedDpId);
            writer.WriteValueAsAttribute<String>(NamespaceConstants.Basic_DP_Properties, "refPropName", m_ReferencedPropertyName);
            if (m_ReferencedValueProperty != null)
            {
                writer.WriteAbstractObjectProperty(NamespaceConstants.Basic_DP_Properties, "referencedProperty", NamespaceConstants.DataPoints, "p", m_ReferencedValueProperty);
            }
        }
    }
}
