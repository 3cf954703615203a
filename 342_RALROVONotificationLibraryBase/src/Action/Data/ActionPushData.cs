/*
 * Push notification action data: recipient and title templates plus optional display and delivery
 * settings such as badge, sound, icon, priority, collapse key and time to live. Copy uses the base
 * Copy, so only Metadata is copied into a new array.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Base.Action.Data
{
    public class ActionPushData : ActionBaseData
    {
        
        public String                           ToTemplate              { get; set; }      
        public String                           TitleTemplate           { get; set; }

        public String                           Badge                   { get; set; }
        public String                           Priority                { get; set; }
        public String                           Sound                   { get; set; }
        public String                           ClickAction             { get; set; }
        public String                           Subtitle                { get; set; }
        public String                           Icon                    { get; set; }
        public String                           Tag                     { get; set; }
        public String                           Color                   { get; set; }

        /// <summary>
        /// The base Copy does not duplicate this dictionary, so a copy and its original share it,
        /// and changing entries through one changes them for the other.
        /// </summary>
        public Dictionary<string, string>       Data                    { get; set; }

        public String                               Condition           { get; set; }

        public String                               CollapseKey         { get; set; }

        public bool?                                ContentAvailable    { get; set; }

        public long?                                TimeToLive          { get; set; }

        public String                               RestrictedPackageName           { get; set; }
        

        public ActionPushData Copy()
        {
            return (ActionPushData) base.Copy<ActionPushData>();
        }

    }

}
