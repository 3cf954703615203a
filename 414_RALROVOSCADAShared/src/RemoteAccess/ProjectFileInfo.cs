using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
  public class ProjectFileInfo
  {
    public string Name;

    /// <summary>
    /// Example of "Configuration\ShapesTxr.bin"
    /// </summary>
    public string FullFileName { get; set; }

    /// <summary>
    /// Example of "Configuration"
    /// </summary>
    public string Type;

    /// <summary>
    /// Latest version of the file; History lists earlier operations.
    /// </summary>
    public ProjectFileVersion CurrentVersion { get; set; }

    public ProjectFileMetadata Metadata { get; set; }

    public List<ProjectFileOperation> History { get; set; }
  }

  public class ProjectFileMetadata
  {
    public string Name { get; set; }

    /// <summary>
    /// Used for ordering files appropriately.
    /// </summary>
    public int Order { get; set; }

  }
}
