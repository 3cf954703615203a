/*
 * Mirrors a DateTime source value into an Output property and raises an alarm when the source lags
 * the server's UTC clock by at least a configured limit. CreateDefaultProperties builds Source,
 * ActTime and Output, all at DateTime.MinValue, plus AlarmDifferenceLimit at one minute and a SET
 * action; Initialize caches them and Stop clears them. Each LocalRun stamps ActTime, copies Source
 * to Output with Source's attributes, and raises or cancels the alarm. ExecuteAction writes a new
 * Source value and logs the change, and the next LocalRun carries it to Output.
 */
using System;
using System.Globalization;
using System.Linq;

using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Serialization;
using RALROVO.Core.Threading;
using RALROVO.Core.UI;
using RALROVO.Core.Xml;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Design;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Hierarchy;
using RALROVO.SCADA.Shared.Messaging;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Plugins.Development;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.SCADA.Data.BasicDPCores
{
	[SerializationGuid("77B51A3E-FCE6-4F50-AAE7-45A1BD1839CC")]
	public class DateTimeInputOutput : DPCore
	{
		/// <summary>
		/// Index 0 is Source, 1 is ActTime and 2 is Output, and each is paired with the default at
		/// the same index; Initialize and the SET action rely on these positions.
		/// </summary>
		public static readonly string[] DateTimePropertyNames = new string[] { "Source", "ActTime", "Output" };
		public static readonly DateTime[] DateTimeDefaultValues = new DateTime[] { DateTime.MinValue, DateTime.MinValue, DateTime.MinValue};

		/// <summary>
		/// AlrDiffLimitPropertyName is a const, so using it before its declaration works: its value
		/// is fixed at compile time, not during static field initialization.
		/// </summary>
		public static readonly string[] TimeSpanPropertyNames = new string[] { AlrDiffLimitPropertyName };
		public const string AlrDiffLimitPropertyName = "AlarmDifferenceLimit";
		public static readonly TimeSpan[] TimeSpanDefaultValues = new TimeSpan[] { TimeSpan.FromMinutes(1.0) };

		public const string ActTimePropertyName = "ActTime";

		private DPValueProperty m_Source;
		private DPValueProperty m_AlrDiffLimit;
		private DPValueProperty m_ActTime;
		private DPValueProperty m_Output;

		public DateTimeInputOutput(DataPoint parentDataPoint)
			:base(parentDataPoint)
		{
			ResetHelperFields();
		}
		
		private void ResetHelperFields()
		{
			m_Source = null;
			m_AlrDiffLimit = null;
			m_ActTime = null;
			m_Output = null;
		}
		
		public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
		{
			if ((propertySelection & PropertyTypeSelector.ValueProperties) == PropertyTypeSelector.ValueProperties)
			{
				for (int i = 0; i < DateTimePropertyNames.Length; ++i)
				{
					DateTimeValueProperty currProp = new DateTimeValueProperty(DateTimeInputOutput.DateTimePropertyNames[i], string.Empty, m_ParentDataPoint);
					currProp.SetValue(DateTimeDefaultValues[i], ValuePropertyAttributes.NowAndGood);
					m_ParentDataPoint.AddValueProperty(currProp);
				}

				for (int i = 0; i < TimeSpanPropertyNames.Length; ++i)
				{
					TimeSpanValueProperty currProp = new TimeSpanValueProperty(DateTimeInputOutput.TimeSpanPropertyNames[i], string.Empty, m_ParentDataPoint);
					currProp.SetValue(DateTimeInputOutput.TimeSpanDefaultValues[i], ValuePropertyAttributes.NowAndGood);
					m_ParentDataPoint.AddValueProperty(currProp);
				}
			}

			if ((propertySelection & PropertyTypeSelector.ActionProperties) == PropertyTypeSelector.ActionProperties)
			{
				// The SET action carries the Output property name, while ExecuteAction stores the
				// new value in Source; LocalRun then copies it to Output.
				DateTimeValueInitActionProperty setActionProperty = new DateTimeValueInitActionProperty("SET", DateTimeInputOutput.DateTimePropertyNames[2], true, DateTime.MinValue, m_ParentDataPoint);
				m_ParentDataPoint.AddActionProperty(setActionProperty);
			}
		}

		/// <summary>
		/// Unlike the other cores in this library, a missing property makes Initialize fail. When
		/// all four exist, Source and ActTime must yield DateTime and the limit must yield
		/// TimeSpan; Output is not type-checked.
		/// </summary>
		public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
		{
			m_Source = m_ParentDataPoint.GetValueProperty(DateTimeInputOutput.DateTimePropertyNames[0]);
			m_AlrDiffLimit = m_ParentDataPoint.GetValueProperty(DateTimeInputOutput.TimeSpanPropertyNames[0]);
			m_ActTime = m_ParentDataPoint.GetValueProperty(DateTimeInputOutput.DateTimePropertyNames[1]);
			m_Output = m_ParentDataPoint.GetValueProperty(DateTimeInputOutput.DateTimePropertyNames[2]);
			if (!(m_Source == null || m_AlrDiffLimit == null || m_ActTime == null || m_Output == null))
			{
				Type dateTime = typeof(DateTime);
				Type timeSpan = typeof(TimeSpan);
				return m_Source.CanGetType(dateTime) && m_AlrDiffLimit.CanGetType(timeSpan) && m_ActTime.CanGetType(dateTime);
			}
			return false;
		}

		public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
		{
			LocalRunResult result = new LocalRunResult();
			bool raiseAlarm = false;
			string alarmText = string.Empty;
			DateTime currTime = DateTime.UtcNow;
			m_ActTime.SetValue(currTime, ValuePropertyAttributes.NowAndGood);
			ValuePropertyAttributes sourceAttrs;
			DateTime sourceDateTime = m_Source.GetTypedValue<DateTime>(out sourceAttrs);
			result.CommErrorOnOutputProperty = ((sourceAttrs.Quality & ValueQuality.Bad) == ValueQuality.Bad);
			m_Output.SetValue(sourceDateTime, sourceAttrs);
			// The source is converted to UTC so that the lag is measured against the same clock as
			// ActTime. With a 1-minute limit, a source written 90 seconds ago gives a diff of
			// 1:30, which reaches the limit, so the alarm is raised. A source still at
			// DateTime.MinValue gives a difference of many centuries and also raises it, while a
			// source ahead of the clock gives a negative diff and cancels it.
			TimeSpan diffTime = currTime - sourceDateTime.ToUniversalTime();
			TimeSpan alrDiffLimit = m_AlrDiffLimit.GetTypedValue<TimeSpan>();
			raiseAlarm = alrDiffLimit <= diffTime;
			// The alarm text shows the configured limit, not the measured difference, formatted
			// with the invariant culture.
			alarmText = string.Format(string.Format(CultureInfo.InvariantCulture, "Diff: {0}", alrDiffLimit));

			// Raise or cancel is called on every run, so the alarm follows the latest comparison.
			if (raiseAlarm == true)
			{
				localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(alarmText);
			}
			else
			{
				localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(alarmText);
			}

			return result;
		}

		public override void Stop()
		{
			ResetHelperFields();
		}

		/// <summary>
		/// The old value for the log is read from Output, which holds the Source value copied by
		/// the last LocalRun. The new value goes to Source with Good quality and the current time,
		/// and the event records the data point's path and both values.
		/// </summary>
		private void SetNewValue(DateTime newValue, string user, IEventSystemRegister eventSystems, out bool logWritten)
		{
			DateTime currValue = m_Output.GetTypedValue<DateTime>();
			m_Source.SetValue(newValue, ValuePropertyAttributes.NowAndGood);
			logWritten = eventSystems.AddNewEvent(m_ParentDataPoint.ParentProject.Id, () => EventRecord.New(user, "ACTION_EXEC", "Value of \"{0}\" changed from {1} to {2}", m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint), currValue, newValue));
		}

		/// <summary>
		/// A null parameter sets Source to the current UTC time. Otherwise the parameter goes
		/// through Convert.ToDateTime, and any conversion or logging failure is swallowed so the
		/// method returns ExecuteActionResult.Nothing, as it does for any other action type.
		/// </summary>
		public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, PrincipalBase principal, IServerEnvironment serverEnvironment)
		{
			ExecuteActionResult result = new ExecuteActionResult();
			string user;
			if (action is DateTimeValueInitActionProperty)
			{
				user = (principal != null) ? principal.Identity.Name : null;
				if (parameter != null)
				{
					try
					{
						this.SetNewValue(Convert.ToDateTime(parameter.Value), user, serverEnvironment.EventSystemRegister, out result.LogWritten);
						result.Executed = true;
						result.DetailedResult = null;
						return result;
					}
					catch
					{ }
				}
				else
				{
					this.SetNewValue(DateTime.UtcNow, user, serverEnvironment.EventSystemRegister, out result.LogWritten);
					result.Executed = true;
					result.DetailedResult = null;
					return result;
				}
			}
			return ExecuteActionResult.Nothing;
		}

		public override string DefaultName
		{
			get { return "dateTimeInputOutput"; }
		}
	}
	
	public class DateTimeInputOutputDescription : DPCoreDescription
	{
		public DateTimeInputOutputDescription()
			: base("DateTime input/output")
		{ }
		
		/// <summary>
		/// The first creation parameter must be the owning DataPoint; the as cast turns anything
		/// else into null before it reaches the core.
		/// </summary>
		public override DPCore CreateInstance(params object[] creationParameters)
		{
			return new DateTimeInputOutput(creationParameters[0] as DataPoint);
		}
	}
}
