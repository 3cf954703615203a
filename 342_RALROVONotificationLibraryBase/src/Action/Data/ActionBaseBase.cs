/*
 * Base data shared by the mail, SMS and push action data: metadata pairs, a validity span, and a
 * message template given either inline or as a reference id. Its generic Copy makes a memberwise
 * clone and then gives the copy its own Metadata array. The file also holds a small options class
 * with two flags about user info.
 */
using RALROVO.NotificationLibrary.Shared.Condition;
using System;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Base.Action.Data
{
    public abstract class ActionBaseData
    {

        public KeyValuePair<String, String>[]   Metadata                        { get; set; }

        public TimeSpan                         Validity                        { get; set; }

        public String                           MessageTemplate                 { get; set; }
        public bool                             IsMessageTemplateReference      { get; set; }
        public Guid                             MessageTemplateReferenceId      { get; set; }


        /// <summary>
        /// Only Metadata gets a new array; all other reference members are shared with the
        /// original.
        /// </summary>
        protected virtual T Copy<T>() where T : ActionBaseData
        {
            T res =  (T) this.MemberwiseClone();

            if (this.Metadata != null)
            {
                List<KeyValuePair<String, String>> newMetadata = new List<KeyValuePair<string, string>>();

                foreach (KeyValuePair<String, String> kvEntry in this.Metadata)
                {
                    // KeyValuePair is a struct with string parts, so copying each entry into a new
                    // list produces an array independent of the original.
                    newMetadata.Add(new KeyValuePair<string, string>(kvEntry.Key, kvEntry.Value));
                }

                res.Metadata = newMetadata.ToArray();
            }

            return res;
        }

        protected ActionBaseData()
        {

        }

    }

    public class UserInfoFullForResolvingRequestParams
    {
        public bool IncludingMetadataInfo;
        public bool IncludingDeviceInfo;
    }

}
