/*
 * Identifies a user, group or other domain entity by type, name and domain. Names are normalized
 * (blank becomes null, spaces and backslashes are trimmed, strings are interned) so keys compare
 * reliably. A process-wide DefaultDomain, guarded by a reader-writer lock, stands in for a missing
 * domain of persistent entity types, both in the Domain getter and in the static domain comparison
 * helpers. Equality and hashing treat LoggedUser and PersistentUser as one type and use the
 * resolved domain, so setting DefaultDomain changes how existing keys compare and hash.
 */
using System;
using System.Text;
using System.Threading;
using RALROVO.Core.Collections;
using RALROVO.Core.Utility;

namespace RALROVO.Core.Access.Authentication
{
	using StringHelper = RALROVO.Core.Utility.StringHelper;
	public struct DomainEntityKey
	{
		/// <summary>
		/// NoRecursion makes a nested enter on the same thread throw, so neither accessor may call
		/// the other while holding the lock.
		/// </summary>
		static private readonly ReaderWriterLockSlim m_Lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		static private readonly char[] m_TrimChars = new char[] { ' ', '\\' };
		static private string m_DefaultDomain = null;
		/// <summary>
		/// Becomes true on the first assignment of DefaultDomain and stays true even when the
		/// assigned value was blank and stored as null.
		/// </summary>
		static private bool m_DefaultDomainSet = false;

		/// <summary>
		/// Nastavuje len pred kazdym logovanim
		/// 
		/// Defaultni domena uzivatelu a skupin v te domene je nastavena i v pripade zakazani domain pouzivani
		/// </summary>
		static public string DefaultDomain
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
					// Blank input is stored as null; otherwise spaces and backslashes are trimmed
					// from both ends, so " CORP\ " becomes "CORP".
					m_DefaultDomain = (string.IsNullOrWhiteSpace(value)) ? (null) : (StringHelper.InternSafe(value.Trim(m_TrimChars)));
					m_DefaultDomainSet = true;
				}
				finally
				{
					m_Lock.ExitWriteLock();
				}
			}
		}

		static public bool DefaultDomainSet
		{
			get
			{
				m_Lock.EnterReadLock();
				try
				{
					return m_DefaultDomainSet;
				}
				finally
				{
					m_Lock.ExitReadLock();
				}
			}
		}

		private DomainEntityType m_Type;
		private string m_Name;
		private string m_Domain;


		public DomainEntityType Type
		{
			get { return m_Type; }
			// Passing false stores an undefined enum value as Unknown instead of throwing.
			set { m_Type = FixEntityType(value, false); }
		}

		public string Name
		{
			get { return m_Name; }
			// Unlike the constructor, this setter trims for every entity type.
			set { m_Name = (string.IsNullOrWhiteSpace(value)) ? (null) : (StringHelper.InternSafe(value.Trim(m_TrimChars))); }
		}

		public string Domain
		{
			// For persistent types a null stored domain reads as the current DefaultDomain, so the
			// result can change when DefaultDomain is set later.
			get { return FixDomain(m_Type, m_Domain); }
			set { m_Domain = (string.IsNullOrWhiteSpace(value)) ? (null) : (StringHelper.InternSafe(value.Trim(m_TrimChars))); }
		}

		public string FullName
		{
			get
			{
				string domain = this.Domain;

				if (domain != null)
				{
					// Example: domain CORP and name jdoe give CORP\jdoe; with no resolved domain
					// only the name, possibly null, is returned.
					return string.Format("{0}\\{1}", domain, m_Name);
				}
				else
				{
					return m_Name;
				}
			}
		}

		public bool IsUser
		{
			get { return Type == DomainEntityType.LoggedUser || Type == DomainEntityType.PersistentUser; }
		}

		public bool IsGroup
		{
			get { return Type == DomainEntityType.Group; }
		}

		public bool IsDefaultDomain
		{
			get { return this.Domain == DefaultDomain; }
		}

		static public string FixDomainOfPersistentEntity(string domain)
		{
			return domain ?? DefaultDomain;
		}

		static private bool IsPersistentEntity(DomainEntityType entityType)
		{
			// Unknown and LoggedUser are the only non-persistent types; every other type gets the
			// default domain filled in.
			if (entityType == DomainEntityType.Unknown || entityType == DomainEntityType.LoggedUser)
				return false;
			else
				return true;
		}

		static public string FixDomain(DomainEntityType entityType, string domain)
		{
			if (!IsPersistentEntity(entityType))
				return domain;

			return FixDomainOfPersistentEntity(domain);
		}

		static public bool DomainsEqualsDefaultDomain(DomainEntityType entityType, string entityDomain)
		{
			return FixDomain(entityType, entityDomain) == DefaultDomain;
		}

		static public bool DomainsEqualsOfPersistentEntities(string entityDomain1, string entityDomain2)
		{
			return FixDomainOfPersistentEntity(entityDomain1) == FixDomainOfPersistentEntity(entityDomain2);
		}

		static public bool DomainsEquals(DomainEntityType entityType1, string entityDomain1, DomainEntityType entityType2, string entityDomain2)
		{
			return FixDomain(entityType1, entityDomain1) == FixDomain(entityType2, entityDomain2);
		}

		private DomainEntityKey(DomainEntityType type, string name, string domain)
		{
			m_Type = FixEntityType(type, true);
			// A blank name or domain becomes null; only persistent types are trimmed, so a
			// LoggedUser keeps its strings as given.
			m_Name = (string.IsNullOrWhiteSpace(name)) ? (null) : ((IsPersistentEntity(type)) ? (StringHelper.InternSafe(name.Trim(m_TrimChars))) : (StringHelper.InternSafe(name)));
			m_Domain = (string.IsNullOrWhiteSpace(domain)) ? (null) : ((IsPersistentEntity(type)) ? (StringHelper.InternSafe(domain.Trim(m_TrimChars))) : (StringHelper.InternSafe(domain)));
		}

		static public DomainEntityKey Create(DomainEntityType type, string name, string domain)
		{
			return new DomainEntityKey(FixEntityType(type, true), name, domain);
		}

		static public DomainEntityKey Create(string type, string name, string domain)
		{
			// Parsing ignores case, so "group" yields Group. A null or unparsable string throws
			// here, and a numeric string naming no defined value parses but throws in the
			// constructor's IsDefined check.
			return new DomainEntityKey(FixEntityType(type, true), name, domain);
		}

		static public DomainEntityKey Create_FromFullName(DomainEntityType type, string fullName)
		{
			if (string.IsNullOrWhiteSpace(fullName))
			{
				return new DomainEntityKey(type, null, null);
			}

			int pos = fullName.IndexOf('\\');

			// Only the first backslash splits: CORP\jdoe gives domain CORP and name jdoe, and
			// A\B\C gives domain A and name B\C. A leading backslash (pos 0) keeps the whole
			// string as the name, which persistent types then trim.
			if (pos <= 0)
			{
				return new DomainEntityKey(type, fullName, null);
			}
			else
			{
				return new DomainEntityKey(type, fullName.Substring(pos + 1), fullName.Substring(0, pos));
			}
		}

		static public DomainEntityType FixEntityType(string type, bool throwIfUnknown)
		{
			DomainEntityType entityType;

			if (!Enum.TryParse<DomainEntityType>(type, true, out entityType))
			{
				entityType = DomainEntityType.Unknown;
			}

			if (throwIfUnknown)
			{
				if (entityType == DomainEntityType.Unknown)
					throw new Exception(string.Format("Value '{0}' is not allowed value of entity type.", type));
			}

			return entityType;
		}

		static public DomainEntityType FixEntityType(DomainEntityType type, bool throwIfUnknown)
		{
			DomainEntityType entityType = Enum.IsDefined(typeof(DomainEntityType), type) ? type : DomainEntityType.Unknown;

			if (throwIfUnknown)
			{
				if (entityType == DomainEntityType.Unknown)
					throw new Exception(string.Format("Value '{0}' is not allowed value of entity type.", type));
			}

			return entityType;
		}

		public override int GetHashCode()
		{
			// LoggedUser is hashed as PersistentUser, as Equals treats them as the same type.
			DomainEntityType nt = (m_Type == DomainEntityType.LoggedUser) ? (DomainEntityType.PersistentUser) : (m_Type);
			// Uses the resolved Domain, as Equals does, so keys that are equal also hash alike.
			return HashUtils.CombineHashCodes(nt.GetHashCode(), (this.Domain == null) ? (0) : (this.Domain.GetHashCode()), (m_Name == null) ? (0) : (m_Name.GetHashCode()));
		}

		public override string ToString()
		{
			return ToString(null);
		}

		/// <summary>
		/// Format letters: T drops the type prefix, D drops the domain part, and d drops it only
		/// when it equals DefaultDomain. Example: a Group named Admins in CORP gives
		/// Group:CORP\Admins, and with T gives CORP\Admins. A null domain still writes the
		/// backslash, as in Group:\Admins.
		/// </summary>
		public string ToString(string format)
		{
			StringBuilder builder = new StringBuilder();

			bool noType = false;
			bool fullDomain = false;
			bool relativeDomain = false;

			if (!string.IsNullOrEmpty(format))
			{
				noType = format.Contains("T");
				fullDomain = format.Contains("D");
				relativeDomain = format.Contains("d");
			}

			if (!noType)
			{
				builder.Append(m_Type.ToString());
				builder.Append(':');
			}

			if (!fullDomain)
			{
				if (!relativeDomain || (this.Domain != DefaultDomain))
				{
					builder.Append(this.Domain);
					builder.Append('\\');
				}
			}

			builder.Append(m_Name);

			return builder.ToString();
		}

		public override bool Equals(object obj)
		{
			if (!(obj is DomainEntityKey))
				return false;

			return Equals((DomainEntityKey)obj);
		}

		public bool Equals(DomainEntityKey other)
		{
			// normalizujeme Logged user na Persistent
			DomainEntityType thisNt = (m_Type == DomainEntityType.LoggedUser) ? (DomainEntityType.PersistentUser) : (m_Type);
			DomainEntityType otherNt = (other.m_Type == DomainEntityType.LoggedUser) ? (DomainEntityType.PersistentUser) : (other.m_Type);

			// typy se musi rovnat
			if (thisNt != otherNt)
				return false;

			// string.Equals is ordinal and case-sensitive, so jdoe and JDoe are different keys.
			return (string.Equals(m_Name, other.m_Name)) && (string.Equals(this.Domain, other.Domain));
		}
	}
}
