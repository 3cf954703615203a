/*
 * Adds the numeric operation to apply and its parameter of type TParam to the target lookup. Both
 * constructors mirror the base ones, choosing a name or an id as the target, and each also sets
 * OperationType and Param. The inherited shallow Copy duplicates Param when TParam is a value type
 * such as Int32.
 */
using RALROVO.NotificationLibrary.Shared.CustomValue;
using System;

namespace RALROVO.NotificationLibrary.Base.Action.CustomValue.Data
{
    public abstract class ActionCustomValueNumberBaseData<TParam> : ActionCustomValueBaseData
    {
        /// <summary>
        /// Read when this data is assigned to an action's ActionData, where it chooses the operator
        /// that gets built.
        /// </summary>
        public CustomValueOperatorNumberType            OperationType                           { get; set; }
        public TParam                                   Param                                   { get; set; }


        #region Constructor

        public ActionCustomValueNumberBaseData()
        {

        }

        public ActionCustomValueNumberBaseData(String valueName, CustomValueOperatorNumberType operationType, TParam param) : base(valueName)
        {
            OperationType                                       = operationType;
            Param                                               = param;
        }

        public ActionCustomValueNumberBaseData(Guid valueId, CustomValueOperatorNumberType operationType, TParam param) : base(valueId)
        {
            OperationType                                       = operationType;
            Param                                               = param;
        }


        #endregion // Constructor
    }
}
