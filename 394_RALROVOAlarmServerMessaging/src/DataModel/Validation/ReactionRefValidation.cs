/*
 * Validation for a property referring to another reaction: the allowed values are the reactions
 * collected from the target's document, and flag 1 is reported as an invalid reference.
 */
using System.Collections.Generic;
using System.Reflection;
using RALROVO.DataModel.Validation;
using RALROVO.AlarmServer.Messaging.DataModel.VisitorActions;
using RALROVO.AlarmServer.Messaging.DataModel.Resources;

namespace RALROVO.AlarmServer.Messaging.DataModel.Validation
{
    public class ReactionRefValidation : EnumeratedValidation<ReactionModel>
    {

        public ReactionRefValidation(PropertyInfo pi) : base(pi) { }
        protected override string GetErrorInfoCore(int flag)
        {
            string message = Messages.UnknownError;
            // Any flag other than 1 gives the generic unknown-error message.
            switch(flag)
            {
                case 1: message = Messages.InvalidReference;
                    break;
            }
            return message;
        }

        protected override int ValidateCore(object target, ReactionModel value)
        {
            return base.ValidateCore(target, value);
        }

        protected override IEnumerable<ReactionModel> GetValues(object target)
        {
            var result =  base.GetValues(target);
            // Targets that are not reactions, or have no ConfigurationDocument context, keep the
            // base values.
            if(target is ReactionModel)
            {
                var doc = ((ReactionModel)target).Context as ConfigurationDocument;
                if(doc != null)
                {
                    // Collect fills the document's reaction list when it is absent; GetReactions
                    // returns it without reaction references.
                    ReactionsVisitor.Collect(doc);
                    result =  ReactionsVisitor.GetReactions(doc);
                }
            }
            return result;
        }
    }
}
