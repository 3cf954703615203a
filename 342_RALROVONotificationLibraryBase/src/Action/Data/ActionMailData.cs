/*
 * Mail action data: recipient and subject templates, a content type of plain text or HTML, and the
 * id of an SMTP configuration. Copy goes through the base Copy, which gives the copy its own
 * Metadata array.
 */
using System;

namespace RALROVO.NotificationLibrary.Base.Action.Data
{
    public enum MailContentType
    {
        PlainText = 0,
        Html = 1
    }

    public class ActionMailData : ActionBaseData
    {
        
        public String                           AddrToTemplate          { get; set; }      
        public String                           SubjectTemplate         { get; set; }

        public MailContentType                  MessageType             { get; set; }

        public String                           SmtpConfigId            { get; set; }
        

        public ActionMailData Copy()
        {
            return (ActionMailData) base.Copy<ActionMailData>();
        }

    }

}
