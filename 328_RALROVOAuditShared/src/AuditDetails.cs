using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using RALROVO.Core.Ntp.Interfaces;
using RALROVO.Core.Persistence.Fingerprint;
using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// Audit record details as list of key-value pairs.
    /// </summary>
    public class AuditDetails : List<AuditDetailItem>
    {
        #region Event system helper methods

        /// <summary>
        /// Static factory method.
        /// </summary>
        public static AuditDetails Create_FromSerializedDetails(string serializedDetails)
        {
            // A serialized "null" gives a null list, not an empty one. Lists built this way always
            // log values quoted, because the quoting flag is not part of the JSON.
            return JsonConvert.DeserializeObject<AuditDetails>(serializedDetails);
        }

        #endregion




        #region Fields

        /// <summary>
        /// If set to true (default value) values are logged with quotation marks, otherwise without them.
        /// </summary>
        /// <remarks>
        /// This setting should be packaged into the serialized value (not currently supported). Then after storing
        /// de-serialized record into ES legacy al up the log API, this setting can be restored.
        /// Now, this setting is not serialized and de-serialization in ES always use default value. 
        /// so details will always be logged with quotation marks there.
        /// </remarks>
        private bool m_LogValuesWithQuotationMarks;

        #endregion


        #region Constructors

        /// <summary>
        /// CTOR. Creates empty list.
        /// </summary>
        public AuditDetails() 
        {
            // Quoting is on by default, matching what de-serialized lists always use.
            m_LogValuesWithQuotationMarks = true;
        }
        /// <summary>
        /// CTOR. Creates empty list (with setting of m_LogValuesWithQuotationMarks).
        /// </summary>
        public AuditDetails(bool logValuesWithQuotationMarks)
        {
            m_LogValuesWithQuotationMarks = logValuesWithQuotationMarks;
        }

        #endregion




        #region Add methods

        /// <summary>
        /// Add string value.
        /// </summary>
        public void Add (string key, string value)
        {
            Add(new AuditDetailItem(key, value));
        }

        /// <summary>
        /// Add <see cref="IToStringEx"/> value.
        /// </summary>
        public void Add(string key, IToStringEx value)
        {
            // A null value throws here, unlike the string overload, which stores null.
            Add(new AuditDetailItem(key, value.ToStringEx(false, true, true, false)));
        }

        /// <summary>
        /// Add Guid value.
        /// </summary>
        public void Add(string key, Guid value)
        {
            // XmlConvert gives the lowercase hyphenated form of the Guid, with no braces.
            Add(new AuditDetailItem(key, XmlConvert.ToString(value)));
        }
        /// <summary>
        /// Add nullable Guid value.
        /// </summary>
        public void Add(string key, Guid? value)
        {
            // A missing value is stored as the literal text "null", so it cannot be told apart
            // from a real "null" string.
            Add(new AuditDetailItem(key, value.HasValue ? XmlConvert.ToString(value.Value) : "null"));
        }

        /// <summary>
        /// Add DateTime value.
        /// </summary>
        public void Add(string key, DateTime value)
        {
            // The format has two spaces between date and time. The suffix is " utc", " loc" or
            // nothing for an unspecified Kind, e.g. "2024-01-02  03:04:05 utc".
            Add(new AuditDetailItem(key, value.ToString("yyyy-MM-dd  HH:mm:ss") + (value.Kind == DateTimeKind.Utc ? " utc" : (value.Kind == DateTimeKind.Local ? " loc" : ""))));
        }
        /// <summary>
        /// Add nullable DateTime value.
        /// </summary>
        public void Add(string key, DateTime? value)
        {
            Add(new AuditDetailItem(key, value.HasValue ? value.Value.ToString("yyyy-MM-dd  HH:mm:ss") + (value.Value.Kind == DateTimeKind.Utc ? " utc" : (value.Value.Kind == DateTimeKind.Local ? " loc" : "")) : "null"));
        }

        #endregion




        #region Fingerprint

        /// <summary>
        /// Adds data used in fingerprint estimation to destination fingerpring generator.
        /// </summary>
        internal void AddFingerprint(FingerprintGenerator destinationFingerprint)
        {
            // The count goes in first so that item boundaries count toward the hash, and lists of
            // different length do not run together into the same data.
            destinationFingerprint.AddData((int?)Count);
            for (int si = 0, sc = Count; si < sc; si++)
            {
                destinationFingerprint.AddData(this[si].Name);
                destinationFingerprint.AddData(this[si].Value);
            }
        }

        #endregion



        #region Equals

        /// <summary>
        /// Checks equality.
        /// </summary>
        public static bool Equals(AuditDetails a, AuditDetails b)
        {
            int ac = a == null ? 0 : a.Count;
            int bc = b == null ? 0 : b.Count;

            // null equals to zero-elements list
            if (ac == 0 && bc == 0) return true;

            if (ac != bc) return false;

            for (int si = 0; si < ac; si++)
            {
                // The comparison is ordinal and depends on order, so the same pairs in a different
                // order are not equal.
                if (a[si].Name != b[si].Name || a[si].Value != b[si].Value)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion




        #region Others

        /// <summary>
        /// Serializes current object.
        /// </summary>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Builds message identical to text that in SH2 would be stored in ES legacy ADM log table.
        /// </summary>
        /// <remarks>
        /// Values are surrounded by quotation marks when <see cref="m_LogValuesWithQuotationMarks"/> is set.
        /// </remarks>
        public string BuildMessageForLog()
        {
            var sb = new StringBuilder();
            foreach (var pair in this)
            {
                if (m_LogValuesWithQuotationMarks)
                {
                    // Values are wrapped in single quotes, e.g. "Points: '88', Name: 'x', ".
                    sb.AppendFormat("{0}: '{1}', ", pair.Name, pair.Value);
                }
                else
                {
                    sb.AppendFormat("{0}: {1}, ", pair.Name, pair.Value);
                }
            }

            // remove the last separator string (", ")
            if (sb.Length > 1)
            {
                // 2 is length of the separator string
                sb = sb.Remove(sb.Length - 2, 2);
            }

            return sb.ToString();
        }

        #endregion
    }
}
