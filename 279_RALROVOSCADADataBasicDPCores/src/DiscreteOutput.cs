using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.Core.Access.Authentication;
using static RALROVO.Core.Multithreading.AsyncSleep;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.SCADA.Data.BasicDPCores
{
  [SerializationGuid("D6129FE9-4C9B-4693-8E86-B9B3C29F3144")]
  public class DiscreteOutput : DPCore
  {
    #region Constants

    /// <summary>
    /// The name of the mappings value property.
    /// </summary>
    public const String MappingsPropertyName = "Mappings";

    #endregion

    #region Private fields

    /// <summary>
    /// The source value property.
    /// </summary>
    private DPValueProperty m_Source;
    /// <summary>
    /// The output value property.
    /// </summary>
    private DPValueProperty m_Output;
    /// <summary>
    /// The mappings value property.
    /// </summary>
    private DPValueProperty m_Mappings;
    /// <summary>
    /// The active states value property.
    /// </summary>
    private DPValueProperty m_ActiveStates;

    #endregion

    #region Construction

    /// <summary>
    /// Creates a discrete output.
    /// </summary>
    /// <param name="parentDataPoint">The data point, to which this core is assigned to.</param>
    public DiscreteOutput(DataPoint parentDataPoint) : base(parentDataPoint)
    {

    }

    #endregion

    #region DPCore implementation

    /// <summary>
    /// Creates the default properties for the discrete output core.
    /// </summary>
    /// <param name="propertySelection">The property types, which will be created.</param>
    public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
    {
      if ((propertySelection & PropertyTypeSelector.Value) == PropertyTypeSelector.Value)
      {
        m_ParentDataPoint.AddValueProperty(new Int64ValueProperty("Source", String.Empty, m_ParentDataPoint));
        m_ParentDataPoint.AddValueProperty(new StringValueProperty("Output", String.Empty, m_ParentDataPoint));
        m_ParentDataPoint.AddValueProperty(new ActiveStatesValueProperty("ActiveStates", String.Empty, m_ParentDataPoint));
      }
    }

    /// <summary>
    /// Initializes the core.
    /// </summary>
    /// <param name="runCommand">The run command.</param>
    /// <param name="serverEnvironment">The server environment.</param>
    /// <returns>Returns whether the core was successfully initialized or not.</returns>
    public override Boolean Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
    {
      var valid = true;

      m_Source  = m_ParentDataPoint.GetAndCheckValueProperty(ref valid, "Source", true, typeof(Int64), null, serverEnvironment);
      m_Output  = m_ParentDataPoint.GetAndCheckValueProperty(ref valid, "Output", true, typeof(String), null, serverEnvironment);
      m_Mappings = m_ParentDataPoint.GetAndCheckValueProperty(ref valid, MappingsPropertyName, false, typeof(StateMappings), null, serverEnvironment);
      // Older data points may lack this property because it is not created with the others during
      // setup, so it is added before the check that follows.
      if (m_ParentDataPoint.GetValueProperty("ActiveStates") == null)
      {
        m_ParentDataPoint.AddValueProperty(new ActiveStatesValueProperty("ActiveStates", String.Empty, m_ParentDataPoint));
      }
      m_ActiveStates = m_ParentDataPoint.GetAndCheckValueProperty(ref valid, "ActiveStates", false, typeof(ActiveStateMappings), null, serverEnvironment);

      if (valid)
      {
        // Attributes are copied to the output only after every required property was found, since
        // the output may be null otherwise.
        AssignSourceAttributesToOutput();
      }

      return valid;
    }

    /// <summary>
    /// Performs a local run.
    /// </summary>
    /// <param name="localRunServices">The local run services from this data object.</param>
    /// <returns>The local run result.</returns>
    public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
    {
      var localRunResult = new LocalRunResult();

      Boolean alarmPresent;
      ValuePropertyAttributes valueAttributes = default;
      // Negative source values are folded to their magnitude before mapping, so -5 and 5 resolve
      // to the same state. Int64.MinValue has no positive counterpart and makes Math.Abs throw an
      // OverflowException.
      var sourceValue = Convert.ToUInt64(Math.Abs(Convert.ToInt64(m_Source.GetValue(out valueAttributes))));
      // Besides building the text, this call refreshes the active-states property as a side
      // effect.
      var newOutput = GetMappedStateString(sourceValue, out alarmPresent, m_ActiveStates);
      m_Output.SetValue(newOutput, valueAttributes);
      // Alarm handling gets the same state text and source attributes that were just written to
      // the output, so the event and the value stay consistent.
      RaiseOrCancelAlarm(localRunServices, alarmPresent, true, newOutput, valueAttributes);

      // Only the communication quality bit of the source decides the comm-error flag; other
      // quality bits are ignored here.
      localRunResult.CommErrorOnOutputProperty = (valueAttributes.Quality & ValuePropertyQuality.CommError) == ValuePropertyQuality.CommError;
      return localRunResult;
    }

    /// <summary>
    /// Gets the mapped state string from the specified mappings for the indicated source value.
    /// </summary>
    /// <param name="sourceValue">The source value.</param>
    /// <param name="alarmPresent">If the mapping signals an alarm or not.</param>
    /// <param name="activeStatesProp">property to save active state mappings</param>
    /// <returns>The mapped state string or empty, if no mapping was available.</returns>
    private String GetMappedStateString(ulong sourceValue, out Boolean alarmPresent, DPValueProperty activeStatesProp)
    {
      var mappedState = String.Empty;
      var mappedStates = new List<ActiveStateMapping>();
      if (m_Mappings != null)
      {
        // Configured mappings take precedence. The mask actions below are only consulted when this
        // lookup gives an empty string.
        mappedState = DiscreteInput.GetMappedStateString(sourceValue, out alarmPresent, m_ParentDataPoint, false, activeStatesProp, m_Mappings);
      }
      else
      {
        alarmPresent = false;
      }

      // With no mapping hit, the state is rebuilt from every mask action whose value fits. Several
      // matches are joined in action order, for example "Open, Local".
      if (mappedState == String.Empty)
      {
        // Any alarm flag from the mapping lookup is discarded here, so only the matching mask
        // actions can raise one on this path.
        alarmPresent = false;

        if (m_ParentDataPoint.ActionProperties != null &&
            m_ParentDataPoint.ActionProperties.Count > 0)
        {
          foreach (var actionPair in m_ParentDataPoint.ActionProperties)
          {
            if (actionPair.Value is MaskValueActionProperty maskValueAction &&
                maskValueAction.MaskValue.ValueFits(sourceValue))
            {
              mappedStates.Add(new ActiveStateMapping { Id = maskValueAction.MaskValue.Text });
              if (maskValueAction.MaskValue.AlarmState &&
                  alarmPresent == false)
              {
                alarmPresent = true;
              }
              if (mappedState != String.Empty)
              {
                mappedState += ", ";
              }
              mappedState += maskValueAction.MaskValue.Text;
            }
          }
        }
        // History conversion passes null here, which keeps replayed values from overwriting the
        // live active states.
        if (activeStatesProp != null)
        {
          activeStatesProp.SetValue(new ActiveStateMappings { ActiveMappings = mappedStates.ToArray() }, ValuePropertyAttributes.NowAndGood);
        }
      }

      return mappedState;
    }

    /// <summary>
    /// Executes the specified action.
    /// </summary>
    /// <param name="action">The action to be executed.</param>
    /// <param name="parameter">The action parameter.</param>
    /// <param name="principal">The principal executing this method.</param>
    /// <param name="serverEnvironment">The environment of the running software component.</param>
    /// <param name="localRunServices">The services the local run can offer to other data objects core things.</param>
    public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, PrincipalBase principal, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
    {
      var executeActionResult = new ExecuteActionResult();

      if (action is MaskValueActionProperty maskAction)
      {
        var currentState = m_Output.GetTypedValue<String>();
        //Get property to be masked
        var toBeMasked = m_ParentDataPoint.GetValueProperty(maskAction.ToBeModifiedPropertyName);
        if (toBeMasked != null)
        {
          // The stored signed value is reinterpreted as unsigned bits for masking, so negative
          // values keep their bit pattern instead of throwing.
          var valueToUse = (UInt64)toBeMasked.GetTypedValue<Int64>();
          // A zero or negative duration means a one-shot write. A positive duration turns the
          // action into a timed pulse.
          if (maskAction.TimeButtonFunctionDuration <= TimeSpan.Zero)
          {
            executeActionResult.LogWritten = ProceedWithoutTimeFunction(principal?.Identity, serverEnvironment.EventSystemRegister, maskAction, currentState, toBeMasked, valueToUse, parameter?.Timestamp);
          }
          else
          {
            executeActionResult.LogWritten = ProceedWithTimeFunction(principal?.Identity, serverEnvironment.EventSystemRegister, maskAction, currentState, toBeMasked, valueToUse, parameter?.Timestamp);
          }
        }
        else
        {
          executeActionResult.LogWritten = maskAction.LogMisconfiguredInDefaultManner(serverEnvironment.EventSystemRegister, principal?.Identity, maskAction.ToBeModifiedPropertyName, "state");
        }

        executeActionResult.Executed = true;
        executeActionResult.DetailedResult = null;
        return executeActionResult;
      }

      return ExecuteActionResult.Nothing;
    }

    /// <summary>
    /// Proceeds without time function.
    /// </summary>
    /// <param name="identity">The identity.</param>
    /// <param name="eventSystems">The event systems..</param>
    /// <param name="maskAction">The mask action.</param>
    /// <param name="currentState">State of the current.</param>
    /// <param name="toBeMasked">To be masked.</param>
    /// <param name="valueToUse">The value to use.</param>
    /// <param name="timestamp">optional timestamp to use instead of current time</param>
    private static Boolean ProceedWithoutTimeFunction(IRalrovoIdentity identity, IEventSystemRegister eventSystems, MaskValueActionProperty maskAction, String currentState, DPValueProperty toBeMasked, UInt64 valueToUse, DateTime? timestamp)
    {
      Boolean logWritten;
      var valueAttributes = new ValuePropertyAttributes(timestamp ?? DateTime.UtcNow, ValuePropertyQuality.Good);

      Int64 result;
      switch (maskAction.MaskValue.Type)
      {
        case StateMappingType.Value:
          if (maskAction.MaskValue.Value.HasValue)
          {
            toBeMasked.SetValue(Convert.ToInt64(maskAction.MaskValue.Value.Value), valueAttributes);
            // Marks the property for a pending reread tagged with this action, at the same
            // timestamp as the write.
            toBeMasked.SetPropertyRereadPendingActionWhenSupported(maskAction.Name, valueAttributes.TimeStamp);
            logWritten = maskAction.LogValueChangedByActionInDefaultManner(eventSystems, identity, maskAction.ToBeModifiedPropertyName, "decimal", currentState, null, maskAction.Name, null);
          }
          else
          {
            logWritten = maskAction.LogMisconfiguredInDefaultManner(eventSystems, identity, maskAction.ToBeModifiedPropertyName, "decimal");
          }
          break;
        default:
          // Every mapping type other than MappedNumeric is applied as a mask over the current raw
          // value.
          result = (Int64)maskAction.MaskValue.ProduceMaskedOutput(valueToUse);
          toBeMasked.SetValue(result, valueAttributes);
          toBeMasked.SetPropertyRereadPendingActionWhenSupported(maskAction.Name, valueAttributes.TimeStamp);
          logWritten = maskAction.LogValueChangedByActionInDefaultManner(eventSystems, identity, maskAction.ToBeModifiedPropertyName, "state", currentState, null, maskAction.Name, null);
          break;
      }

      return logWritten;
    }

    /// <summary>
    /// Proceeds with time function.
    /// </summary>
    /// <param name="identity">The identity.</param>
    /// <param name="eventSystems">The event systems.</param>
    /// <param name="maskAction">The mask action.</param>
    /// <param name="currentState">State of the current.</param>
    /// <param name="toBeMasked">To be masked.</param>
    /// <param name="valueToUse">The value to use.</param>
    private static Boolean ProceedWithTimeFunction(IRalrovoIdentity identity, IEventSystemRegister eventSystems, MaskValueActionProperty maskAction, String currentState, DPValueProperty toBeMasked, UInt64 valueToUse, DateTime? timestamp)
    {
      Boolean logWritten = false;
      // A numeric mapping has no inverse to return to, so it is rejected as misconfigured for
      // timed use.
      if (maskAction.MaskValue.Type == StateMappingType.Value)
      {
        logWritten = maskAction.LogMisconfiguredInDefaultManner(eventSystems, identity, maskAction.ToBeModifiedPropertyName, "decimal-time-function");
        return logWritten;
      }

      // The inverted mask is written first so that the pulse starts from a defined released level.
      var result = (Int64)maskAction.MaskValue.ProduceInvertedMaskedOutput(valueToUse);

      var valueAttributes = new ValuePropertyAttributes(timestamp ?? DateTime.UtcNow, ValuePropertyQuality.Good);
      toBeMasked.SetValue(result, valueAttributes);

      toBeMasked.SetPropertyRereadPendingActionWhenSupported(maskAction.Name, valueAttributes.TimeStamp);
      maskAction.LogResultOfActionInDefaultManner("Running time function of \"{0}\" on \"{1}\" [set-inv-init]", currentState, result, identity, eventSystems, out logWritten);
      // The pulse runs without being awaited. The method returns right away, so the log result
      // reported to the caller reflects only the initial write.
      Task.Factory.StartNew(async () =>
      {
        // Band Aid: Sleep time function asynchronously
        var sleeper = new Sleeper();
        // A short fixed delay separates the initial inverted write from the active value, so the
        // two transitions are seen as distinct.
        await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 1);

        result = (Int64)maskAction.MaskValue.ProduceMaskedOutput(valueToUse);
        valueAttributes = ValuePropertyAttributes.NowAndGood;
        toBeMasked.SetValue(result, valueAttributes);
        toBeMasked.SetPropertyRereadPendingActionWhenSupported(maskAction.Name, valueAttributes.TimeStamp);
        maskAction.LogResultOfActionInDefaultManner("Running time function of \"{0}\" on \"{1}\" [set-val]", currentState, result, identity, eventSystems, out logWritten);

        // Wait for specified time.
        await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, (Int32)maskAction.TimeButtonFunctionDuration.TotalMilliseconds);

        // The pulse ends by returning to the inverted mask value, which is the same value written
        // before the pulse started.
        result = (Int64)maskAction.MaskValue.ProduceInvertedMaskedOutput(valueToUse);
        valueAttributes = ValuePropertyAttributes.NowAndGood;
        toBeMasked.SetValue(result, valueAttributes);
        toBeMasked.SetPropertyRereadPendingActionWhenSupported(maskAction.Name, valueAttributes.TimeStamp);
        maskAction.LogResultOfActionInDefaultManner("Running time function of \"{0}\" on \"{1}\" [set-inv]", currentState, result, identity, eventSystems, out logWritten);
      });

      return logWritten;
    }

    /// <summary>
    /// Adds an history value.
    /// </summary>
    /// <typeparam name="T">The type of the history value.</typeparam>
    /// <param name="propertyWithHistory">The source property.</param>
    /// <param name="historyItem">The history item to be added.</param>
    public override void AddHistoryValue<T>(DPValueProperty propertyWithHistory, ValuePropertyHistoryItem historyItem)
    {
      // Numeric history for the output is stored as mapped state text, so the history item is
      // passed on as a String.
      if (typeof(T) == typeof(Boolean) || typeof(T) == typeof(Int64) || typeof(T) == typeof(Double))
      {
        if (propertyWithHistory != null && 
            propertyWithHistory.Name == "Output")
        {
          // The value is folded to its magnitude before conversion to unsigned, matching the live
          // path.
          historyItem.Value = GetMappedStateString(Convert.ToUInt64(Math.Abs(Convert.ToInt64(historyItem.Value))), out _, null);
          base.AddHistoryValue<String>(propertyWithHistory, historyItem);
          return;
        }
      }

      base.AddHistoryValue<T>(propertyWithHistory, historyItem);
    }

    /// <summary>
    /// Gets the default name of this core.
    /// </summary>
    /// <value>
    /// The default name.
    /// </value>
    public override String DefaultName
    {
      get { return "discreteOutput"; }
    }

    #endregion
  }
}
