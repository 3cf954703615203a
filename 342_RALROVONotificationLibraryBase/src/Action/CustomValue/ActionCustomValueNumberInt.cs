/*
 * Concrete Int32 form of the numeric custom-value action, identified by the type string
 * "customValueNumberInt". It adds one check to the base validation: a Divide operation with a
 * parameter of 0 is rejected, so division by zero is caught during validation rather than when the
 * action runs.
 */
using RALROVO.NotificationLibrary.Base.Action.CustomValue.Data;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.CustomValue;
using System;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Base.Action.CustomValue
{
    public class ActionCustomValueNumberInt : ActionCustomValueNumberBase<Int32>
    {
        /// <summary>
        /// ActionData stays null, so no operator exists until ActionData is assigned.
        /// </summary>
        public ActionCustomValueNumberInt() : this(Guid.Empty, null)
        {
        }

        public ActionCustomValueNumberInt(Guid id, ActionCustomValueNumberIntData actionData) : base(id, actionData)
        {
        }

        public override String GetActionType()
        {
            return "customValueNumberInt";
        }

        /// <summary>
        /// Runs the base checks first and then the divide check, and reports both; for example, an
        /// empty custom-value set together with Divide by 0 yields two messages joined by "; ".
        /// </summary>
        public override Boolean Validate(IActionMessageResolver actionMessageResolver, IEnumerable<ICustomValue> customValues, out string errorMessage)
        {
            string baseErrMessage                                       = null;
            List<String> errorMessages                                  = new List<String>();

            bool resIsValid                                             = true;

            if (!base.Validate(actionMessageResolver, customValues, out baseErrMessage))
            {
                errorMessages.Add(baseErrMessage);
                resIsValid                                              = false;
            }

            // Null data is already reported by the base check, so this check simply skips it.
            if (this.ActionData != null)
            {
                if (this.ActionData.OperationType == CustomValueOperatorNumberType.Divide && this.ActionData.Param == 0)
                {
                    errorMessages.Add("ActionCustomValueNumberInt: ActionData contains operation Divide and param is set to 0");
                    resIsValid                                          = false;
                }
            }


            // Outs
            errorMessage                                                = String.Join("; ", errorMessages);

            return resIsValid;
        }
    }
}
