/*
 * Defines serializable trigger conditions and the container that reads and writes them.
 * TriggerCondition is the abstract base, SamplingTriggerCondition carries a fixed interval, and
 * OnChangeTriggerCondition carries a minimum change rate, a reference property name and a
 * hysteresis mode. HistoryTriggers holds an array of conditions and reads and writes it as a list
 * of abstract objects, so each element is restored as its concrete subclass. All attributes live
 * under HistoryProfile.HistoryConfigurationXmlNamespace.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using System.Linq;

namespace RALROVO.SCADA.History.BasicPack
{
    public abstract class TriggerCondition : IRalrovoSerializable
    {
        public abstract string GetId();

        public abstract void ReadFrom(IReader reader);

        public abstract void WriteTo(IWriter writer);

        public virtual string DefaultName
        {
            get { return "tc"; }
        }

        public Guid TypeId
        {
            // Uses the concrete subclass's SerializationGuid, which lets the abstract-object list
            // in HistoryTriggers tell sampling and on-change conditions apart.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }
    }

    [SerializationGuid("961861E8-4AB5-4549-9C3E-7D42CEEE20D8")]
    public class SamplingTriggerCondition : TriggerCondition
    {
        private TimeSpan m_Interval;

        public override string GetId()
        {
            // Uses the default TimeSpan format, so a five-minute interval yields
            // "sampling_00:05:00" and equal intervals give equal ids.
            return string.Format("sampling_{0}", m_Interval);
        }

        public TimeSpan Interval
        {
            get { return m_Interval; }
            set { m_Interval = value; }
        }

        public SamplingTriggerCondition()
        {
        }

        public SamplingTriggerCondition(TimeSpan interval)
        {
            m_Interval = interval;
        }

        public override void ReadFrom(IReader reader)
        {
            // A missing "int" attribute falls back to five minutes, while a default-constructed
            // instance has a zero interval until this runs.
            m_Interval = reader.ReadValueAsAttribute(HistoryProfile.HistoryConfigurationXmlNamespace, "int",
                TimeSpan.FromMinutes(5));
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(HistoryProfile.HistoryConfigurationXmlNamespace, "int", m_Interval);
        }
    }

    [SerializationGuid("930E4320-5DF6-4BF6-AAF3-022AA999495F")]
    public class OnChangeTriggerCondition : TriggerCondition
    {
        [Flags]
        public enum ChangeTriggerHysteresis
        {
            /// <summary>
            /// Bit values: AnyChange 0x2, AbsoluteChange 0x4, PercentualChange 0x8.
            /// </summary>
            None = 0x0,
            AnyChange = 0x2,
            AbsoluteChange = 0x4,
            PercentualChange = 0x8,
            /// <summary>
            /// Equals 0xC, that is, both the absolute and the percentual bits at once.
            /// </summary>
            HysteresisWithReference = 0x4 | 0x8,

            /// <summary>
            /// Equals 0x2 | 0xC = 0xE, every hysteresis bit defined here.
            /// </summary>
            HysteresisActive = AnyChange | HysteresisWithReference,
        }

        //------public properties

        #region properties
        public TimeSpan MinChangeRate
        {
            get { return m_MinChangeRate; }
            set { m_MinChangeRate = value; }
        }

        public string NameOfPropertyAsHystReference
        {
            get { return m_NameOfPropertyAsHystReference; }
            set { m_NameOfPropertyAsHystReference = value; }
        }

        public ChangeTriggerHysteresis Hysteresis
        {
            get { return m_Hysteresis; }
            set { m_Hysteresis = value; }
        }

        #endregion //!properties

        public override string GetId()
        {
            // Returns the constant "change", so every on-change condition has the same id whatever
            // its rate, property or hysteresis.
            return string.Format("change");
        }

        private TimeSpan m_MinChangeRate;
        private string m_NameOfPropertyAsHystReference;
        private ChangeTriggerHysteresis m_Hysteresis;

        //----constructors-----
        public OnChangeTriggerCondition()
        {
        }

        public OnChangeTriggerCondition(TimeSpan minChangeRate, string nameOfPropertyAsHystReference)
        {
            m_MinChangeRate = minChangeRate;
            m_NameOfPropertyAsHystReference = nameOfPropertyAsHystReference;
            // With a null or empty property name the result is 0x2 | 0xE = 0xE, the same as
            // HysteresisActive. With a name it is 0xC, the reference-based bits only.
            m_Hysteresis = string.IsNullOrEmpty(nameOfPropertyAsHystReference)
                ? ChangeTriggerHysteresis.AnyChange | ChangeTriggerHysteresis.HysteresisActive
                : ChangeTriggerHysteresis.HysteresisWithReference;
        }

        public OnChangeTriggerCondition(TimeSpan minChangeRate, string nameOfPropertyAsHystReference,
            ChangeTriggerHysteresis hysteresis)
        {
            m_MinChangeRate = minChangeRate;
            m_NameOfPropertyAsHystReference = nameOfPropertyAsHystReference;
            m_Hysteresis = hysteresis;
        }

        public override void ReadFrom(IReader reader)
        {
            // Missing attributes fall back to a zero rate, the property name "Output" and
            // hysteresis None. None differs from both values the two-argument constructor can
            // pick.
            m_MinChangeRate = reader.ReadValueAsAttribute(HistoryProfile.HistoryConfigurationXmlNamespace, "mcr",
                TimeSpan.Zero);
            m_NameOfPropertyAsHystReference = reader.ReadValueAsAttribute(HistoryProfile.HistoryConfigurationXmlNamespace,
                "hprop", "Output");
            m_Hysteresis = reader.ReadValueAsAttribute(HistoryProfile.HistoryConfigurationXmlNamespace, "hyst",
                ChangeTriggerHysteresis.None);
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(HistoryProfile.HistoryConfigurationXmlNamespace, "mcr", m_MinChangeRate);
            // Passes the same "Output" default that ReadFrom uses for "hprop".
            writer.WriteValueAsAttribute(HistoryProfile.HistoryConfigurationXmlNamespace, "hprop", m_NameOfPropertyAsHystReference,
                "Output");
            writer.WriteValueAsAttribute(HistoryProfile.HistoryConfigurationXmlNamespace, "hyst", m_Hysteresis);
        }
    }

    [SerializationGuid("0058161E-8BB3-4A59-B8F4-C275230549C5")]
    public class HistoryTriggers : IRalrovoSerializable
    {
        //------public properties

        #region properties
        public TriggerCondition[] Conditions
        {
            get { return m_Conditions; }
            set { m_Conditions = value; }
        }

        #endregion //!properties

        /// <summary>
        /// Stays null until assigned or read from a document that contains the list.
        /// </summary>
        private TriggerCondition[] m_Conditions;

        //----constructors-----
        public HistoryTriggers()
        {
        }

        public string DefaultName =>
            "hts";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            // Filtering with OfType keeps only deserialized objects that are TriggerCondition
            // instances and drops nulls, so the array can be shorter than the stored list.
            var conditions = reader.ReadListOfAbstractObjects(HistoryProfile.HistoryConfigurationXmlNamespace, "tcs", "tc");
            if (conditions != null)
            {
                m_Conditions = conditions.OfType<TriggerCondition>().ToArray();
            }
            else
            {
                // Clears any earlier array when the reader returns no list, so a re-read does not
                // keep stale conditions.
                m_Conditions = null;
            }
        }

        public void WriteTo(IWriter writer)
        {
            // A null array writes nothing, so no "tcs" list appears in the output.
            if (m_Conditions != null)
            {
                writer.WriteListOfAbstractObjects(HistoryProfile.HistoryConfigurationXmlNamespace, "tcs", "tc", m_Conditions);
            }
        }
    }
}
