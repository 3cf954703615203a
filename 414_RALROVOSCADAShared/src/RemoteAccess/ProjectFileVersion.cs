/*
 * Describes a file's current version: author, comment, timestamp, last change time, length and
 * version ID.
 */
using System;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
  public class ProjectFileVersion
  {
    public string Author { get; set; }

    public string Comment { get; set; }

    public DateTime Timestamp { get; set; }

    public DateTime LastChange { get; set; }

    public long Length { get; set; }

    public string VersionId { get; set; }
  }
}
