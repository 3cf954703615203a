/*
 * Validation for a recipient string whose error flags map to per-channel messages: 1 for mail, 2
 * for phone numbers, 3 for Twitter ids and 4 for Skype ids. ValidateCore starts from 0, the value
 * callers treat as no error, and only looks at targets that are send reactions, switching on their
 * SendKind.
 */
using System.Reflection;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Access.Tree;
using RALROVO.DataModel.Validation;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Messaging.DataModel.VisitorActions;
using RALROVO.AlarmServer.Messaging.DataModel.Resources;


namespace RALROVO.AlarmServer.Messaging.DataModel.Validation
{
    public class RecipientValidation : PropertyValidation<string>
    {
        public RecipientValidation(PropertyInfo pi)
            : base(pi)
        {
        }

        protected override string GetErrorInfoCore(int flag)
        {
            string message = Messages.UnknownError;
            // Flags outside 1 to 4, including 0, fall back to the generic unknown-error message.
            switch (flag)
            {
                case 1:
                    message = Messages.InvalidMail;
                    break;
                case 2:
                    message = Messages.InvalidPhoneNumber;
                    break;
                case 3:
                    message = Messages.InvalidTwitterId;
                    break;
                case 4:
                    message = Messages.InvalidSkypeId;
                    break;
            }
            return message;
        }

        protected override int ValidateCore(object target, string value)
        {
            int res = 0;
            // Targets of any other type keep the result 0.
            if (target is SendReactionModel)
            {
                switch (((SendReactionModel)target).SendKind)
                {
                    case SendKind.Mail:
                        break;
                    case SendKind.Sms:
                        break;                    
                    case SendKind.Skype:
                        break;
                    case SendKind.Twitter:
                        break;
                }
            }
            return res;
        }
    }
}
