using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
    [SerializationGuid("19226E61-659C-422A-97AD-3C8C82AC5D50")]
    public class ConditionList : IRalrovoSerializable
    {
        private const string XmlNamespace = "http://dev.example/scada/datapoints";

        #region Subtypes
        /// <summary>
        /// Opaque data handed unchanged to every condition in the list.
        /// </summary>
        public struct EvaluationContext
        {
            public object Data;
        }
        #endregion

        #region Properties and Fields

        private ConditionOperation m_Operation;

        public ConditionOperation Operation
        {
            get { return m_Operation; }
            set { m_Operation = value; }
        }

        private List<Condition> m_Conditions;

        #endregion

        #region Constructors
        public ConditionList()
        {
        }

        public ConditionList(ConditionOperation operation, IEnumerable<Condition> conditions)
        {
            if (conditions == null) throw new ArgumentNullException("conditions");

            m_Operation = operation;
            m_Conditions = new List<Condition>(conditions);
        }
        #endregion

        #region Interface
        public bool ConditionsHold(EvaluationContext context)
        {
            // A list built by the default constructor, or loaded with no items, has no conditions
            // and evaluates to false for both operations.
            if (m_Conditions == null) return false;

            /*
             * The cycle is quite important for optimization of the dependence computations for conditions, which is due to the
             * following behavior:
             * - If we have an OR operation over conditions A, B and C and if the A condition holds, we don't have to check
             *   whether the condition B or C holds also, that means we don't need to check them for their possible value changes.
             * - If we have an AND operation over conditions A, B and C and if the A condition doesn't hold, we don't have to check
             *   whether the condition B or C holds also, that means we don't need to check them for their possible value changes.
             * 
             * If a user creates heavily loaded conditions, they should be aware of this behavior and should be placed in their
             * conditions in the right order - for a scenario A or B or C the most widely changing condition should be placed at
             * the beginning of this scenario, while for a scenario A and B and C the less changing position should be placed at
             * the beginning.
             */
            for (int i = 0; i < m_Conditions.Count; i++)
            {
                bool actualConditionResult = m_Conditions[i].ConditionHolds(context);

                if (actualConditionResult)
                {
                    // Any operation other than Or and And never returns early, and the final check
                    // then treats it like And.
                    if (m_Operation == ConditionOperation.Or)
                    {
                        return true;
                    }
                }
                else
                {
                    if (m_Operation == ConditionOperation.And)
                    {
                        return false;
                    }
                }
            }

            // An empty but non-null list gives false for Or and true for And.
            if (m_Operation == ConditionOperation.Or)
            {
                // None of the conditions were true
                return false;
            }
            else
            {
                // All of the conditions were true
                return true;
            }
        }
        #endregion

        #region Serialization Support

        public string DefaultName
        {
            get { return "cl"; }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }


        public void ReadFrom(IReader reader)
        {
            // A missing op attribute means Or.
            m_Operation = reader.ReadValueAsAttribute(XmlNamespace, "op", ConditionOperation.Or);

            IList<IRalrovoSerializable> conditions = reader.ReadListOfAbstractObjects(XmlNamespace, "cl", "c");

            if (conditions != null && conditions.Count > 0)
            {
                // Items that are not Condition are dropped without notice. An empty list on load
                // leaves m_Conditions unchanged.
                m_Conditions = new List<Condition>(conditions.OfType<Condition>());
            }
        }

        public void WriteTo(IWriter writer)
        {
            // op is always written, even when it is the default of Or.
            writer.WriteValueAsAttribute(XmlNamespace, "op", m_Operation);

            if (m_Conditions != null && m_Conditions.Count > 0)
            {
                writer.WriteListOfAbstractObjects(XmlNamespace, "cl", "c", m_Conditions);
            }
        }

        #endregion
    }
}
