/*
 * Holds the ordered name/value detail pairs attached to an audit record. It supports JSON
 * round-tripping, an order-sensitive equality check and feeding its contents into a record's
 * fingerprint.
 */
using RALROVO.Core.Persistence.Fingerprint;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RALROVO.Audit.Shared
{
    public class AuditDetailItem
    {
        [JsonProperty("n", NullValueHandling = NullValueHandling.Ignore)]
        public string Name;

        [JsonProperty("v", NullValueHandling = NullValueHandling.Ignore)]
        public string Value;

        public AuditDetailItem() { }
        public AuditDetailItem(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    public class AuditDetails : List<AuditDetailItem>
    {
        #region Create_*()
        /// <summary>
        /// The JSON literal null yields a null list; callers in AuditRecord skip this call for
        /// blank input.
        /// </summary>
        public static AuditDetails Create_FromSerializedDetails(string serializedDetails)
        {
            return JsonConvert.DeserializeObject<AuditDetails>(serializedDetails);
        }
        #endregion

        #region Member methods
        /// <summary>
        /// Hides List.Add with a key/value overload; code holding the object as a
        /// List&lt;AuditDetailItem&gt; still reaches the base Add.
        /// </summary>
        public new void Add(string key, string value)
        {
            base.Add(new AuditDetailItem(key, value));
        }

        internal void AddFingerprint(FingerprintGenerator destinationFingerprint)
        {
            // Writing the count first, then each name and value in list order, makes the
            // fingerprint depend on both how many items there are and their order.
            destinationFingerprint.AddData(Count);
            for (int d = 0; d < Count; d++)
            {
                AuditDetailItem item = this[d];
                destinationFingerprint.AddData(item.Name);
                destinationFingerprint.AddData(item.Value);
            }
        }

        public static bool Equals(AuditDetails a, AuditDetails b)
        {
            // Null and empty lists both give a count of 0, so comparing null with an empty list
            // returns true.
            int countA = (a == null ? 0 : a.Count);
            int countB = (b == null ? 0 : b.Count);
            if (countA == 0 && countB == 0)
                return true;
            if (countA != countB)
                return false;
            // Items are compared pairwise by position with ordinal string equality, so the same
            // pairs in a different order are unequal.
            for (int i = 0; i < countA; i++)
            {
                var A = a[i];
                var B = b[i];
                if (A.Name != B.Name || A.Value != B.Value)
                    return false;
            }

            return true;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
        #endregion
    }
}
