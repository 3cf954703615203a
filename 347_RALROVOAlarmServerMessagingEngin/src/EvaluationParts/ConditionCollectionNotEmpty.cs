/*
 * Makes a boolean condition that is true when the source collection part has at least one element,
 * recalculated only while the parent evaluation is in state 1. Source is stored through
 * SetDependency, and on renewal the logical value's base values are rebuilt from the Condition
 * dependencies plus the collection's element value.
 */
namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
    public class ConditionCollectionNotEmpty : Condition
    {
        private string m_Source;

        public string Source
        {
            get { return m_Source; }
            set { SetDependency(ref m_Source, value); }
        }

        public Collection SourceRes
        {
            get { return GetPartRes<Collection>(Source); }
        }

        public ConditionCollectionNotEmpty(string id, bool initialValue = false)
            : base(id, initialValue)
        { }

        protected override void OnRenewRes()
        {
            // Cleared first so that a repeated renewal does not add the same base values twice.
            base.LogicalValue.BaseValues.Clear();
            foreach (var dep in DependsOnExceptTerminationCond)
            {
                if(dep is Condition)
                {
                    base.LogicalValue.BaseValues.Add( ((Condition)dep).LogicalValue );
                }
            }
            base.LogicalValue.BaseValues.Add(SourceRes.ElementsValue);
        }

        protected override void ActionCore()
        {
            int x = ParentEvaluation.CurrentState;
            switch (x)
            {
                case 1:
                    {
                        // Starts false and turns true on the first element, and the loop breaks at
                        // once, so an empty collection leaves it false.
                        base.LogicalValue.Value = false;
                        foreach(var v in SourceRes.ElementsValue.Value)
                        {
                            base.LogicalValue.Value = true;
                            break;
                        }
                        break;
                    }
            }
        } //method
    } //class
} //ns
