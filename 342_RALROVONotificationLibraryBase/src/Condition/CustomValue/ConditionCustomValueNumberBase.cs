namespace RALROVO.NotificationLibrary.Base.Condition.CustomValue
{
    using RALROVO.NotificationLibrary.Shared.Condition;
    using RALROVO.NotificationLibrary.Shared.CustomValue;
    using RALROVO.NotificationLibrary.Shared.Data;
    using Microsoft.Extensions.Logging;
    using System;

    /// <summary>
    /// Base for condition with access to one custom value and compare the value against a parameter.
    /// </summary>
    /// <typeparam name="TParam">Type of the parameter.</typeparam>
    public abstract class ConditionCustomValueNumberBase<TParam> : ConditionCustomValueBase
    {
        /// <summary>
        /// Value comparation type.
        /// </summary>
        private CustomValueComparatorNumberType m_ComparationType;

        /// <summary>
        /// Value comparator.
        /// </summary>
        private ICustomValueComparator<TParam> m_ValueComparator;

        /// <summary>
        /// Value comparation type. Used for comparation of custom value <see cref="ConditionCustomValueBase.ValueName"/> with the parameter <see cref="Param"/>.
        /// </summary>
        public CustomValueComparatorNumberType ComparationType
        {
            get
            {
                return m_ComparationType;
            }
            // The comparator is rebuilt on every assignment, so it always matches the current
            // comparison type.
            set
            {
                m_ComparationType = value;
                m_ValueComparator = new CustomValueComparatorNumber<TParam>(value);
            }
        }

        /// <summary>
        /// Value of the parameter 
        /// </summary>
        public TParam Param { get; set; }

        /// <summary>
        /// ComparationType must be set afterwards, otherwise DoComparation passes a null
        /// comparator.
        /// </summary>
        public ConditionCustomValueNumberBase() : base()
        {
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="id">Unique id.</param>
        /// <param name="valueName">Name of the cust. value in graph exec. context.</param>
        /// <param name="comaparationType">Type of comparison</param>
        /// <param name="param">Comparation param.</param>
        /// <param name="enableChangeGraphCtxData">Flag which enable write the first true condition to the graph exec. context.</param>
        public ConditionCustomValueNumberBase(Guid id, string valueName, CustomValueComparatorNumberType comaparationType, TParam param, bool enableChangeGraphCtxData) : base(id, valueName, enableChangeGraphCtxData)
        {
            // Assigned through the property so the matching comparator is created as well.
            this.ComparationType = comaparationType;
            this.Param = param;
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="id">Unique id.</param>
        /// <param name="valueId">Id of the cust. value in graph exec. context.</param>
        /// <param name="comaparationType">Type of comparison</param>
        /// <param name="param">Comparation param.</param>
        /// <param name="enableChangeGraphCtxData">Flag which enable write the first true condition to the graph exec. context.</param>
        public ConditionCustomValueNumberBase(Guid id, Guid valueId, CustomValueComparatorNumberType comaparationType, TParam param, bool enableChangeGraphCtxData) : base(id, valueId, enableChangeGraphCtxData)
        {
            this.ComparationType = comaparationType;
            this.Param = param;
        }

        /// <summary>
        /// Compares the custom value found by ValueName or ValueId with Param; the trailing true is
        /// passed through to the value store's lookup.
        /// </summary>
        protected override bool DoComparation(GraphStateCtx graphStateCtx)
        {
            return graphStateCtx.GraphStateCtxCustomValues.DoComparationWithValue<TParam>(this.ValueName, this.ValueId, this.Param, m_ValueComparator, true);
        }
    }
}
