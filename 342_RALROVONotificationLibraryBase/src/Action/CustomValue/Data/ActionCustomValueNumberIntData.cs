/*
 * Int32 form of the numeric action data, used by ActionCustomValueNumberInt; it only forwards to
 * the base constructors, so the target can be given by name or by id, together with the operation
 * and an integer parameter.
 */
using RALROVO.NotificationLibrary.Shared.CustomValue;
using System;

namespace RALROVO.NotificationLibrary.Base.Action.CustomValue.Data
{
    public class ActionCustomValueNumberIntData : ActionCustomValueNumberBaseData<Int32>
    {
        #region Constructors 
        public ActionCustomValueNumberIntData()
        {

        }

        public ActionCustomValueNumberIntData(String valueName, CustomValueOperatorNumberType operationType, Int32 param) : base(valueName, operationType, param)
        {
        }

        public ActionCustomValueNumberIntData(Guid valueId, CustomValueOperatorNumberType operationType, Int32 param) : base(valueId, operationType, param)
        {
        }
        #endregion
    }
}
