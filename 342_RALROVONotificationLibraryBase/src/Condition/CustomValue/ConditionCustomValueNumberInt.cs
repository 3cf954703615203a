namespace RALROVO.NotificationLibrary.Base.Condition.CustomValue
{
    using RALROVO.NotificationLibrary.Shared.Condition;
    using RALROVO.NotificationLibrary.Shared.CustomValue;
    using RALROVO.NotificationLibrary.Shared.Data;
    using Microsoft.Extensions.Logging;
    using System;

    /// <summary>
    /// Condition with access to one custom value and compare the value against a numeric parameter.
    /// </summary>
    public class ConditionCustomValueNumberInt : ConditionCustomValueNumberBase<int>
    {
        /// <summary>
        /// Leaves the comparison type unset, so the comparator stays null until ComparationType is
        /// assigned.
        /// </summary>
        public ConditionCustomValueNumberInt() : base()
        {
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="id">Unique id.</param>
        /// <param name="valueName">Name of the cust. value in graph exec. context.</param>
        /// <param name="enableChangeGraphCtxData">Flag which enable write the first true condition to the graph exec. context.</param>
        /// <param name="comparationType">Type of comparison</param>
        /// <param name="param">Comparation param.</param>
        public ConditionCustomValueNumberInt(Guid id, string valueName, CustomValueComparatorNumberType comparationType, int param, bool enableChangeGraphCtxData) : base(id, valueName, comparationType, param, enableChangeGraphCtxData)
        {
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="id">Unique id.</param>
        /// <param name="valueId">Id of the cust. value in graph exec. context.</param>
        /// <param name="enableChangeGraphCtxData">Flag which enable write the first true condition to the graph exec. context.</param>
        /// <param name="comparationType">Type of comparison</param>
        /// <param name="param">Comparation param.</param>
        public ConditionCustomValueNumberInt(Guid id, Guid valueId, CustomValueComparatorNumberType comparationType, int param, bool enableChangeGraphCtxData) : base(id, valueId, comparationType, param, enableChangeGraphCtxData)
        {
        }

        /// <summary>
        /// Type key of this condition; changing it changes how it is identified.
        /// </summary>
        public override string GetConditionType()
        {
            return "customValueNumberInt";
        }
    }
}
