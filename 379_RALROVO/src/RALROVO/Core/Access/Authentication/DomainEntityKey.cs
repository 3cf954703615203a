/*
 * Identifies a user or group by entity type, name and domain. Every name and domain is normalized
 * on the way in: spaces and backslashes are trimmed from both ends, blank input becomes null, and
 * the result is interned. A process-wide default domain, read and written under a reader/writer
 * lock, stands in for keys that carry no domain of their own. Domain, FullName, ToString and
 * Equals therefore reflect whatever default is set when they are called. The Create factories
 * reject an unknown type, while the Type and TypeStr setters store it as Unknown.
 */
using RALROVO.Core.Collections;
using RALROVO.Core.Utility;
using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace RALROVO.Core.Access.Authentication
{
    public struct DomainEntityKey
    {
        #region Gification
        private static readonly ReaderWriterLockSlim m_Lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        private static string m_DefaultDomain;

        private static readonly char[] m_TrimChars = new char[] { ' ', '\\' };
        #endregion

        public static string DefaultDomain
        {
            get
            {
                m_Lock.EnterReadLock();
                try
                {
                    return m_DefaultDomain;
                }
                finally
                {
                    m_Lock.ExitReadLock();
                }
            }
            set
            {
                m_Lock.EnterWriteLock();
                try
                {
                    // Applies the same normalization as Name, so " \CORP " is stored as CORP. Null
                    // or whitespace clears the default, and keys without their own domain then
                    // report none.
                    m_DefaultDomain = string.IsNullOrWhiteSpace(value) ? null : StringHelper.InternSafe(value.Trim(m_TrimChars));
                }
                finally
                {
                    m_Lock.ExitWriteLock();
                }
            }
        }

        private DomainEntityType m_Type;
        public DomainEntityType Type
        {
            get { return m_Type; }
            // Passing false stores an undefined value as Unknown instead of throwing, unlike the
            // Create factories.
            set { m_Type = FixEntityType(value, false); }
        }
        public string TypeStr
        {
            get { return m_Type.ToString(); }
            set { m_Type = FixEntityType(value, false); }
        }

        private string m_Name;
        public string Name
        {
            get { return m_Name; }
            set { m_Name = string.IsNullOrWhiteSpace(value) ? null : StringHelper.InternSafe(value.Trim(m_TrimChars)); }
        }

        private string m_Domain;
        public string Domain
        {
            // Falls back to the default only when no domain was given, so a later change to
            // DefaultDomain changes what domainless keys report.
            get { return m_Domain ?? DefaultDomain; }
            set { m_Domain = string.IsNullOrWhiteSpace(value) ? null : StringHelper.InternSafe(value.Trim(m_TrimChars)); }
        }
        public string Domain_DefaultAsNull
        {
            // Compares the stored domain, not the effective one, by ordinal case-sensitive
            // equality. It returns null when no domain was given or when the given one equals the
            // current default.
            get { return m_Domain == DefaultDomain ? null : m_Domain; }
        }

        public string FullName
        {
            get
            {
                // With domain CORP and name alice this gives CORP\alice. Only when there is
                // neither an own domain nor a default is the bare name returned.
                if (Domain != null)
                    return $"{Domain}\\{m_Name}";
                else
                    return Name;
            }
        }
        public string FullName_WithoutDefaultDomain
        {
            get
            {
                if (Domain_DefaultAsNull != null)
                    return $"{Domain}\\{m_Name}";
                else
                    return Name;
            }
        }

        public bool IsUser { get { return Type == DomainEntityType.User; } }
        public bool IsGroup { get { return Type == DomainEntityType.Group; } }

        private DomainEntityKey(DomainEntityType type, string name, string domain)
        {
            m_Type = FixEntityType(type, true);
            m_Name = string.IsNullOrWhiteSpace(name) ? null : StringHelper.InternSafe(name.Trim(m_TrimChars));
            m_Domain = string.IsNullOrWhiteSpace(domain) ? null : StringHelper.InternSafe(domain.Trim(m_TrimChars));
        }

        public static DomainEntityKey Create(DomainEntityType type, string name, string domain)
        {
            return new DomainEntityKey(FixEntityType(type, true), name, domain);
        }
        public static DomainEntityKey Create(string type, string name, string domain)
        {
            return new DomainEntityKey(FixEntityType(type, true), name, domain);
        }
        public static DomainEntityKey Create_FromFullName(string type, string fullName)
        {
            return Create_FromFullName(FixEntityType(type, true), fullName);
        }
        /// <summary>
        /// Splits at the first backslash: CORP\alice gives domain CORP and name alice, and A\B\C
        /// gives domain A and name B\C. No backslash, or one at position 0, means no domain; the
        /// constructor's trimming then turns \alice into alice.
        /// </summary>
        public static DomainEntityKey Create_FromFullName(DomainEntityType type, string fullName)
        {
            if (string.IsNullOrWhiteSpace(fullName))
                return new DomainEntityKey(type, null, null);

            int index = fullName.IndexOf('\\');
            if (index <= 0)
                return new DomainEntityKey(type, fullName, null);
            else
                return new DomainEntityKey(type, fullName.Substring(index + 1), fullName.Substring(0, index));
        }

        /// <summary>
        /// Parses case-insensitively, so user and USER both give User. Null or unparsable text
        /// becomes Unknown, which throws only when throwIfUnknown is set.
        /// </summary>
        public static DomainEntityType FixEntityType(string type, bool throwIfUnknown)
        {
            DomainEntityType omType;
            if (!Enum.TryParse(type, true, out omType))
                omType = DomainEntityType.Unknown;

            if (throwIfUnknown && omType == DomainEntityType.Unknown)
                throw new Exception($"Value '{type}' is not allowed value of entity type.");

            return omType;
        }
        public static DomainEntityType FixEntityType(DomainEntityType type, bool throwIfUnknown)
        {
            // A value outside the declared members, such as (DomainEntityType)7, is mapped to 0,
            // which is Unknown.
            var omType = (DomainEntityType)(Enum.IsDefined(typeof(DomainEntityType), type) ? (int)type : 0);

            if (throwIfUnknown && omType == DomainEntityType.Unknown)
                throw new Exception($"Value '{type}' is not allowed value of entity type.");

            return omType;
        }

        public override int GetHashCode()
        {
            // Domain is left out of the hash. Keys differing only in domain share a hash while
            // Equals still separates them, and the hash stays the same when DefaultDomain changes.
            return HashUtils.CombineHashCodes(m_Type.GetHashCode(), m_Name?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return ToString(null);
        }
        /// <summary>
        /// In the format, T drops the type prefix, D drops the domain, and d drops the domain only
        /// when it equals the default. With default CORP, no format gives User:CORP\alice and "Td"
        /// gives alice.
        /// </summary>
        public string ToString(string format)
        {
            StringBuilder sb = new StringBuilder();

            bool omitType = false, omitDomain = false, ignoreDefaultDomain = false;
            if (!string.IsNullOrEmpty(format))
            {
                omitType = format.Contains("T");
                omitDomain = format.Contains("D");
                ignoreDefaultDomain = format.Contains("d");
            }

            if (!omitType)
            {
                sb.Append(m_Type.ToString());
                sb.Append(':');
            }
            if (!omitDomain)
            {
                if (!ignoreDefaultDomain || Domain != DefaultDomain)
                {
                    sb.Append(Domain);
                    sb.Append('\\');
                }
            }
            sb.Append(m_Name);

            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DomainEntityKey))
                return false;

            return Equals((DomainEntityKey)obj);
        }
        public bool Equals(DomainEntityKey other)
        {
            // Uses the effective Domain, so a key without a domain equals one whose explicit
            // domain matches the current default. All three parts are compared ordinally and
            // case-sensitively.
            return m_Type == other.m_Type
                && string.Equals(m_Name, other.m_Name)
                && string.Equals(Domain, other.Domain);
        }
    }
}
