/*
 * Holds a data point's planning calendar as a value property whose only readable and settable type
 * is PlanningCalendarEvents. Sets and gets go through the base class's lock-held template methods.
 * A set checks the type, merges the attributes, stores a clone when the value differs and raises
 * the change event, while gets return clones of the stored calendar. The calendar is persisted as
 * a "v" object after the base content, and a description class builds instances from a name and a
 * parent data point.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("11C39F56-7D5E-489B-9615-51D2DAAF25F8")]
    public class PlanningCalendarValueProperty : DPValueProperty
    {
        public const string PropertyName = "PlanningCalendar";

        private static readonly Type[] m_SupportedGetTypes = new[] { typeof(PlanningCalendarEvents) };
        private static readonly Type[] m_SupportedSetTypes = new[] { typeof(PlanningCalendarEvents) };

        /// <summary>
        /// Builds with the name "???" and an empty unit.
        /// </summary>
        public PlanningCalendarValueProperty(DataPoint parentDataPoint)
            : this("???", String.Empty, parentDataPoint)
        {
        }

        public PlanningCalendarValueProperty(string name, string unit, DataPoint parentDataPoint)
            : base(name, unit, parentDataPoint)
        {
        }
        
        /// <summary>
        /// Not a server property, unlike the history settings property, which registers with the
        /// server on Start.
        /// </summary>
        /// <summary>The calendar is runtime data its set action changes.</summary>
        public override bool IsDefinitionProperty
        {
            get { return false; }
        }

        public override bool IsServerProperty
        {
            get { return false; }
        }

        /// <summary>
        /// Stored calendar; the locked getters hand out Clone() of it, never this instance.
        /// </summary>
        private PlanningCalendarEvents m_Value; 

        public override Type[] SupportedGetTypes
        {
            get { return m_SupportedGetTypes; }
        }

        public override Type[] SupportedSetTypes
        {
            get { return m_SupportedSetTypes; }
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes
            , bool initOnly)
        {
            CheckSetValue(value);

            // Starts true when the attributes changed, so the change event fires even if the
            // calendar itself is equal.
            bool sendValueChanged = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);

            var newValue = (PlanningCalendarEvents)value;
            // Compared with the type's != operator; the caller's object is never kept, only its
            // Clone().
            if (m_Value != newValue)
            {
                sendValueChanged = true;
                m_Value = newValue.Clone();
            }

            if (sendValueChanged)
            {
                // Raised at most once per set, whether the attributes, the value or both changed.
                LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
            }
        }

        /// <summary>
        /// The title of the calendar's value at the given time (the planning cores write it to their
        /// output).
        /// </summary>
        public string GetActualValueTitle(DateTime dateTime)
        {
            // Reads through the public GetTypedValue path rather than m_Value, unlike FindItem
            // below.
            return GetTypedValue<PlanningCalendarEvents>().GetActualValueTitle(dateTime);
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return m_Value.Clone();
        }

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);
            // CheckGetValue runs first; the else branch is reached only for a type it accepts that
            // is not PlanningCalendarEvents.
            if (t == typeof(PlanningCalendarEvents))
            {
                return m_Value.Clone();
            }
            else
            {
                throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
            }
        }

        public PlanningCalendarEvent FindItem(DateTime dateTime)
        {
            // Reads m_Value directly, without the clone made by the typed-value path.
            return m_Value.FindItem(dateTime);
        }

        public override string DefaultName
        {
            get { return "planCalValue"; }
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            m_Value = reader.ReadObject<PlanningCalendarEvents>(NamespaceConstants.Basic_DP_Properties, "v");
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            writer.WriteObject(NamespaceConstants.Basic_DP_Properties, "v", m_Value);
        }
    }

    public class PlanningCalendarValuePropertyDescription : Shared.Plugins.DPProperties.DPPropertyDescription
    {
        public PlanningCalendarValuePropertyDescription() : base("Planning Calendar Variable")
        {
        }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Expects creationParameters[0] to be the name string and [1] the parent DataPoint;
            // the unit is always empty.
            return new PlanningCalendarValueProperty(
                (string) creationParameters[0], string.Empty, (DataPoint) creationParameters[1]);
        }
    }
}
