/*
 * Identifies a user, group or permission by type, Id, name and domain, with one process-wide
 * default domain guarded by a reader-writer lock. Names and domains are trimmed of surrounding
 * spaces and backslashes, and blank values are stored as null. For every type except Unknown and
 * LoggedUser, a null domain reads back as the current DefaultDomain, so changing DefaultDomain
 * changes what existing keys report. The static FixDomain and DomainsEquals helpers apply the same
 * resolution to loose strings, so other classes compare domains the same way Equals does.
 */
using System;
using System.Text;
using System.Threading;
using RALROVO.Core.Collections;
using RALROVO.Core.Utility;

namespace RALROVO.Core.Access.Authentication
{
  public struct DomainEntityKey
  {
    private const string OnlyNameMems = "T";
    private const string WithoutDefaultDomain = "d";
    private const string WithoutDomain = "D";

    private static readonly ReaderWriterLockSlim m_Lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

    private static string m_DefaultDomain;
    /// <summary>
    /// Becomes true on every set, even when blank input stores a null default, so callers can tell
    /// an explicitly empty default from one never set.
    /// </summary>
    private static bool m_DefaultDomainSet;

    /// <summary>
    /// Trimming removes these from both ends only, e.g. " corp\ " becomes "corp" while "a\b" keeps
    /// its inner backslash.
    /// </summary>
    private static readonly char[] m_TrimChars = new[] {' ', '\\'};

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
          m_DefaultDomain = string.IsNullOrWhiteSpace(value) ? null : StringHelper.InternSafe(value.Trim(m_TrimChars));
          m_DefaultDomainSet = true;
        }
        finally
        {
          m_Lock.ExitWriteLock();
        }
      }
    }

    public static bool DefaultDomainSet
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

    private Guid m_Id;

    private string m_Name;
    private string m_Domain;

    public Guid Id
    {
      get { return m_Id; }
      set { m_Id = value; }
    }

    public DomainEntityType Type
    {
      get => m_Type;
      // Undefined enum values quietly become Unknown here, whereas the constructor path throws for
      // them.
      set => m_Type = FixEntityType(value, false);
    }

    public string Name
    {
      get => m_Name;
      set => m_Name = string.IsNullOrWhiteSpace(value) ? null : StringHelper.InternSafe(value.Trim(m_TrimChars));
    }

    public string Domain
    {
      // Resolved on every read, so a persistent key with no stored domain follows later changes to
      // DefaultDomain.
      get => FixDomain(m_Type, m_Domain);
      set => m_Domain = string.IsNullOrWhiteSpace(value) ? null : StringHelper.InternSafe(value.Trim(m_TrimChars));
    }

    public string FullName
    {
      get
      {
        string domain = Domain;
        return domain != null ? string.Format("{0}\\{1}", domain, m_Name) : m_Name;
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
      // Compares the resolved Domain, so a persistent key without a domain is in the default
      // domain, while a LoggedUser with a null domain matches only if DefaultDomain is also null.
      get { return Domain == DefaultDomain; }
    }

    public static string FixDomainOfPersistentEntity(string domain)
    {
      return domain ?? DefaultDomain;
    }

    private static bool IsPersistentEntity(DomainEntityType entityType)
    {
      return !(entityType == DomainEntityType.Unknown || entityType == DomainEntityType.LoggedUser);
    }

    public static string FixDomain(DomainEntityType entityType, string domain)
    {
      if (IsPersistentEntity(entityType))
      {
        return FixDomainOfPersistentEntity(domain);
      }
      else
      {
        return domain;
      }
    }

    public static bool DomainsEqualsDefaultDomain(DomainEntityType entityType, string entityDomain)
    {
      return FixDomain(entityType, entityDomain) == DefaultDomain;
    }

    public static bool DomainsEqualsOfPersistentEntities(string entityDomain1, string entityDomain2)
    {
      return FixDomainOfPersistentEntity(entityDomain1) == FixDomainOfPersistentEntity(entityDomain2);
    }

    /// <summary>
    /// Each side resolves by its own type, e.g. a PersistentUser with a null domain equals a
    /// LoggedUser in corp when DefaultDomain is corp.
    /// </summary>
    public static bool DomainsEquals(DomainEntityType entityType1, string entityDomain1, DomainEntityType entityType2, string entityDomain2)
    {
      return FixDomain(entityType1, entityDomain1) == FixDomain(entityType2, entityDomain2);
    }

    private DomainEntityKey(DomainEntityType type, string name, string domain, Guid id)
    {
      // Unknown or undefined types throw here, so none of the Create methods can return an Unknown
      // key.
      m_Type = FixEntityType(type, true);
      // Only persistent types are trimmed; a LoggedUser name or domain is kept as given apart from
      // blank becoming null.
      m_Name = string.IsNullOrWhiteSpace(name) ? null : (IsPersistentEntity(type) ? StringHelper.InternSafe(name.Trim(m_TrimChars)) : StringHelper.InternSafe(name));
      m_Domain = string.IsNullOrWhiteSpace(domain) ? null : (IsPersistentEntity(type) ? StringHelper.InternSafe(domain.Trim(m_TrimChars)) : StringHelper.InternSafe(domain));
      m_Id = id;
    }

    public static DomainEntityKey Create(DomainEntityType type, string name, string domain, Guid id)
    {
      return new DomainEntityKey(FixEntityType(type, true), name, domain, id);
    }

    public static DomainEntityKey Create(string type, string name, string domain)
    {
      // The type text is parsed case-insensitively, e.g. "group" gives Group, and unparsable text
      // throws.
      return new DomainEntityKey(FixEntityType(type, true), name, domain, Guid.Empty);
    }

    public static DomainEntityKey Create_FromFullName(DomainEntityType type, string fullName)
    {
      if (string.IsNullOrWhiteSpace(fullName))
      {
        return new DomainEntityKey(type, null, null, Guid.Empty);
      }

      // Splits at the first backslash: "corp\alice" gives domain corp and name alice, and "a\b\c"
      // gives domain a and name b\c. With no backslash, or one at index 0, the whole text becomes
      // the name, and for persistent types the constructor then trims off a leading backslash.
      int index = fullName.IndexOf('\\');
      if (index <= 0)
      {
        return new DomainEntityKey(type, fullName, null, Guid.Empty);
      }

      return new DomainEntityKey(type, fullName.Substring(index + 1), fullName.Substring(0, index), Guid.Empty);
    }

    public static DomainEntityType FixEntityType(string type, bool throwIfUnknown)
    {
      if (!Enum.TryParse(type, true, out DomainEntityType entityType))
      {
        entityType = DomainEntityType.Unknown;
      }

      if (throwIfUnknown && entityType == DomainEntityType.Unknown)
      {
        throw new Exception(string.Format("Value '{0}' is not allowed value of entity type.", type));
      }
      return entityType;
    }

    public static DomainEntityType FixEntityType(DomainEntityType type, bool throwIfUnknown)
    {
      // A cast number outside the enum, e.g. (DomainEntityType)99, becomes Unknown.
      DomainEntityType entityType = Enum.IsDefined(typeof(DomainEntityType), type) ? type : DomainEntityType.Unknown;

      if (throwIfUnknown && entityType == DomainEntityType.Unknown)
      {
        throw new Exception(string.Format("Value '{0}' is not allowed value of entity type.", type));
      }
      return entityType;
    }

    public override int GetHashCode()
    {
      // The hash uses only the type, with LoggedUser folded into PersistentUser as Equals does,
      // because a shared Id alone can make keys with different names and domains equal.
      DomainEntityType type = m_Type == DomainEntityType.LoggedUser ? DomainEntityType.PersistentUser : m_Type;
      return type.GetHashCode();
    }

    public override string ToString()
    {
      return ToString(null);
    }

    public string ToString(string format)
    {
      StringBuilder builder = new StringBuilder();

      bool formatOnlyName = false;
      bool formatWithoutDomain = false;
      bool formatWithoutDefaultDomain = false;
      if (!string.IsNullOrEmpty(format))
      {
        // Each letter is searched case-sensitively anywhere in the format. T drops the type
        // prefix, D drops the domain, and d drops it only when it equals DefaultDomain. For
        // example, a Group corp\admins prints Group:corp\admins by default and admins for "Td"
        // when DefaultDomain is corp.
        formatOnlyName = format.Contains(OnlyNameMems);
        formatWithoutDomain = format.Contains(WithoutDomain);
        formatWithoutDefaultDomain = format.Contains(WithoutDefaultDomain);
      }

      if (!formatOnlyName)
      {
        builder.Append(m_Type.ToString());
        builder.Append(':');
      }

      if (!formatWithoutDomain)
      {
        if (!formatWithoutDefaultDomain || Domain != DefaultDomain)
        {
          builder.Append(Domain);
          builder.Append('\\');
        }
      }
      builder.Append(m_Name);
      return builder.ToString();
    }

    public override bool Equals(object obj)
    {
      if (!(obj is DomainEntityKey))
      {
        return false;
      }
      return Equals((DomainEntityKey) obj);
    }

    public bool Equals(DomainEntityKey other)
    {
      // LoggedUser is folded into PersistentUser, so a LoggedUser key can equal a PersistentUser
      // key.
      DomainEntityType type = m_Type == DomainEntityType.LoggedUser ? DomainEntityType.PersistentUser : m_Type;
      DomainEntityType otherType = other.m_Type == DomainEntityType.LoggedUser ? DomainEntityType.PersistentUser : other.m_Type;
      if (type != otherType)
      {
        return false;
      }

      // A shared non-empty Id decides equality on its own even if names or domains differ, and
      // Guid.Empty never counts as a match.
      if (m_Id != Guid.Empty && m_Id == other.m_Id)
      {
        return true;
      }

      // Otherwise names are compared ordinally and case-sensitively, along with the resolved
      // domains, which stay unresolved for a LoggedUser.
      return string.Equals(m_Name, other.m_Name)
             && string.Equals(this.Domain, other.Domain);
    }
  }
}
