/*
 * SMS action data: a phone number template and the id of a modem configuration; Copy clones it
 * through the base Copy, which duplicates Metadata.
 */
using System;

namespace RALROVO.NotificationLibrary.Base.Action.Data
{
    public class ActionSmsData : ActionBaseData
    {
        
        public String                           PhoneNumberTemplate     { get; set; }      

        public String                               ModemConfigId       { get; set; }
        

        public ActionSmsData Copy()
        {
            return (ActionSmsData) base.Copy<ActionSmsData>();
        }

    }
}
