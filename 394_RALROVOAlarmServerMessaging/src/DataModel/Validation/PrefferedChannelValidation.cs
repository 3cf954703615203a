/*
 * Supplies the allowed preferred channels of a send reaction: its SendKind picks a channel model
 * type and only channels of exactly that type, gathered from the whole document, are offered.
 * Other targets, and send reactions whose context is not a ConfigurationDocument, get the base
 * class's values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RALROVO.DataModel.Validation;
using RALROVO.AlarmServer.Messaging.DataModel.VisitorActions;
using RALROVO.AlarmServer.Messaging.DataModel.Resources;

namespace RALROVO.AlarmServer.Messaging.DataModel.Validation
{
    public class PrefferedChannelValidation : EnumeratedValidation<ChannelBaseModel>
    {

        public PrefferedChannelValidation(PropertyInfo pi) : base(pi) { }


        protected override IEnumerable<ChannelBaseModel> GetValues(object target)
        {
            var result =  base.GetValues(target);
            if(target is SendReactionModel)
            {
                var reaction = (SendReactionModel)target;
                var doc = ((SendReactionModel)target).Context as ConfigurationDocument;
                if(doc != null)
                {
                   Type channelType = null;
                    // A SendKind without a case leaves channelType null; no GetType result equals
                    // null, so the result is then empty.
                    switch(reaction.SendKind)
                    {
                        case SendKind.Mail: channelType = typeof(SmtpServerModel);
                            break;
                        case SendKind.Sms: channelType = typeof(GsmChannelModel);
                            break;
                        case SendKind.Skype: channelType = typeof(SkypeChannelModel);
                            break;
                        case SendKind.Twitter: channelType = typeof(TwitterChannelModel);
                            break;
                        case SendKind.TelrirelWs: channelType = typeof(TelrirelWebServiceChannelModel);
                            break;
                    }
                    // Collect must run first, since Get reads the list Collect stores.
                    ChannelsVisitor.Collect(doc);
                    // Exact type comparison: subclasses of the chosen model are excluded; the
                    // filter runs when the result is enumerated.
                    result = ChannelsVisitor.Get(doc).Where(x => x.GetType() == channelType);
                }
            }
            return result;
        }

    }
}
