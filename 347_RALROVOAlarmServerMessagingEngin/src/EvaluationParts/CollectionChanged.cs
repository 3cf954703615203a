/*
 * Sets a condition true when the source collection reports a new, non-empty set of added alarm
 * points since the previous evaluation in state 1. Its base values are rebuilt on each renew from
 * the condition dependencies plus the source's element value.
 */
using System;
using System.Linq;
using RALROVO.AlarmServer.Shared.Definition;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
  /// <summary>
  /// Found new added alarm points (aps). Result is true 
  /// if at least one alarm point has been added since last evaluation processing
  /// </summary>
  public class CollectionChanged : Condition
  {
    private object m_PreviouslyAdd;
    private string m_Source;
    public string Source
    {
      get { return m_Source; }
      set { SetDependency(ref m_Source, value); }
    }

    public Collection SourceRes { get { return GetPartRes<Collection>(Source); } }

    public CollectionChanged(string id, bool initialValue = false)
      : base(id, initialValue)
    {
    }

    protected override void OnRenewRes()
    {
      LogicalValue.BaseValues.Clear();
      foreach (EvaluationPart e in DependsOnExceptTerminationCond)
      {
        if (e is Condition)
          LogicalValue.BaseValues.Add(((Condition)e).LogicalValue);
      }
      LogicalValue.BaseValues.Add(SourceRes.ElementsValue);
    }

    protected override void ActionCore()
    {
      switch (ParentEvaluation.CurrentState)
      {
        case 1:
          // True only when the added-elements object is a different reference from the one stored
          // last time and holds at least one element; e.g. the same list seen twice gives false
          // the second time.
          LogicalValue.Value = m_PreviouslyAdd != SourceRes.ElementsValueAdded.Value && SourceRes.ElementsValueAdded.Value.Cast<object>().Count() > 0;
          m_PreviouslyAdd = SourceRes.ElementsValueAdded.Value;
          return;
      }
    }
  }
}
