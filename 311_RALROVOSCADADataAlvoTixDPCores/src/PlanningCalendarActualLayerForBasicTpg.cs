/*
 * Publishes the name of a planning calendar's current layer as a string output value. Initialize
 * resolves the "PlanningCalendar" and "Output" value properties on the parent data point. LocalRun
 * then recalculates once the one-minute deadline has passed or the calendar's timestamp has moved
 * forward, and writes the layer name with good quality. On failure it logs the exception and
 * rewrites the existing output with initial attributes. The description class builds instances
 * from its first creation parameter.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;

using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
    [SerializationGuid("DE166F67-9803-409A-AD68-650B59A6B40D")]
    public class PlanningCalendaActualLayerForBasicTpg: DPCore
    {
        private PlanningCalendarValueProperty m_Calendar;
        private DPValueProperty m_PlanningCalendar;
        private DPValueProperty m_Output;

        private ILogger m_Logger;

        /// <summary>
        /// Both start at UtcMin, so the first LocalRun always recalculates because the deadline has
        /// already passed.
        /// </summary>
        private DateTime m_NextCalculation = DateTimeHelper.UtcMin;
        private DateTime m_CalendarLastChange = DateTimeHelper.UtcMin;

        public PlanningCalendaActualLayerForBasicTpg(DataPoint parentDataPoint):base(parentDataPoint)
        {
            ResetHelperFields();
        }

        private void ResetHelperFields()
        {
            m_Calendar = null;
            m_PlanningCalendar = null;
        }

        public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
        {
            if ((propertySelection & PropertyTypeSelector.Value) == PropertyTypeSelector.Value)
            {
                // Only created when the selector includes the Value flag; its name matches the one
                // Initialize looks up.
                m_Calendar = new PlanningCalendarValueProperty("PlanningCalendar", string.Empty, m_ParentDataPoint);
                m_ParentDataPoint.AddValueProperty(m_Calendar);
            }
        }

        public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
        {
            bool result = true;

            // Both lookups share result by reference, and Initialize returns whatever value it
            // holds afterwards.
            m_PlanningCalendar = m_ParentDataPoint.GetAndCheckValueProperty(ref result, "PlanningCalendar", true, typeof(PlanningCalendarEvents), null, serverEnvironment);

            Type stringType = typeof(string);
            m_Output = m_ParentDataPoint.GetAndCheckValueProperty(ref result, "Output", true, stringType, stringType, serverEnvironment);

            // Stays null when the environment has no logger factory, which is why later log calls
            // use the null-conditional operator.
            m_Logger = serverEnvironment.LoggerFactory?.CreateLogger<PlanningCalendaActualLayerForBasicTpg>();

            return result;
        }

        public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
        {
            LocalRunResult result;

            DateTime calendarLastChange = m_PlanningCalendar.GetAttributes().TimeStamp;


            // Example: a run at 10:00:00 sets the next deadline to 10:01:00, so a run at 10:00:30
            // skips unless the calendar timestamp is newer than the one last recorded.
            if ((m_NextCalculation <= DateTime.UtcNow)||(calendarLastChange > m_CalendarLastChange))
            {
                // Set before the try, so a failed attempt still pushes the deadline back. A newer
                // calendar timestamp still triggers a retry on every run, because
                // m_CalendarLastChange changes only on success.
                m_NextCalculation = DateTime.UtcNow.AddMinutes(1.0);
                try
                {
                    var calendar = m_PlanningCalendar.GetTypedValue<PlanningCalendarEvents>();
                    string actualLayer = calendar.GetNameActualLayer();
                    m_Output.SetValue(actualLayer, ValuePropertyAttributes.NowAndGood, false);
                    // Recorded only after the output was written.
                    m_CalendarLastChange = calendarLastChange;
                }
                catch(Exception e)
                {
                    m_Logger?.LogError("PlanningCalendarActualLayerForBasicTpg - LocalRun Exception: {0}", e);
                    try
                    {
                        m_Output.SetValue(m_Output.GetValue(), ValuePropertyAttributes.InitialAttributes, false); // set actual value to indicate bad quality
                    }
                    catch { }
                }
            }
            // Always false, whether the calculation ran, was skipped or failed.
            result.CommErrorOnOutputProperty = false;
            return result;
        }

        public override void Stop()
        {
            ResetHelperFields();
        }

        private static object m_ActionExecutionLock = new object();
        public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, Core.Access.Authentication.PrincipalBase principal, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            // No actions are handled here, so every call returns Nothing.
            return ExecuteActionResult.Nothing;
        }

        public override string DefaultName
        {
            get { return "mthPlanCal"; }
        }
    }

    public class PlanningCalendarActualLayerForBasicTpgDescription: DPCoreDescription
    {
        public PlanningCalendarActualLayerForBasicTpgDescription() :
            base("Actual layer from planning calendar for Basic TPG")
        {
        }

        public override DPCore CreateInstance(params object[] creationParameters)
        {
            // Takes only the first creation parameter; anything that is not a DataPoint becomes a
            // null parent through the as cast.
            return new PlanningCalendaActualLayerForBasicTpg(creationParameters[0] as DataPoint);
        }
    }

}
