/*
 * Sets a DateTime on a named value property of the parent data point and logs the outcome. The
 * value comes from an interactively supplied parameter or from the configured fixed value. The
 * flow matches the analog variant: CreateActionParameterWrapper offers a DateTime wrapper only for
 * interactive input, and ExecuteActionInDefaultManner uses the wrapper's value when one is passed.
 * The property also carries a TimeZoneHelper, which is read and written after the base content.
 */
using System;

using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    [SerializationGuidAttribute("6B0030B3-78FB-40EA-854C-D4DFC41DF3F2")]
    public class DateTimeValueInitActionProperty : ValueInitActionPropertyBase<DateTime>
    {
        /// <summary>
        /// Persisted with the property content. ReadContent replaces it with whatever
        /// TimeZoneHelper.ReadFrom returns.
        /// </summary>
        private TimeZoneHelper m_TimeZoneHelper;
        public TimeZoneHelper TimeZoneHelper
        {
            get { return m_TimeZoneHelper; }
            set { m_TimeZoneHelper = value; }
        }

        public DateTimeValueInitActionProperty(DataPoint parentDataPoint)
            : this("???", parentDataPoint)
        {
        }

        public DateTimeValueInitActionProperty(string name, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
        }

        public DateTimeValueInitActionProperty(string name, string targetPropertyName, bool interactiveValueInput, DateTime nonInteractiveValue, DataPoint parentDataPoint)
            : base(name, targetPropertyName, interactiveValueInput, nonInteractiveValue, parentDataPoint)
        {
        }

        /// <summary>
        /// Interactive input starts the wrapper at UtcMin. Otherwise the result is null, and
        /// execution falls back to m_NonInteractiveValue whenever its parameter is null.
        /// </summary>
        public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
        {
            if (m_InteractiveValueInput)
            {
                return new DateTimeValueActionParameterSerializationWrapper(RALROVO.Core.Time.DateTimeHelper.UtcMin);
            }
            else
            {
                return null;
            }
        }

        public override RALROVO.SCADA.Shared.Data.ExecuteActionResult ExecuteActionInDefaultManner(RALROVO.SCADA.Shared.Data.ActionParameterSerializationWrapper parameter,
                                                                                         RALROVO.Core.Access.Authentication.PrincipalBase principal,
                                                                                         RALROVO.SCADA.Shared.Events.IEventSystemRegister eventSystems)
        {
            ExecuteActionResult result = ExecuteActionResult.ExecutedInDefaultMannerBase;

            // Null when no value property has this name. That leads to the misconfigured log entry
            // and no write.
            var property = m_ParentDataPoint.GetValueProperty(m_TargetPropertyName);
            // A missing principal is allowed, and the log then gets a null name.
            string principalName = principal == null ? null : principal.Identity.Name;

            // A parameter whose Value is not a boxed DateTime throws InvalidCastException here,
            // before anything is written.
            if (property != null)
            {
                // With non-interactive input no parameter is supplied, so the configured value is used.
                var value = parameter != null ? (DateTime) parameter.Value : m_NonInteractiveValue;
                property.SetValue(value, Shared.Data.ValuePropertyAttributes.NowAndGood, false);
                // Unlike the misconfigured branch, this log entry receives the value that was
                // written.
                this.LogResultOfActionInDefaultManner(
                    "Setting DateTime of \"{1}\" by \"{0}\" on target property \"{2}\" to \"{3}\"",
                    m_TargetPropertyName,
                    value,
                    principalName,
                    eventSystems,
                    out result.LogWritten);
            }
            else
            {
                this.LogResultOfActionInDefaultManner(
                    "Setting DateTime of \"{1}\" by \"{0}\" on property \"{2}\" is misconfigured.",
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
            get { return "dateTimeInitAction"; }
        }

        /// <summary>
        /// Reads the base content first and then the time zone, mirroring WriteContent. The stored
        /// data must be in that order.
        /// </summary>
        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            m_TimeZoneHelper = TimeZoneHelper.ReadFrom(reader, null);
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            // An unset helper is the empty struct, which writes no time zone attribute.
            m_TimeZoneHelper.WriteTo(writer);
        }
    }
}
