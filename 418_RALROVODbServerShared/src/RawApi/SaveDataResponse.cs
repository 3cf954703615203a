using System;
using System.Linq;

namespace RALROVO.Db.Server.Shared.RawApi
{
    public class SaveDataResponse : StatusMessageResponse
    {
        //
        // Summary:
        //     Gets or sets the indices of invalid records in passed payload. The index is
        //     0-based. It means that the minimum invalid index is 0.
        public int[] InvalidRecords { get; set; } = Array.Empty<int>();

        //
        // Summary:
        //     Gets or sets the count of saved records.
        public int SavedRecords { get; set; }

        /// <summary>
        /// Status fields come first from the base, then saved_records; invalid_records is written
        /// only when there is at least one index.
        /// </summary>
        internal override void WriteTo(WriteContext cx)
        {
            base.WriteTo(cx);

            cx.WriteKeyValue("saved_records", SavedRecords);

            if (InvalidRecords.Length > 0)
            {
                cx.WriteKey("invalid_records");

                // Indexes are joined with commas and no trailing comma, e.g. [0,3,7] becomes
                // "invalid_records:0,3,7" followed by a newline.
                for (var i = 0; i < InvalidRecords.Length; i++)
                {
                    if (i > 0)
                    {
                        cx.Write(',');
                    }

                    cx.Write(InvalidRecords[i]);
                }

                cx.Write('\n');
            }
        }

        internal override void AssignMetadataValue(string key, string value, ReadContext cx)
        {
            if (key == "invalid_records")
            {
                // Splits on commas and parses each part; an empty value yields one empty element,
                // which is passed to ReadInt as is.
                InvalidRecords = value.Split(',').Select(Helper.ReadInt).ToArray();
            }
            else if (key == "saved_records")
            {
                SavedRecords = Helper.ReadInt(value);
            }
            else
            {
                base.AssignMetadataValue(key, value, cx);
            }
        }
    }
}
