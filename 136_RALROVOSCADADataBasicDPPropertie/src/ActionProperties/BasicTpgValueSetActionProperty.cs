/*
 * Writes a BasicTpgValue from the action parameter into a named value property of the parent data
 * point and logs the outcome. The target name defaults to "Output" and is persisted after the base
 * content. CreateActionParameterWrapper always returns a
 * BasicTpgValueActionParameterSerializationWrapper, and ExecuteActionInDefaultManner reads that
 * wrapper's Value. Unlike the init actions, there is no configured fallback value.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    [SerializationGuidAttribute("98D1CA8A-D70C-43AB-A452-37A134FCE4ED")]
    public class BasicTpgValueSetActionProperty : DPActionProperty
    {
        /// <summary>
        /// Name of the value property that is looked up on the parent data point each time the
        /// action executes. It is not checked when set, so a wrong name shows up only as a
        /// misconfigured log entry.
        /// </summary>
        private string m_TargetPropertyName;
        public string TargetPropertyName
        {
            get { return m_TargetPropertyName; }
            set { m_TargetPropertyName = value; }
        }

        public BasicTpgValueSetActionProperty(DataPoint parentDataPoint)
            : this("???", parentDataPoint)
        {
        }

        /// <summary>
        /// This constructor is the one the description calls, and it targets "Output".
        /// </summary>
        public BasicTpgValueSetActionProperty(string name, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
            m_TargetPropertyName = "Output";
        }

        public BasicTpgValueSetActionProperty(string name, string targetPropertyName, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
            m_TargetPropertyName = targetPropertyName;
        }

        public override bool IsServerProperty
        {
            get
            {
                return false;   // The execution need not be executed on the server
            }
        }

        /// <summary>
        /// A wrapper is always returned, so every execution expects a parameter.
        /// </summary>
        public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
        {
            return new BasicTpgValueActionParameterSerializationWrapper();
        }

        public override ExecuteActionResult ExecuteActionInDefaultManner(ActionParameterSerializationWrapper parameter,
                                                                         PrincipalBase principal,
                                                                         IEventSystemRegister eventSystems)
        {
            ExecuteActionResult result = ExecuteActionResult.ExecutedInDefaultMannerBase;

            var property = m_ParentDataPoint.GetValueProperty(m_TargetPropertyName);
            var principalName = principal == null ? null : principal.Identity.Name;

            if (property != null)
            {
                // The wrapper's Value must be a BasicTpgValue. Anything else makes the cast throw
                // before any log entry is written.
                property.SetValue((BasicTpgValue)parameter.Value, ValuePropertyAttributes.NowAndGood, false);
                // The log gets null as its value, so the TPG that was written does not appear in
                // the message.
                LogResultOfActionInDefaultManner(
                    "Setting TPG of \"{1}\" by \"{0}\" on target property \"{2}\"",
                    m_TargetPropertyName,
                    null,
                    principalName,
                    eventSystems,
                    out result.LogWritten);
            }
            else
            {
                LogResultOfActionInDefaultManner(
                    "Setting TPG of \"{1}\" by \"{0}\" on property \"{2}\" is misconfigured.",
                    m_TargetPropertyName,
                    null,
                    principalName,
                    eventSystems,
                    out result.LogWritten);
            }

            return result;
        }

        public override string DefaultName
        {
            get { return "tpgSetAction"; }
        }

        /// <summary>
        /// Reads the target after the base content, in the same order WriteContent writes it. A
        /// missing element falls back to "Output", the same default the two-argument constructor
        /// uses.
        /// </summary>
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            m_TargetPropertyName = reader.ReadValueAsElement<string>("http://dev.jalmedor.eu/scada/basic-props", "target", "Output");
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "target", m_TargetPropertyName);
        }
    }
}
