/*
 * Computes, on a background task, the difference between a source data point's history value at
 * the end of an interval and its value at the start, and writes that difference to a double output
 * property. Initialize binds the source reference, interval settings and output, and resets the
 * schedule. LocalRun, called by the runtime, starts the query only when no earlier query is still
 * running and the scheduled time has passed. The worker clears a volatile flag when it finishes,
 * and Stop cancels its waiting through a shared cancellation source. The description class builds
 * instances from the first creation parameter.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
    [SerializationGuid("F24D9B9D-E659-4ADF-BCF7-39EEAD2A4C07")]
    public class ValueHistoryDifference : DPCore
    {
        public ValueHistoryDifference(DataPoint parentDataPoint)
            : base(parentDataPoint)
        {
            ResetHelperFields();
        }

        /// <summary>
        /// Starting at UtcMin means the first LocalRun after construction or Initialize starts a
        /// query at once.
        /// </summary>
        private DateTime m_NextCalculation = DateTimeHelper.UtcMin;

        private void ResetHelperFields()
        {
            m_SourceDataProperty = null;
        }

        /// <summary>
        /// Written by the worker thread and read by LocalRun, so queries never overlap.
        /// </summary>
        private volatile bool m_DbCallInProgress = false;
        /// <summary>
        /// A new source is created for each query, and Stop cancels the current one. The token only
        /// ends the polling loops, because it is not passed to the history calls.
        /// </summary>
        private CancellationTokenSource m_DbCallCancelation;
        public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
        {
        }

        private DPValueProperty m_SourceDataProperty;
        private DPValueProperty m_IntervalSettings;
        private DPValueProperty m_Output;
        private IServerEnvironment m_ServerEnvironment;
        
        private static object m_ActionExecutionLock = new Object();
        
        public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
         {
            LocalRunResult result = LocalRunResult.Empty;
            if (!m_DbCallInProgress)
            {
                // If a query starts at 10:00:30, the next cannot start before 10:01:30, and then
                // only if this one has finished.
                if (m_NextCalculation <= DateTime.UtcNow )
                {
                    m_DbCallInProgress = true;
                    m_DbCallCancelation = new CancellationTokenSource();
                    // The token passed here only stops the task from starting if it is already
                    // cancelled; the returned task is not kept.
                    var newTask = Task.Run(new Func<LocalRunResult>(LocalRunAsync), m_DbCallCancelation.Token);
                    m_NextCalculation = DateTime.UtcNow.AddMinutes(1);
                }
            }

            // Returns at once, so this result never carries the computed value; the worker sets
            // the output later.
            return result;
        }

        /// <summary>
        /// Takes the properties LocalRun reads: the far reference to the counted data point, the
        /// interval settings and the output the difference is written to.
        /// </summary>
        public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
        {
            bool ok = true;
            m_ServerEnvironment = serverEnvironment;
            // ok is passed by ref through all three lookups, so any missing or mistyped property
            // makes Initialize return false.
            m_SourceDataProperty = m_ParentDataPoint.GetAndCheckValueProperty(ref ok, "Source", true, typeof(FarReferenceValue), null, serverEnvironment);
            m_IntervalSettings = m_ParentDataPoint.GetAndCheckValueProperty(ref ok, IntervalSettingsValueProperty.PropertyName, true, typeof(IntervalSettingsValue), null, serverEnvironment);
            m_Output = m_ParentDataPoint.GetAndCheckValueProperty(ref ok, "Output", true, typeof(double), typeof(double), serverEnvironment);
            m_NextCalculation = DateTimeHelper.UtcMin;
            return ok;
        }

        public override void Stop()
        {
            m_DbCallCancelation?.Cancel();
            // Clears the source reference, so Initialize must run again before the next
            // calculation.
            ResetHelperFields();
        }
        public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, PrincipalBase principal,
                                                      IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            return ExecuteActionResult.Nothing;
        }
        /// <summary>
        /// Method to periodically call the database for a count value and calculate the difference between intervals.
        /// </summary>
        private LocalRunResult LocalRunAsync()
        {
            LocalRunResult result = LocalRunResult.Empty;
            try
            {
                FarReferenceValue farReferenceValue =  m_SourceDataProperty.GetTypedValue<FarReferenceValue>();
                List<Guid> listOfIds = new List<Guid>();
                listOfIds.Add(farReferenceValue.DataPointId);
                IntervalSettingsValue intervalSettings =  m_IntervalSettings.GetTypedValue<IntervalSettingsValue>();
                DateTime from = intervalSettings.GetFrom();
                DateTime to = intervalSettings.GetTo();
                double resultvalue;

                try
                { 
                    // Requests history for the single source id at the interval start. The
                    // remaining arguments are passed as they stand.
                    var task = ((IServerDataAccess) m_ServerEnvironment).GetHistorySpecific(Guid.Empty,farReferenceValue.ProjectId, listOfIds, from, 5, 0, 1);
                    // Busy-waits in 3 ms steps until the task ends or Stop requests cancellation.
                    while (!task.IsCompleted && !task.IsCanceled && !task.IsFaulted && !m_DbCallCancelation.IsCancellationRequested) { Thread.Sleep(3); }
                    // IsCompleted is also true for faulted or canceled tasks, and reading Result
                    // then throws into the catch below. After a Stop, a task still running is
                    // skipped and nothing is written.
                    if (task.IsCompleted)
                    {
                        // Takes the first history entry of the first property. An empty list
                        // throws into the catch.
                        ValuePropertyHistoryItem firstItem = task.Result.PropertyList[0].HistoryEnvironment.History[0];
                        var task2 = ((IServerDataAccess)m_ServerEnvironment).GetHistorySpecific(Guid.Empty, farReferenceValue.ProjectId, listOfIds, to, 3, 0, 1);
                        while (!task2.IsCompleted && !task2.IsCanceled && !task2.IsFaulted && !m_DbCallCancelation.IsCancellationRequested) { Thread.Sleep(3); }
                        if (task2.IsCompleted)
                        {
                            var valitt2 = task2.Result.PropertyList[0].HistoryEnvironment.History[0].Value;

                            // Unboxing through object requires both values to be boxed doubles.
                            // For example, 1250.0 at the end and 1200.0 at the start writes 50.0.
                            resultvalue = (double)(object)valitt2 - (double)(object)firstItem.Value;
                            m_Output.SetValue(resultvalue, ValuePropertyAttributes.NowAndGood, false);
                        }
                    }
                }
                catch (Exception)
                {

                }
                // Set even when the catch swallowed an error.
                result.CommErrorOnOutputProperty = false;
            }
            finally
            {
                // Runs even if reading the properties above throws, so LocalRun can schedule the
                // next query.
                m_DbCallInProgress = false;
            }
            return result;
        }

        public override string DefaultName
        {
            get { return "mthPlanCal"; }
        }
    }


    public class ValueHistoryDifferenceDescription : DPCoreDescription
    {
        public ValueHistoryDifferenceDescription()
            : base("Count value difference for defined interval from database.")
        { }
        
        public override DPCore CreateInstance(params object[] creationParameters)
        {
            // Uses an "as" cast, so a first parameter that is not a DataPoint is passed on as
            // null.
            return new ValueHistoryDifference(creationParameters[0] as DataPoint);
        }
    }


    
}
