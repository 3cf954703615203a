/*
 * Defines the request and response messages of the project storage API for reading projects and
 * project views, reading file history, renaming files and saving files. Each message derives from
 * BaseInput or BaseOutput and overrides AddLogScopeItems. The override first lets the base add its
 * items and then appends its own, so base items come before message items in the log. Some inputs
 * register rules for nested types in RegisterValidators and then apply them to their own fields in
 * Validate. The outputs implement IEquatable so two responses can be compared by content.
 */
using System;
using System.IO;
using System.Collections.Generic;

using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.Core2.Rest.Validation;

using Newtonsoft.Json;

using static RALROVO.Core.Extensions.Collections;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
  #region ReadProjects... api

  /// <summary>
  /// The Return-prefixed flags and FilterBy-prefixed fields are only carried, logged and validated
  /// here; nothing in this class applies them to a project list.
  /// </summary>
  public class ReadProjectsViewInput : BaseInput
  {
    public bool ReturnDetailsForScada;

    public bool ReturnProjectOwner;

    public bool ReturnProjectRights;

    public bool ReturnProjectMetadata;

    public bool ReturnEffectivePermissions;

    public bool ReturnProjectLocation;

    public bool ReturnFileChanges;

    public List<Guid> FilterByProjectIds;

    /// <summary>
    /// Nullable, so it has three states; only a set value, true or false, reaches the log.
    /// </summary>
    public bool? FilterByProjectEnable;

    public ProjectMessageOwner FilterByMemberAccess;

    public String FilterByScadaServerExecId;

    public String FilterByProjectStorageId;

    public String FilterByDomain;

    public List<String> FilterByPermissionsAND;

    public List<String> FilterByPermissionsOR;

    /// <summary>
    /// Flags are logged as bare names and only when true, so a false flag leaves no entry. The
    /// owner filter and the three string filters are handed to the log on every call, even when
    /// null.
    /// </summary>
    public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
    {
      base.AddLogScopeItems(level, logItems);

      if (ReturnDetailsForScada)
        logItems.Add("ReturnDetailsForScada");
      if (ReturnProjectOwner)
        logItems.Add("ReturnProjectOwner");
      if (ReturnProjectRights)
        logItems.Add("ReturnProjectRights");
      if (ReturnProjectMetadata)
        logItems.Add("ReturnProjectMetadata");
      if (ReturnEffectivePermissions)
        logItems.Add("ReturnEffectivePermissions");

      logItems.AddSubItems("FilterByMemberAccess", FilterByMemberAccess, level);
      logItems.Add("FilterByScadaServerExecId", FilterByScadaServerExecId);
      logItems.Add("FilterByProjectStorageId", FilterByProjectStorageId);
      logItems.Add("FilterByDomainId", FilterByDomain);

      if (ReturnProjectLocation)
        logItems.Add("ReturnProjectLocation", ReturnProjectLocation, true, true);
      if (ReturnFileChanges)
        logItems.Add("ReturnFileChanges", ReturnFileChanges, true, true);

      if (FilterByProjectEnable != null)
        logItems.Add("FilterByProjectEnable", (bool)FilterByProjectEnable, true, true);
      // Only the count of the id list is logged, plus the id itself when the list has exactly one
      // entry. For example, three ids log Count 3 and no id, and one id logs Count 1 and that
      // Guid. A null or empty list logs nothing.
      if (FilterByProjectIds?.Count > 0)
      {
        logItems.Add("FilterByProjectIds.Count", FilterByProjectIds?.Count, true, true);
        if (FilterByProjectIds?.Count == 1)
          logItems.Add("FilterByProjectIds[0]", FilterByProjectIds[0], true, true);
      }
      // Permission lists are joined with commas, so ["read","write"] logs as read,write.
      if (FilterByPermissionsAND?.Count > 0)
        logItems.Add("FilterByPermissionsAND", String.Join(",", FilterByPermissionsAND), true, true);
      if (FilterByPermissionsOR?.Count > 0)
        logItems.Add("FilterByPermissionsOR", String.Join(",", FilterByPermissionsOR), true, true);
    }

    public override void RegisterValidators(RalrovoValidationContext ctx)
    {
      // Each check is reported on its own field (type, name, domain), so a single bad owner can
      // produce all three errors at once.
      ctx.RegisterValidator<ProjectMessageOwner>((subctx, o) =>
      {
        subctx.ValidateValue("type", !o.IsTypeOk, "Unknown type.");
        subctx.ValidateValue("name", String.IsNullOrEmpty(o.Name), "Cannot be empty.");
        subctx.ValidateValue("domain", String.IsNullOrEmpty(o.Domain), "Cannot be empty.");
      });
    }

    public override void Validate(RalrovoValidationContext ctx)
    {
      // Runs the owner rule registered above on FilterByMemberAccess and reports errors under the
      // name filterByMemberAccess.
      ctx.ValidateObject<ProjectMessageOwner>("filterByMemberAccess", FilterByMemberAccess, true);
    }
  }
  #endregion

  #region ReadFileHistoryInput

  /// <summary>
  /// Both time bounds are nullable, so either one can be left unset. Offset and Count are plain
  /// ints and stay 0 when a caller omits them.
  /// </summary>
  public class ReadFileHistoryInput : BaseInput
  {
    public DateTime? DateTimeFrom;

    public DateTime? DateTimeTo;

    public FileKey FileKeyFilter;

    public String AuthorFilter;

    public bool ReturnDataxByScada;

    public bool DoNotSortEveryTime;

    public int Offset;

    public int Count;

    /// <summary>
    /// The two bool switches appear as bare names and only when true. Offset and Count are always
    /// logged.
    /// </summary>
    public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
    {
      base.AddLogScopeItems(level, logItems);
      logItems.Add("DateTimeFrom", DateTimeFrom, false, true);
      logItems.Add("DateTimeTo", DateTimeTo, false, true);
      logItems.Add("FileKeyFilter", FileKeyFilter);
      logItems.Add("AuthorFilter", AuthorFilter);

      if (ReturnDataxByScada)
        logItems.Add("ReturnDataxByScada");
      if (DoNotSortEveryTime)
        logItems.Add("DoNotSortEveryTime");

      logItems.Add("Offset", Offset, true, true);
      logItems.Add("Count", Count, true, true);
    }
  }

  /// <summary>
  /// Only the number of items is logged, never the items themselves; a null list logs a null count.
  /// </summary>
  public class ReadFileHistoryOutput : BaseOutput
  {
    public IList<ReadFileHistoryOutputItem> Items { get; set; }

    public int NextOffset;

    public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
    {
      base.AddLogScopeItems(level, logItems);

      logItems.Add("Items.Count", Items?.Count, true, true);
      logItems.Add("NextOffset", NextOffset, true, true);
    }
  }

  /// <summary>
  /// One history entry: the key of the affected file paired with the operation recorded for it.
  /// </summary>
  public class ReadFileHistoryOutputItem
  {
    public FileKey FileKey;

    public ReadFileHistoryOutputItemOperation Operation;
  }

  public class ReadFileHistoryOutputItemOperation
  {
    public FileOperationType Operation;

    public String Author;

    public DateTime Timestamp;

    public String Comment;

    public FileVariation AddInfo;
  }
  #endregion

  #region ReadProject...api

  /// <summary>
  /// Request for a single project, identified by its Guid.
  /// </summary>
  public class ReadProjectInput : BaseInput, IRalrovoValidatable
  {
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Guid ProjectId { get; set; }
    public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
    {
      base.AddLogScopeItems(level, logItems);
      logItems.Add("ProjectId", ProjectId, true, true);
    }

    /// <summary>
    /// Guid.Empty is also the value ProjectId keeps when the caller never sets it, so an omitted id
    /// fails with "Cannot be empty."
    /// </summary>
    public override void Validate(RalrovoValidationContext ctx)
    {
      ctx.ValidateValue("projectId", ProjectId == Guid.Empty, "Cannot be empty.");
    }

    /// <summary>
    /// No nested type in this message needs a rule, so nothing is registered.
    /// </summary>
    public override void RegisterValidators(RalrovoValidationContext ctx)
    {
    }
  }

  public class ReadProjectOutput : BaseOutput, IEquatable<ReadProjectOutput>
  {
    public ProjectMessage Project { get; set; }

    public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
    {
      base.AddLogScopeItems(level, logItems);
      logItems.AddSubItems("Project", Project, level, true, true);
    }

    /// <summary>
    /// A null Project equals only another null Project.
    /// </summary>
    public bool Equals(ReadProjectOutput other)
    {
      return (other != null && Collections.EqualsPair(Project, other.Project));
    }
  }

  #endregion

  #region ReadProjects...api

  public class ReadProjectsInput : BaseInput
  {
    public List<Guid> ProjectIdsFilter { get; set; }
    public bool? EnabledFilter { get; set; }
    public String ScadaServerExecIdFilter { get; set; }
    public DateTime? IfNotModifiedLastChange { get; set; }

    public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
    {
      base.AddLogScopeItems(level, logItems);

      // The count is logged even when the list is null, in which case it is logged as null. The
      // single id is added only for a one-element list.
      logItems.Add("ProjectIdsFilter.Count", ProjectIdsFilter?.Count, true, true);
      if (ProjectIdsFilter?.Count == 1)
        logItems.Add("ProjectIdsFilter[0]", ProjectIdsFilter[0], true, true);

      logItems.Add("EnabledFilter", EnabledFilter, true, true);
      logItems.Add("ScadaServerExecIdFilter", ScadaServerExecIdFilter);
      logItems.Add("IfNotModifiedLastChange", IfNotModifiedLastChange);
    }
  }

  public class ReadProjectsOutput : BaseOutput, IEquatable<ReadProjectsOutput>
  {
    public bool NotModified { get; set; }

    public List<ProjectMessage> Projects { get; set; }

    public DateTime LastChange { get; set; }

    public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
    {
      base.AddLogScopeItems(level, logItems);
      logItems.Add("NotModified", NotModified, true, true);
      logItems.Add("LastChange", LastChange, true, true);
      logItems.Add("Projects.Count", Projects?.Count, true, true);
      // A lone returned project is logged in full as sub-items; for any other count only the
      // number of projects is logged.
      if (Projects?.Count == 1)
        logItems.AddSubItems("Project[0]", Projects[0], level, true, true);
    }

    /// <summary>
    /// Only LastChange and the project list are compared; NotModified plays no part. The lists are
    /// passed to Collections.EqualsSorted with ProjectId as the key selector.
    /// </summary>
    public bool Equals(ReadProjectsOutput other)
    {
      if (other == null)
        return (false);

      if (!DateTime.Equals(this.LastChange, other.LastChange))
        return (false);

      if (!Collections.EqualsSorted(this.Projects, other.Projects, o => o?.ProjectId))
        return (false);

      return (true);
    }
  }

  #endregion

  #region RenameFile api

  public class RenameFileInput : BaseInput
  {
    public FileKey Key { get; set; }
    
    public String NewName { get; set; }
    
    public String Author { get; set; }
    
    public String Comment { get; set; }

    public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
    {
      base.AddLogScopeItems(level, logItems);
      logItems.Add("Key", Key, true, true);
      logItems.Add("NewName", NewName, true, true);
      logItems.Add("Author", Author);
      logItems.Add("Comment", Comment);
    }
  }

  /// <summary>
  /// Carries no data of its own, and Equals returns true without inspecting its argument.
  /// </summary>
  public class RenameFileOutput : BaseOutput, IEquatable<RenameFileOutput>
  {
    public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
    {
      base.AddLogScopeItems(level, logItems);
    }

    public bool Equals(RenameFileOutput other)
    {
      return (true);
    }
  }

  #endregion RenameFile
  #region SaveFileXmlForProject api

  public class SaveFileInput : BaseInput, IRalrovoValidatable
  {
    public FileKey Key { get; set; }

    /// <summary>
    /// Marked JsonIgnore, so the file content is neither written to nor read from the serialized
    /// message and has to be attached to the instance directly.
    /// </summary>
    [JsonIgnore]
    public Stream FileData;

    public FilePacker Packer { get; set; }

    public FilePackerAlg PackerAlg { get; set; }

    public SaveFileMode Mode { get; set; }

    public String Variation { get; set; }

    public String Author { get; set; }

    public DateTime LastChange { get; set; }

    public VacuumParams VacuumParams { get; set; }

    public String Comment { get; set; }

    /// <summary>
    /// Nullable, so an unknown length stays null rather than 0.
    /// </summary>
    public long? OriginalFileLength { get; set; }

    public String OriginalFileMd5 { get; set; }

    public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
    {
      base.AddLogScopeItems(level, logItems);
      logItems.Add("Key", Key, true, true);
      logItems.Add("Packer", Packer, true, true);
      logItems.Add("PackerAlg", PackerAlg, true, true);
      logItems.Add("Mode", Mode, true, true);
      logItems.Add("Variation", Variation);
      logItems.Add("Author", Author);
      logItems.Add("LastChange", LastChange, true, true);
      logItems.Add("VacuumParams", this.VacuumParams);
      logItems.Add("Comment", Comment);
      logItems.Add("OriginalFileLength", OriginalFileLength);

      // The MD5 is added only at the FullWithSecretes level, so lower log levels never contain it.
      if (level == LogScopeLevel.FullWithSecretes)
        logItems.Add("OriginalFileMd5", OriginalFileMd5);
    }

    /// <summary>
    /// Newtonsoft.Json calls this parameterless constructor before applying the JSON values. A
    /// message that omits LastChange or Mode therefore keeps the current UTC time and
    /// CreateOrUpdate.
    /// </summary>
    public SaveFileInput()
    {
      this.LastChange = DateTime.UtcNow;
      this.Mode = SaveFileMode.CreateOrUpdate;
    }

    public override void Validate(RalrovoValidationContext ctx)
    {
      // Key is checked with the FileKey rule registered below, and its Parents list is checked
      // through the FileParent rule.
      ctx.ValidateObject<FileKey>("key", Key, false);
    }

    public override void RegisterValidators(RalrovoValidationContext ctx)
    {
      ctx.RegisterValidator<FileKey>((subctx, o) =>
      {
        // The check fails only when both Name and Type are blank. Name "plan" with Type null
        // passes, while Name "  " with Type "" fails. The empty field name attaches the error to
        // the key object itself.
        subctx.ValidateValue("", String.IsNullOrWhiteSpace(o.Name) && String.IsNullOrWhiteSpace(o.Type), "Name and/or Type must be set.");
        // Each entry of Parents is checked with the FileParent rule registered next.
        subctx.ValidateList("parents", o.Parents, true, false);
      });
      ctx.RegisterValidator<FileParent>((subctx, o) =>
      {
        subctx.ValidateValue("", String.IsNullOrWhiteSpace(o.Name) && String.IsNullOrWhiteSpace(o.Type), "Name and/or Type must be set.");
      });
    }
  }

  public class SaveFileOutput : BaseOutput, IEquatable<SaveFileOutput>
  {
    public FilePacker Packer { get; set; }

    public FilePackerAlg PackerAlg { get; set; }

    public String StorageFileId { get; set; }

    public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
    {
      base.AddLogScopeItems(level, logItems);
      logItems.Add("Packer", Packer, true, true);
      logItems.Add("PackerAlg", PackerAlg, true, true);
      logItems.Add("StorageFileId", StorageFileId, true, true);
    }

    /// <summary>
    /// Packer, PackerAlg and StorageFileId must all match. The static String.Equals compares
    /// StorageFileId ordinally, so ids that differ only in case make two outputs unequal.
    /// </summary>
    public bool Equals(SaveFileOutput other)
    {
      if (other == null)
        return (false);

      if (!Packer.Equals(other.Packer))
        return (false);
      if (!PackerAlg.Equals(other.PackerAlg))
        return (false);
      if (!String.Equals(StorageFileId, other.StorageFileId))
        return (false);

      return (true);
    }
  }

  #endregion SaveFileXmlForProject
}
