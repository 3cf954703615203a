using System;
using System.Diagnostics;
using System.Linq;
using RALROVO.Core.Time;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Authorization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.SCADA.Data.CommunicationDPProperties.ValueProperties;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
	/// <summary>
	/// Runtime core that writes the name of the planning calendar's currently active layer to the
	/// "Output" property, recalculating at most once a minute unless the calendar's timestamp moves
	/// forward.
	/// </summary>
	[RALROVO.Core.Persistence.Serialization.SerializationGuid("DE166F67-9803-409A-AD68-650B59A6B40D")]
	public class PlanningCalendaActualLayerForBasicTpg : DPCore
	{
		#region Member fields

		/// <summary>
		/// Starts at the minimum UTC time so the first LocalRun always calculates.
		/// </summary>
		private DateTime m_NextCalculation = DateTimeHelper.UtcMin;
		private static object m_ActionExecutionLock = new object();

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="PlanningCalendaActualLayerForBasicTpg"/> class.
		/// </summary>
		/// <param name="parentDataPoint">Parent DataPoint.</param>
		public PlanningCalendaActualLayerForBasicTpg(DataPoint parentDataPoint)
			: base(parentDataPoint)
		{
			// Leaves both calendar references null until CreateDefaultProperties or Initialize
			// assigns them.
			ResetHelperFields();
		}

		#endregion

		#region Helper members

		/// <summary>
		/// Resets helper fields.
		/// </summary>
		private void ResetHelperFields()
		{
			m_Calendar = null;
			m_PlanningCalendar=null;
		}

		#endregion

		/// <summary>
		/// Creates default properties.
		/// </summary>
		/// <param name="propertySelection">Property type selector.</param>
		public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
		{
			// Only the value-property bit of the selector creates the calendar property; other
			// selections add nothing.
			if ((propertySelection & PropertyTypeSelector.ValueProperty) == PropertyTypeSelector.ValueProperty)
			{
				m_Calendar = new PlanningCalendarValueProperty("PlanningCalendar", String.Empty, m_ParentDataPoint);
				m_ParentDataPoint.AddValueProperty(m_Calendar);
			}
		}
        
		#region DPCore members

		/// <summary>
		/// Initializes core before runtime.
		/// </summary>
		/// <param name="runCommand">Run command.</param>
		/// <param name="serverEnvironment">Server environment.</param>
		/// <returns></returns>
		public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
		{
			bool success = true;

			// Both lookups share one success flag, so a failure of either makes Initialize return
			// false.
			m_PlanningCalendar = m_ParentDataPoint.GetAndCheckValueProperty(ref success, "PlanningCalendar", true, typeof(PlanningCalendarEvents), 
																			null, serverEnvironment);
			m_Output = m_ParentDataPoint.GetAndCheckValueProperty(ref success, "Output", true, typeof(String), typeof(String), serverEnvironment);

			return success;
		}
		private PlanningCalendarValueProperty m_Calendar;
		private DPValueProperty m_PlanningCalendar;
		private DPValueProperty m_Output;
		/// <summary>
		/// Timestamp of the calendar value last turned into output; it only advances after a
		/// successful calculation.
		/// </summary>
		private DateTime m_CalendarLastChange = DateTimeHelper.UtcMin;
		/// <summary>
		/// Performs local run calculation.
		/// </summary>
		/// <param name="localRunServices">Local run services</param>
		/// <returns></returns>
		public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
		{
			LocalRunResult localRunResult;

			DateTime lastChange = m_PlanningCalendar.GetAttributes().TimeStamp;
			// Runs when the one-minute interval has elapsed or the calendar has changed since the
			// last good calculation. For example, a calendar edit at 10:00:20 is picked up on the
			// next run instead of waiting for 10:01:00.
			if (m_NextCalculation <= DateTime.UtcNow || lastChange > m_CalendarLastChange)
			{
				//Calculate output - current actual layer
				m_NextCalculation = DateTime.UtcNow.AddMinutes(1);
				// The next minute is scheduled before the attempt, so a failing calendar is
				// retried no more than once a minute unless its timestamp changes again.
				try
				{
					PlanningCalendarEvents calendar = (PlanningCalendarEvents)m_PlanningCalendar.GetTypedValue<PlanningCalendarEvents>();
					String actualLayer = calendar.GetNameActualLayer();
					m_Output.SetValue(actualLayer, ValuePropertyAttributes.NowAndGood);
					
					// Updated only after the output is written, so a failure leaves the change
					// pending and the next run tries again.
					m_CalendarLastChange = lastChange;
				}
				catch (Exception exc)
				{
					// On any failure the old output text is kept but marked with initial
					// attributes, so consumers can see it is no longer current.
					ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "PlanningCalendarActualLayerForBasicTpg - LocalRun Exception: {0}", exc);
					// A failure while marking the output is swallowed so LocalRun always returns.
					try
					{
						m_Output.SetValue(m_Output.GetValue(), ValuePropertyAttributes.InitialAttributes);
					}
					catch
					{ }
					// ignored
				}
			}

			//Set output attributes
			localRunResult.CommErrorOnOutputProperty = false;
			// No communication error is ever reported on the output, even after a failed
			// calculation.
			return localRunResult;
		}

		/// <summary>
		/// Stops the core.
		/// </summary>
		public override void Stop()
		{
			ResetHelperFields();
		}

		/// <summary>
		/// Executes action on core.
		/// </summary>
		/// <param name="action">Action to execute.</param>
		/// <param name="parameter">Action's parameter.</param>
		/// <param name="principal">Requesting principal.</param>
		/// <param name="serverEnvironment">Server environment.</param>
		/// <returns></returns>
		public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, RALROVO.Core.Access.Authentication.PrincipalBase principal, IServerEnvironment serverEnvironment)
		{
			// This core has no actions; every request returns Nothing.
			return ExecuteActionResult.Nothing;
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Default name.
		/// </summary>
		public override string DefaultName
		{
			get { return "mthPlanCal"; }
		}
		#endregion
	}


	public class PlanningCalendarActualLayerForBasicTpgDescription : DPCoreDescription
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PlanningCalendarActualLayerForBasicTpgDescription"/> class.
		/// </summary>
		public PlanningCalendarActualLayerForBasicTpgDescription()
			: base("Actual layer from planning calendar for Basic TPG")
		{
		}

		/// <summary>
		/// Creates new instance of <see cref="PlanningCalendaActualLayerForBasicTpg"/> class.
		/// </summary>
		/// <param name="creationParameters">Instance creation parameters.</param>
		/// <returns></returns>
		public override DPCore CreateInstance(params object[] creationParameters)
		{
			// A first creation parameter that is not a DataPoint is passed on as null.
			return new PlanningCalendaActualLayerForBasicTpg(creationParameters[0] as DataPoint);
		}
	}
}
