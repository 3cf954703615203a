/*
 * Metadata for a save request: a save mode, identifying keys, keys and an interval. They are
 * written as key/value lines after the base metadata and read back by matching the same key names.
 */
using System;
using System.Text.Json;

namespace RALROVO.Db.Server.Shared.RawApi
{
    public class SaveDataRequest : RawMetadata
    {
        
        public enum SaveMode
        {
            SkipErrors, // Default behaviour - skip erroneous records
            Strict      // Atomic behaviour - skip everything if erroneous record is encountered
        }

        public SaveMode Mode { get; set; }

        public RawKeys IdKeys { get; set; }
        public RawKeys Keys { get; set; }
        public TimeSpan Interval { get; set; }

        /// <summary>
        /// Base keys are written first, followed by save_mode, id_keys, keys and interval, in that
        /// order.
        /// </summary>
        internal override void WriteTo(WriteContext cx)
        {
            base.WriteTo(cx);
            cx.WriteKeyValue("save_mode", Mode);
            cx.WriteKeyValue("id_keys", IdKeys);
            cx.WriteKeyValue("keys", Keys);
            cx.WriteKeyValue("interval", Interval);
        }

        /// <summary>
        /// Each recognised key returns after assignment. Any other key goes to the base class, so
        /// shared metadata keys are still parsed.
        /// </summary>
        internal override void AssignMetadataValue(string key, string value, ReadContext cx)
        {
            if (key == "save_mode")
            {
                Mode = Helper.ReadEnum<SaveMode>(value, "save_mode");
                return;
            }
            else if (key == "interval")
            {
                Interval = Helper.ReadTimeSpan(value);
                return;
            }
            else if (key == "id_keys")
            {
                IdKeys = Helper.ReadKeys(value);
                return;
            }
            else if (key == "keys")
            {
                Keys = Helper.ReadKeys(value);
                return;
            }
            else
            {
                base.AssignMetadataValue(key, value, cx);
            }
        }
    }


   
}
