using System;
using System.Linq;
using System.Diagnostics;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Authorization;
using RALROVO.Core.Access.Identification;
using RALROVO.Core.Access.Odbc;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.SCADA.Data.BasicDPProperties;
using RALROVO.SCADA.Data.BasicDPProperties.HistoryProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Data.CommunicationDPProperties.HistoryProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Parameters;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Access;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Runtime;

using Log = RALROVO.SCADA.Shared.ScadaServerTraceSource;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
  /// <summary>
	/// Class for conversion of events from planning calendar to
  /// general infomation abont calendar
	/// </summary>
	[SerializationGuid("09E713FE-755C-40DC-AFD8-F5EF31C8D657")]
  public class PlanningCalendarStatisticForBasicTpg : DPCore
  {
    #region Local Constants

    /// <summary>
    /// Shared by every instance of this class because it is static.
    /// </summary>
    private static object m_ActionExecutionLock = new object();

    #endregion

    #region DPCore Attributes

    private PlanningCalendarValueProperty m_Calendar;
    private DPValueProperty m_PlanningCalendar;
    private DPValueProperty m_PlanningCalendarOutput;
    private DPValueProperty m_IntervalSettings;
    private DPValueProperty m_StatSettings;
    private DPValueProperty m_Output;

    /// <summary>
    /// Next execution time
    /// </summary>
    private DateTime m_NextCalculation = DateTimeHelper.UtcMin;

    /// <summary>
    /// Timestamp of the calendar value that was last processed successfully. It is compared against
    /// the current timestamp to detect edits.
    /// </summary>
    private DateTime m_CalendarLastChange = DateTimeHelper.UtcMin;

    /// <summary>
    /// Starts empty on every new instance.
    /// </summary>
    private string m_StatSettingsString = "";

    #endregion

    #region Con/De - structor

    /// <summary>
    /// Create an instance of this core ( as a part of the DataPoint )
    /// as a member of the given DataPoint.
    /// In: parentDataPoint - the DataPoint this core is a member of
    /// </summary>
    public PlanningCalendarStatisticForBasicTpg( DataPoint parentDataPoint)
      : base( parentDataPoint )
    {
      ResetHelperFields();
    }
    #endregion
    #region Local Methods

    //--------------------  METHODS : Local Method  ------------------------
    private void ResetHelperFields()
    {
      // Called from the constructor and from Stop, so a stopped core holds no property references
      // until Initialize runs again.
      m_Calendar = null;
      m_StatSettings = null;
      m_PlanningCalendar = null;
      m_PlanningCalendarOutput = null;
    }
    #endregion

    #region DPCore Overriden Methods from DPCore base class

    /// <summary>
    /// Description: Create and add ( if neccesary) all the needed properties this core needs. ( Called from: DataPointCoreDescription.CreateInstance )
    /// As this is a core static method, no core is created yet. So if the creation of the properties
    /// needs any core access, use the passed attributes!
    /// In: propertySelector - filter for the properties creation
    /// </summary>
    public override void CreateDefaultProperties( PropertyTypeSelector propertySelection )
    {
      // Only adds the calendar property when value properties are requested by the selector.
      if( (propertySelection & PropertyTypeSelector.ValueProperties) == PropertyTypeSelector.ValueProperties )
      {
        m_Calendar = new PlanningCalendarValueProperty( "PlanningCalendar", string.Empty, m_ParentDataPoint );

        m_ParentDataPoint.AddValueProperty( m_Calendar );
      }
    }

    /// <summary>
    /// Description: Called directly after core creation, or not used at all if this is the static instance
    /// </summary>
    /// <returns></returns>
    public override bool Initialize( RunCommand runCommand, IServerEnvironment serverEnvironment)
    {
      // Looks the properties up by name, so a renamed property leaves the matching field
      // unresolved. Initialize still returns true in that case.
      m_PlanningCalendar = m_ParentDataPoint.GetValueProperty( "PlanningCalendar" );
      m_StatSettings = m_ParentDataPoint.GetValueProperty( "StatSettings" );
      m_IntervalSettings = m_ParentDataPoint.GetValueProperty( "IntervalSettings" );
      m_Output = m_ParentDataPoint.GetValueProperty("Output");
      
      return true;
    }

    /// <summary>
    /// Recomputes when the ten-minute timer is due, or when the calendar value carries a newer
    /// timestamp than the last one processed.
    /// </summary>
    public override LocalRunResult LocalRun( ILocalRunServices localRunServices)
    {
      DateTime calLastChange = m_PlanningCalendar.GetAttributes().TimeStamp;

      if (m_NextCalculation <= DateTime.UtcNow || calLastChange > m_CalendarLastChange)
      {

        // The next run is scheduled before the work starts. A failure therefore waits ten minutes
        // unless the calendar changes again.
        m_NextCalculation = DateTime.UtcNow.AddMinutes( 10 );

        // pozicia records the last step reached, so the error log shows where the exception was
        // thrown: 0 while reading settings, 1 to 3 during the interval and statistics, 4 after the
        // output write.
        string pozicia = "0";
        try
        {
          PlanningCalendarEvents calendar = m_PlanningCalendar.GetTypedValue<PlanningCalendarEvents>();
          PlanningCalendarStatSettingsValue statSettings = m_StatSettings.GetTypedValue<PlanningCalendarStatSettingsValue>();
          IntervalSettingsValue neededDates = m_IntervalSettings.GetTypedValue<IntervalSettingsValue>();
          pozicia = "1";

          DateTime from = neededDates.GetFrom();
          DateTime to = neededDates.GetTo();
          pozicia ="2";

          // int.Parse throws if the configured value is empty or not an integer. That error is
          // logged with position 1 or 2.
          long result = calendar.GetStatistics( statSettings.LayerName, statSettings.Type, int.Parse(statSettings.Value), from, to);
          pozicia = "3";
          // Integer division truncates toward zero before the value is stored.
          m_Output.SetValue( result / 36000000000, ValuePropertyAttributes.NowAndGood, false ); //to hodiny
          pozicia = "4";
          // Updated only after a successful write. A calendar change that failed to process keeps
          // triggering a recalculation on every run until it succeeds.
          m_CalendarLastChange = calLastChange;
        }
        catch( Exception E )
        {
          Log.Engine.TraceEvent(TraceEventType.Error, 0, "PlanningCalendarStatisticForBasicTpg - LocalRun (er:{0}) Exception: {1}", pozicia, E );
          try
          {
            // The current value is rewritten with initial attributes so that its state no longer
            // reads as now and good. An error here is ignored, so the exception handler itself
            // cannot throw.
            m_Output.SetValue( m_Output.GetValue(), ValuePropertyAttributes.InitialAttributes, false );
          }
          catch
          {
          }
        }
      }

      LocalRunResult localRunResult;
      localRunResult.CommErrorOnOutputProperty = false;
      return localRunResult;
    }

    public override void Stop()
    {
      ResetHelperFields();
    }

    /// <summary>
    /// function to serve execution of actions requested from outside of server
    /// </summary>
    /// <param name="action">requested action</param>
    /// <param name="parameter">parameter from the user interface</param>
    /// <param name="principal">principal of the user initiating the action</param>
    /// <returns>true if the action was invoked successfully</returns>
    public override ExecuteActionResult ExecuteAction( DPActionProperty action, ActionParameterSerializationWrapper parameter, PrincipalBase principal, IServerEnvironment serverEnvironment )
    {
      return ExecuteActionResult.Nothing;
    }

    #endregion

    #region DPCore Abstract - methods still to be overriden

    /// <summary>
    /// Name of the default property this data point has.
    /// This property will be hidden from other user interface
    /// elements because it will be shown as data point name only
    /// on every user interface element.
    /// </summary>
    public override string DefaultName
    {
      get
      {
        return "mthPlanCal";
      }
    }

    #endregion
  }

  #region Descriptor

  /// <summary>
  /// Registers the calendar statistic core with its display text.
  /// </summary>
  public class PlanningCalendarStatisticForBasicTpgDescription : DPCoreDescription
  {
    public PlanningCalendarStatisticForBasicTpgDescription() :
      base( "Statistic from planning calendar for Basic TPG" )
    {
    }

    public override DPCore CreateInstance( params object[] creationParameters )
    {
      // The first creation parameter must be the parent DataPoint. Any other type is passed on as
      // null.
      return new PlanningCalendarStatisticForBasicTpg( creationParameters[0] as DataPoint );
    }
  }

  #endregion

}
