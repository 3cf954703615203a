/*
 * Records one operation on a project file: author, time, comment, type and, for creates or
 * updates, the new length, change time and version ID.
 */
using System;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
  public class ProjectFileOperation
  {
    public string Author { get; set; }

    public string Comment { get; set; }

    public DateTime Timestamp { get; set; }

    public ProjectFileOperationType OperationType;

    public ProjectFileOperationCreateOrUpdate CreateOrUpdateInfo;
  }

  public class ProjectFileOperationCreateOrUpdate
  {
    public DateTime LastChange { get; set; }

    public long Length { get; set; }

    public string VersionId { get; set; }
  }

}
