/*
 * Checks that a string value occurs at most once among the ids counted for one context in the
 * target's document, giving flag 1 when it occurs more often. ContextId, taken from the first
 * constructor parameter, selects which cached id count is used.
 */
using System.Reflection;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Access.Tree;
using RALROVO.DataModel.Validation;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Messaging.DataModel.VisitorActions;


namespace RALROVO.AlarmServer.Messaging.DataModel.Validation
{
    public class UniquenessValidation : PropertyValidation<object>
    {
        string m_ContextId;
        public string ContextId
        {
            get { return m_ContextId; }
            private set { m_ContextId = value; }
        }

        public UniquenessValidation(PropertyInfo pi)
            : base(pi)
        {
        }

        public UniquenessValidation(PropertyInfo pi, object[] parameters) : base(pi)
        {
            // parameters[0] must exist and be a string; otherwise IndexOutOfRangeException or
            // InvalidCastException is thrown.
            ContextId = ((string)(parameters[0]));
        }

        protected override int ValidateCore(object target, object value)
        {
            int errorCode = 0;
            // Non-string values and targets without a document pass with 0.
            if (target.GetMsgDocument() != null && value is string)
            {
                IdsVisitor.CollectUsedIds(target.GetMsgDocument(), ContextId);
                // The count includes the object being validated: one occurrence gives 1 and
                // passes, a second node with the same id makes it 2 and fails.
                if (IdsVisitor.GetIdsCountForDocument(target.GetMsgDocument(), ContextId, (string)value) > 1)
                    errorCode = 1;
            }
            return errorCode;
        }

        protected override string GetErrorInfoCore(int flag)
        {
            string message = "";
            if (flag == 1)
            {
                message = "this object is not unique over document";
            }
            return message;
        }
    }
}
