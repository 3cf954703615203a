using System;
using System.Linq;
using System.Collections.Generic;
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
  // Insert the related DataPoint description, by defining
  // a DataPoint descriptor which can insert this DataPoint type(s) into
  // the ProjectDBFileBuilder utility .

  /// <summary>
	/// Class for counting value difference for defined interval from database
	/// </summary>
	[SerializationGuid("F24D9B9D-E659-4ADF-BCF7-39EEAD2A4C07")]
  public class ValueHistoryDifference : DPCore
  {
    #region Local Constants

    /// <summary>
    /// Shared by every instance of this class because it is static.
    /// </summary>
    private static object m_ActionExecutionLock = new object();

    #endregion

    #region DPCore Attributes

    private DPValueProperty m_SourceDataProperty;
    private DPValueProperty m_IntervalSettings;
    private DPValueProperty m_Output;

    private IServerEnvironment m_ServerEnvironment;

    /// <summary>
    /// Next execution time
    /// </summary>
    private DateTime m_NextCalculation = DateTimeHelper.UtcMin;

    #endregion

    /// <summary>
    /// Creates the core as a member of the given DataPoint. Only the source reference is cleared
    /// here, and the other properties are not touched.
    /// </summary>
    public ValueHistoryDifference( DataPoint parentDataPoint )
      : base( parentDataPoint )
    {
      ResetHelperFields();
    }

    #region Local Methods

    //--------------------  METHODS : Local Method  ------------------------
    private void ResetHelperFields()
    {
      m_SourceDataProperty = null;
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

    }

    /// <summary>
    /// Computes how much the source value changed over the configured interval. It runs only when
    /// the scheduled time has passed, so the history is read at most about once a minute.
    /// </summary>
    public override LocalRunResult LocalRun( ILocalRunServices localRunServices )
    {
      if( m_NextCalculation <= DateTime.UtcNow )
      {

        long result;
        // The far reference gives both the data point whose history is read and the project it
        // belongs to.
        FarReferenceValue pom = m_SourceDataProperty.GetTypedValue<FarReferenceValue>();
        List<Guid> guids = new List<Guid>();
        guids.Add( pom.DataPointId );

        // The interval is resolved again on every calculation, so the bounds it yields can move
        // between runs.
        IntervalSettingsValue interval = m_IntervalSettings.GetTypedValue<IntervalSettingsValue>();
        DateTime from = interval.GetFrom();
        DateTime to = interval.GetTo();

        try
        {
          // The oldest history entry at or after the start of the interval, in ascending time
          // order with one item. If the result has no property or no history entry, indexing
          // throws and the catch below ends the run.
          ValuePropertyHistoryItem oldestDataDuringPeriod = ( (IServerDataAccess)m_ServerEnvironment ).GetHistorySpecific( new Guid( "689E32FA-24A2-448E-9374-6158E6E6CB15" ), pom.ProjectId, guids, from,
            EsHistorySortOrder.ByTimeAscending, 0, 1 ).Result.PropertyList[0].
            HistoryEnvironment.History[0];

          // The value at or before the end of the interval minus the oldest value, truncated to
          // long. For example, 1520.7 - 1200.2 = 320.5 is stored as 320. Both values must unbox as
          // double, or the cast throws and the catch handles it.
          result = (long)( (double)( (IServerDataAccess)m_ServerEnvironment ).GetHistorySpecific( new Guid( "689E32FA-24A2-448E-9374-6158E6E6CB15" ), pom.ProjectId, guids, to,
            EsHistorySortOrder.FirstBefore, 0, 1 ).Result.PropertyList[0].
            HistoryEnvironment.History[0].Value - (double)oldestDataDuringPeriod.Value );

          // The output is written only after both reads succeed, so a failed read never leaves a
          // half-computed value.
          m_Output.SetValue( result, ValuePropertyAttributes.NowAndGood, false );
          // The next run is scheduled only on success. After any exception the time stays due, and
          // the calculation is retried on the next LocalRun.
          m_NextCalculation = DateTime.UtcNow.AddMinutes( 1 );
        }
        catch( Exception )
        {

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
  /// Registers the difference core with its display text.
  /// </summary>
  public class ValueHistoryDifferenceDescription : DPCoreDescription
  {
    public ValueHistoryDifferenceDescription()
      : base( "Count value difference for defined interval from database." )
    {
    }

    public override DPCore CreateInstance( params object[] creationParameters )
    {
      // The first creation parameter must be the parent DataPoint. Any other type is passed on as
      // null.
      return new ValueHistoryDifference( creationParameters[0] as DataPoint );
    }
  }

  #endregion
}
