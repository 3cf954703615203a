/*
 * Diagnostic node for one project. It tracks the expected status and the load status of data and
 * current values, and owns five children: property plug-ins, core plug-ins, system modules,
 * datapoints and tasks. Reset rebuilds those children, so construction and every later reset start
 * from empty collections with status None. A start request is judged against all five children and
 * the current-values load, a stop request against the children alone, and starting is refused
 * until data is loaded. Text, XML and stop preparation visit the children in the same order.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Shared.Diagnostics
{
  public enum DiagProjectLoadStatus
  {
    None,
    Loading,
    LoadFailed,
    Loaded,
    Clearing,
    ClearFailed,
    // names the server (292) and the plug-in sets use
    Load = Loading,
    OK = Loaded,
    Failed = LoadFailed,
    InternalException = LoadFailed,
  }

  public enum DiagExpectedStatus
  {
    None,
    Loaded,
    Started,
    Stopped,
    // names the server (292) and the plug-in sets use
    Running = Started,
    SuccessfullyStarted = Started,
  }

  public class DiagProject : DiagBase, IDiagCancelation
  {
    /// <summary>
    /// Volatile, so reports read values set on other threads without taking Lock. DiagProjects sets
    /// ExpectedStatus to Stopped for every project before a full stop.
    /// </summary>
    public volatile DiagExpectedStatus ExpectedStatus;
    public volatile DiagProjectLoadStatus LoadDataStatus;
    public volatile DiagProjectLoadStatus LoadCurrentValuesStatus;
    public DateTime? DataLoadTimeStamp;

    private DiagPlugins m_PropertyPlugins;
    /// <summary>
    /// The child properties are read under Lock because Reset replaces the fields; a reference
    /// fetched before Reset keeps pointing at the replaced collection.
    /// </summary>
    public DiagPlugins PropertyPlugins
    {
      get { lock (Lock) { return m_PropertyPlugins; } }
    }

    private DiagPlugins m_CorePlugins;
    public DiagPlugins CorePlugins
    {
      get { lock (Lock) { return m_CorePlugins; } }
    }

    private DiagPlugins m_SystemModules;
    public DiagPlugins SystemModules
    {
      get { lock (Lock) { return m_SystemModules; } }
    }

    private DiagDatapoints m_Datapoints;
    public DiagDatapoints Datapoints
    {
      get { lock (Lock) { return m_Datapoints; } }
    }

    private DiagTasks m_Tasks;
    public DiagTasks Tasks
    {
      get { lock (Lock) { return m_Tasks; } }
    }

    public DiagProject(ILoggerFactory loggerFactory, DiagBase parent, object id)
      : base(loggerFactory?.CreateLogger<DiagProject>(), parent, id, true)
    {
      this.Reset(loggerFactory);
    }

    /// <summary>
    /// Sets status and ExpectedStatus to None and swaps in five empty child collections. The three
    /// plug-in groups use the default skipInLog false, so each gets its own XML element.
    /// LoadDataStatus, LoadCurrentValuesStatus, DataLoadTimeStamp and CancelAfter keep their
    /// values.
    /// </summary>
    public void Reset(ILoggerFactory loggerFactory)
    {
      this.SetStatus(DiagStatus.None, null, null);
      this.ExpectedStatus = DiagExpectedStatus.None;
      this.m_PropertyPlugins = new DiagPlugins(loggerFactory, this, "PropertyPlugins");
      this.m_CorePlugins = new DiagPlugins(loggerFactory, this, "CorePlugins");
      this.m_SystemModules = new DiagPlugins(loggerFactory, this, "SystemModules");
      this.m_Datapoints = new DiagDatapoints(loggerFactory, this);
      this.m_Tasks = new DiagTasks(loggerFactory, this);
    }

    public override string GetDiagId()
    {
      return string.Format("Project[{0}]", this.Id);
    }

    protected override void AddChildrenToStringBuilder(StringBuilder sb, DiagSerializationParams serializationParams)
    {
      if (!serializationParams.ProblemsOnly || m_PropertyPlugins.IsFailedOrWarn())
        m_PropertyPlugins.AddToStringBuilder(sb, serializationParams);
      if (!serializationParams.ProblemsOnly || m_CorePlugins.IsFailedOrWarn())
        m_CorePlugins.AddToStringBuilder(sb, serializationParams);
      if (!serializationParams.ProblemsOnly || m_SystemModules.IsFailedOrWarn())
        m_SystemModules.AddToStringBuilder(sb, serializationParams);
      if (!serializationParams.ProblemsOnly || m_Datapoints.IsFailedOrWarn())
        m_Datapoints.AddToStringBuilder(sb, serializationParams);
      if (!serializationParams.ProblemsOnly || m_Tasks.IsFailedOrWarn())
        m_Tasks.AddToStringBuilder(sb, serializationParams);
    }

    /// <summary>
    /// Prints the current-values load status and each child's status, such as "(CurrentValues:
    /// Loaded, Props: Started, Cores: Started, Modules: Started, DPs: StartFailed, Tasks:
    /// Started)". LoadDataStatus is not shown.
    /// </summary>
    protected override void AddDetailToStringBuilder(StringBuilder sb)
    {
      sb.Append("(");
      sb.AppendFormat("CurrentValues: {0}", this.LoadCurrentValuesStatus);
      sb.AppendFormat(", Props: {0}", this.m_PropertyPlugins.Status);
      sb.AppendFormat(", Cores: {0}", this.m_CorePlugins.Status);
      sb.AppendFormat(", Modules: {0}", this.m_SystemModules.Status);
      sb.AppendFormat(", DPs: {0}", this.m_Datapoints.Status);
      sb.AppendFormat(", Tasks: {0}", this.m_Tasks.Status);
      sb.Append(")");
    }

    /// <summary>
    /// A start request stays Started only if all five children are Started and the current-values
    /// load did not fail. Otherwise it becomes StartFailed when the datapoints (element 0) are
    /// StartFailed, and StartedWithWarnings in every other case. For example, Tasks at
    /// StartedWithWarnings gives StartedWithWarnings, and so does a failed current-values load with
    /// all children Started.
    /// </summary>
    protected override DiagStatusInfo ConsolidateStatus(DiagStatusInfo statusInfo)
    {
      switch (statusInfo.Status)
      {
        case DiagStatus.Started:
          var runningStatuses = new DiagStatus[] {
            this.m_Datapoints.Status, this.m_PropertyPlugins.Status, this.m_CorePlugins.Status, this.m_SystemModules.Status, this.m_Tasks.Status };
          if (!runningStatuses.All(s => s == DiagStatus.Started) || this.LoadCurrentValuesStatus == DiagProjectLoadStatus.LoadFailed)
            statusInfo = new DiagStatusInfo(((runningStatuses[0] == DiagStatus.StartFailed) ? DiagStatus.StartFailed : DiagStatus.StartedWithWarnings));
          break;
        // Any child not Stopped, including one still at None, turns a stop request into
        // StopFailed.
        case DiagStatus.Stopped:
          var breakingStatuses = new DiagStatus[] {
            this.m_Datapoints.Status, this.m_PropertyPlugins.Status, this.m_CorePlugins.Status, this.m_SystemModules.Status, this.m_Tasks.Status };
          if (!breakingStatuses.All(s => s == DiagStatus.Stopped))
            statusInfo = new DiagStatusInfo(DiagStatus.StopFailed);
          break;
      }
      return statusInfo;
    }

    protected override void PrepareChildrenToStop(bool onlyFailedNodes)
    {
      this.m_PropertyPlugins.PrepareToStop(onlyFailedNodes);
      this.m_CorePlugins.PrepareToStop(onlyFailedNodes);
      this.m_SystemModules.PrepareToStop(onlyFailedNodes);
      this.m_Datapoints.PrepareToStop(onlyFailedNodes);
      this.m_Tasks.PrepareToStop(onlyFailedNodes);
    }

    /// <summary>
    /// Starting needs LoadDataStatus Loaded, or its alias OK, besides the base check, and both are
    /// read under Lock.
    /// </summary>
    public override bool CanBeginStarting()
    {
      lock (Lock)
        return this.LoadDataStatus == DiagProjectLoadStatus.Loaded && base.CanBeginStarting();
    }

    /// <summary>
    /// Guarded by Lock on every get and set, and separate from the CancelAfter held by DiagScada.
    /// </summary>
    private DateTime? m_CancelAfter;
    public DateTime? CancelAfter
    {
      get { lock (Lock) { return this.m_CancelAfter; } }
      set { lock (Lock) { this.m_CancelAfter = value; } }
    }

    /// <summary>
    /// Unlike the text report, all five children are written whatever ProblemsOnly says at this
    /// level; each collection still filters its own items.
    /// </summary>
    protected override void AddChildrenToResponse(XmlTextWriter xml, DiagSerializationParams serializationParams)
    {
      this.m_PropertyPlugins.AddBaseToResponse(xml, serializationParams);
      this.m_CorePlugins.AddBaseToResponse(xml, serializationParams);
      this.m_SystemModules.AddBaseToResponse(xml, serializationParams);
      this.m_Datapoints.AddBaseToResponse(xml, serializationParams);
      this.m_Tasks.AddBaseToResponse(xml, serializationParams);
    }

    protected override DiagExpectedStatus GetExpectedStatus()
    {
      return this.ExpectedStatus;
    }

    protected override void AddCustomAttributesToResponse(XmlTextWriter xml, DiagSerializationParams serializationParams)
    {
      // "es" comes from the serialization parameters, not from this.ExpectedStatus. "dlt" is
      // written only when a load time is set, formatted by XmlConvert in UTC mode, so a local time
      // is converted to UTC.
      xml.WriteAttributeString("es", serializationParams.ExpectedStatus.ToString());
      if (this.DataLoadTimeStamp.HasValue)
        xml.WriteAttributeString("dlt", XmlConvert.ToString(this.DataLoadTimeStamp.Value, XmlDateTimeSerializationMode.Utc));
    }
  }
}
