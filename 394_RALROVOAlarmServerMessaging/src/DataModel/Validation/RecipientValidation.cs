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
            string s = Messages.UnknownError;
            switch (flag)
            {
                case 1:
                    s = Messages.InvalidMail;
                    break;
                case 2:
                    s = Messages.InvalidPhoneNumber;
                    break;
                case 3:
                    s = Messages.InvalidTwitterId;
                    break;
                case 4:
                    s = Messages.InvalidSkypeId;
                    break;
            }
            return s;
        }

        /// <summary>
        /// Every send kind currently yields 0, so this validation never reports an error.
        /// </summary>
        protected override int ValidateCore(object target, string value)
        {
            int res = 0;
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
