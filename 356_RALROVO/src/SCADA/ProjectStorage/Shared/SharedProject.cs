/*
 * Describes a project as exchanged by the project storage API, together with its nested parts, and
 * compares these descriptions by value. ProjectMessage nests a location, an owner, rights with
 * permissions, and metadata items. Each of these types implements IEquatable, so
 * ProjectMessage.Equals can compare the whole tree field by field. ProjectMessageOwner_Persistent
 * stores its owner as one DomainEntityKey and exposes it through the Type, Name and Domain
 * strings, which are what JSON carries. ProjectMetadataItem can also write itself to the RALROVO
 * persistence layer and read itself back as two attributes.
 */
using System;
using System.Collections.Generic;

using RALROVO.Core.Logging;
using RALROVO.Core.Extensions;
using RALROVO.Core.Access.Authentication;

using Newtonsoft.Json;

using static RALROVO.Core.Extensions.Collections;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
  /// <summary>
  /// A project owner, either a user or a group. All of its state lives in m_DomainEntityKey, and
  /// Type, Name and Domain are views onto that key. Equals and GetHashCode both delegate to the
  /// key, so two owners are equal exactly when their keys are.
  /// </summary>
  public class ProjectMessageOwner_Persistent : ILogScopeItems, IEquatable<ProjectMessageOwner_Persistent>
  {
    public const string OwnerType_User = "User";

    public const string OwnerType_Group = "Group";

    public const string OwnerType_Unknown = "Unknown";

    /// <summary>
    /// Ignored by JSON; the key reaches JSON only through the Type, Name and Domain properties.
    /// </summary>
    [JsonIgnore]
    private DomainEntityKey m_DomainEntityKey;

    [JsonIgnore]
    public DomainEntityKey DomainEntityKey
    {
      get { return (m_DomainEntityKey); }
    }

    /// <summary>
    /// Returns the entity type stored when Type is set to User. A subclass can override it to map
    /// User to a different kind of user.
    /// </summary>
    protected virtual DomainEntityType GetUserEntityType()
    {
      return (DomainEntityType.PersistentUser);
    }

    public ProjectMessageOwner_Persistent()
    {
    }

    public ProjectMessageOwner_Persistent(DomainEntityKey domainEntityKey)
    {
      m_DomainEntityKey = domainEntityKey;
    }

    /// <summary>
    /// The getter folds both PersistentUser and LoggedUser into User, so the mapping loses
    /// information. In this class, a LoggedUser owner that is serialized as User comes back as
    /// PersistentUser. Any entity type not listed here reads as Unknown.
    /// </summary>
    public string Type
    {
      get
      {
        switch (m_DomainEntityKey.Type)
        {
          case DomainEntityType.PersistentUser:
            return (OwnerType_User);

          case DomainEntityType.Group:
            return (OwnerType_Group);

          case DomainEntityType.LoggedUser:
            return (OwnerType_User);
        }
        return (OwnerType_Unknown);
      }
      // Matching ignores case, so "user", "USER" and "User" are treated the same. Any other text,
      // including null, stores DomainEntityType.Unknown.
      set
      {
        if (String.Equals(value, OwnerType_User, StringComparison.InvariantCultureIgnoreCase))
          m_DomainEntityKey.Type = GetUserEntityType();
        else
          if (String.Equals(value, OwnerType_Group, StringComparison.InvariantCultureIgnoreCase))
            m_DomainEntityKey.Type = DomainEntityType.Group;
          else
            m_DomainEntityKey.Type = DomainEntityType.Unknown;
      }
    }

    public string Name
    {
      get => m_DomainEntityKey.Name;
      set => m_DomainEntityKey.Name = value;
    }

    public string Domain
    {
      get => m_DomainEntityKey.Domain;
      set => m_DomainEntityKey.Domain = value;
    }

    public override string ToString()
    {
      return (m_DomainEntityKey.ToString());
    }

    public string GetFullName()
    {
      return (m_DomainEntityKey.FullName);
    }

    private static readonly Object m_Lock = new Object();

    /// <summary>
    /// Logs the key's entity type value rather than the mapped Type string, so a LoggedUser owner
    /// is not shown as User here.
    /// </summary>
    public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
    {
      logItems.Add("Type", m_DomainEntityKey.Type);
      logItems.Add("Name", m_DomainEntityKey.Name);
      logItems.Add("Domain", m_DomainEntityKey.Domain);
    }

    [JsonIgnore]
    public bool IsTypeOk
    {
      // True only when the key reports a user or a group; an owner whose Type text mapped to
      // Unknown gives false.
      get => (IsUser || IsGroup);
    }

    [JsonIgnore]
    public bool IsUser
    {
      get { return (m_DomainEntityKey.IsUser); }
    }

    [JsonIgnore]
    public bool IsGroup
    {
      get { return (m_DomainEntityKey.IsGroup); }
    }

    /// <summary>
    /// The hash comes only from the key, in line with Equals, so equal owners always produce equal
    /// hashes.
    /// </summary>
    public override int GetHashCode()
    {
      int h = m_DomainEntityKey.GetHashCode();

      return (h);
    }

    public override bool Equals(object obj)
    {
      // Null and objects of any other type are unequal.
      if (!(obj is ProjectMessageOwner_Persistent))
        return (false);

      return (Equals((ProjectMessageOwner_Persistent)obj));
    }

    public bool Equals(ProjectMessageOwner_Persistent other)
    {
      if (other == null)
        return (false);

      if (!m_DomainEntityKey.Equals(other.m_DomainEntityKey))
        return (false);

      return (true);
    }
  }

  /// <summary>
  /// Wraps the list so that it serializes as an object with a Projects field rather than as a bare
  /// array.
  /// </summary>
  public class ProjectMessageList
  {
    public List<ProjectMessage> Projects { get; set; }
  }

  public class ProjectMessage : ILogScopeItems, IEquatable<ProjectMessage>
  {
    public bool Enabled { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Guid ProjectId { get; set; }

    public string ScadaServerExecId { get; set; }

    public string ProjectStorageId { get; set; }

    public string Domain { get; set; }

    public string Name { get; set; }

    public string TimeZone { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public DateTime LastChange { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public TimeSpan SuggestedEvalPeriod { get; set; }

    public ProjectMessageLocation Location { get; set; }

    public ProjectMessageOwner_Persistent Owner { get; set; }

    public ProjectMessageRunCommand StartupRunCommand { get; set; }

    public List<string> Path { get; set; }

    public List<ProjectMessageRights> Rights { get; set; }

    public List<ProjectMetadataItem> Metadata { get; set; }

    /// <summary>
    /// Lists are summarized rather than logged in full. Path is joined with commas (a null Path
    /// stays null), while Rights and Metadata contribute only their counts.
    /// </summary>
    public virtual void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
    {
      logItems.Add("Enabled", Enabled, true, true);
      logItems.Add("ProjectId", ProjectId, true, true);
      logItems.Add("ScadaServerExecId", ScadaServerExecId, true, true);
      logItems.Add("ProjectStorageId", ProjectStorageId);
      logItems.Add("Domain", Domain);
      logItems.Add("Name", Name, true, true);
      logItems.Add("TimeZone", TimeZone);
      logItems.Add("LastChange", LastChange);
      logItems.Add("SuggestedEvalPeriod", SuggestedEvalPeriod);
      logItems.Add("Location", Location);
      logItems.AddSubItems("Owner", Owner, level, false, true);
      logItems.Add("StartupRunCommand", StartupRunCommand, true, true);
      logItems.Add("Path", (Path == null) ? null : String.Join(",", Path), true, true);
      logItems.Add("Rights.Count", Rights?.Count, true, true);
      logItems.Add("Metadata.Count", Metadata?.Count, true, true);
    }

    /// <summary>
    /// Scalar fields are compared first, and strings are compared ordinally. Location and Owner go
    /// through Collections.EqualsPair. Path, Rights and Metadata go through
    /// Collections.EqualsSorted with each item itself as the key, whereas permissions inside a
    /// right are keyed by their name.
    /// </summary>
    public bool Equals(ProjectMessage other)
    {
      if (other == null)
        return (false);

      if (!Collections.EqualsPair(Enabled, other.Enabled))
        return (false);
      if (!Collections.EqualsPair(ProjectId, other.ProjectId))
        return (false);
      if (!String.Equals(this.Domain, other.Domain))
        return (false);
      if (!String.Equals(this.ScadaServerExecId, other.ScadaServerExecId))
        return (false);
      if (!String.Equals(this.ProjectStorageId, other.ProjectStorageId))
        return (false);
      if (!String.Equals(this.Name, other.Name))
        return (false);
      if (!String.Equals(this.TimeZone, other.TimeZone))
        return (false);

      if (!DateTime.Equals(LastChange, other.LastChange))
        return (false);
      if (!TimeSpan.Equals(SuggestedEvalPeriod, other.SuggestedEvalPeriod))
        return (false);

      if (!Collections.EqualsPair(Location, other.Location))
        return (false);

      if (!Collections.EqualsPair(Owner, other.Owner))
        return (false);

      if (!StartupRunCommand.Equals(other.StartupRunCommand))
        return (false);

      if (!Collections.EqualsSorted(Path, other?.Path, o => o))
        return (false);
      if (!Collections.EqualsSorted(Rights, other?.Rights, o => o))
        return (false);
      if (!Collections.EqualsSorted(Metadata, other?.Metadata, o => o))
        return (false);

      return (true);
    }
  }

  public class ProjectMessageLocation : IEquatable<ProjectMessageLocation>
  {
    public double Latitude { get; set; }

    public double Longitude { get; set; }

    public bool Equals(ProjectMessageLocation other)
    {
      if (other == null)
        return (false);

      if (!Collections.EqualsPair(this.Latitude, other.Latitude))
        return (false);
      if (!Collections.EqualsPair(this.Longitude, other.Longitude))
        return (false);

      return (true);
    }

    /// <summary>
    /// Formats with the current culture. For example, 48.1 and 17.1 give [48.1,17.1], but under a
    /// culture that uses a decimal comma the same values give [48,1,17,1].
    /// </summary>
    public override string ToString()
    {
      return ($"[{this.Latitude},{Longitude}]");
    }
  }

  /// <summary>
  /// Registers the type with RALROVO persistence under a fixed GUID, which TypeId reads back from
  /// this attribute.
  /// </summary>
  [RALROVO.Core.Persistence.Serialization.SerializationGuid("2AA73679-6053-4E39-99B7-451BC00F1453")]
  public class ProjectMetadataItem : IEquatable<ProjectMetadataItem>,
                                     RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
  {
    public const string ProjectMetadataXmlNamespace = "http://schemas.example/projectMetadata";

    [JsonIgnore]
    public string DefaultName { get => "metadata"; }

    /// <summary>
    /// Reads the GUID from the attribute on the runtime type, so a subclass reports the GUID of its
    /// own attribute.
    /// </summary>
    [JsonIgnore]
    public Guid TypeId { get => RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(GetType()); }

    public string Key { get; set; }

    public string Value { get; set; }

    /// <summary>
    /// Key and Value are compared ordinally, so differences in case count as differences.
    /// </summary>
    public bool Equals(ProjectMetadataItem other)
    {
      if (other == null)
        return (false);
      if (!String.Equals(this.Key, other.Key))
        return (false);
      if (!String.Equals(this.Value, other.Value))
        return (false);
      return (true);
    }

    public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
    {
      // Reads Key from attribute k and Value from attribute v in the metadata namespace, passing
      // null as the third argument.
      this.Key = reader.ReadValueAsAttribute<String>(ProjectMetadataXmlNamespace, "k", null);
      this.Value = reader.ReadValueAsAttribute<String>(ProjectMetadataXmlNamespace, "v", null);
    }

    public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
    {
      // Writes the same k and v attributes in the same namespace that ReadFrom reads; renaming
      // either side leaves previously written items unreadable.
      writer.WriteValueAsAttribute<String>(ProjectMetadataXmlNamespace, "k", this.Key);
      writer.WriteValueAsAttribute<String>(ProjectMetadataXmlNamespace, "v", this.Value);
    }
  }

  public class ProjectMessageRights : IEquatable<ProjectMessageRights>
  {
    public ProjectMessageOwner_Persistent Owner { get; set; }

    public List<ProjectMessagePermission> Permissions { get; set; }

    public bool Equals(ProjectMessageRights other)
    {
      if (other == null)
        return (false);

      if (!Collections.EqualsPair(Owner, other.Owner))
        return (false);
      // Permissions are handed to Collections.EqualsSorted keyed by their Name, after the owners
      // have been compared.
      if (!Collections.EqualsSorted(Permissions, other?.Permissions, o => o?.Name))
        return (false);

      return (true);
    }
  }

  public class ProjectMessagePermission : IEquatable<ProjectMessagePermission>
  {
    public String Name { get; set; }

    public bool Allow { get; set; }

    /// <summary>
    /// Two permissions match only when the name (compared ordinally) and the Allow flag both agree.
    /// The same name with Allow true on one side and false on the other is a difference.
    /// </summary>
    public bool Equals(ProjectMessagePermission other)
    {
      if (other == null)
        return (false);

      if (!String.Equals(Name, other.Name))
        return (false);

      if (!Allow.Equals(other.Allow))
        return (false);

      return (true);
    }
  }
}
