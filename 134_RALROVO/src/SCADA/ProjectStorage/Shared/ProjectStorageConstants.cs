/*
 * Shared string constants for project storage HTTP messages: content types, the names of the JSON
 * and file parts, and API routes. Route pieces are kept separately and joined by compile-time
 * concatenation into full paths under "api", so changing a piece changes every path built from it.
 * Because these are const, their values are copied into calling assemblies at compile time, so
 * callers built against old values keep them until they are rebuilt.
 */
namespace RALROVO.SCADA.ProjectStorage.Shared
{
 public static class ProjectStorageConstants
 {
  public const string JsonContentType = "application/json";
  /// <summary>
  /// This is not a registered media type, so both sides must match the string exactly.
  /// </summary>
  public const string JsonWithFileStreamContentType = "application/json.and.blob";
  public const string JsonWithFileStreamMark = "GRFS";

  public const string JsonPartName = "jsonData";
  public const string FilePartName = "fileData";

  /// <summary>
  /// BasePath is not part of any API constant below; those paths are relative and begin at "api".
  /// </summary>
  public const string BasePath = "projectStorage";
  public const string APIRootPath = "api";

  public const string APIPartPing = "ping";
  public const string APIPartInvalidateCache = "invalidateCache";

  /// <summary>
  /// Project and file routes share the root, e.g. APIProjectPath is "api/project", so
  /// APICreateProject is "api/project/create".
  /// </summary>
  public const string APIProjectPath = APIRootPath + "/project";
  public const string APIFilePath = APIRootPath + "/file";

  public const string APIPartCreateProject = "create";
  public const string APIPartReadProjects = "read";
  public const string APIPartUpdateProject = "update";
  public const string APIPartDeleteProject = "delete";

  public const string APIPartSaveFile = "save";
  public const string APIPartLoadFile = "load";
  public const string APIPartLoadFoundFile = "loadFound";
  /// <summary>
  /// Same piece as APIPartDeleteProject ("delete"); the full paths differ only by prefix:
  /// "api/file/delete" versus "api/project/delete".
  /// </summary>
  public const string APIPartDeleteFiles = "delete";
  public const string APIPartVacuumFiles = "vacuum";
  public const string APIPartRenameFile = "rename";
  public const string APIPartFindFiles = "find";
  public const string APIPartReadFileHistory = "history";


  /// <summary>
  /// Ping and cache invalidation sit directly under the root: "api/ping" and "api/invalidateCache".
  /// </summary>
  public const string APIPing = APIRootPath + "/" + APIPartPing;
  public const string APIInvalidateCache = APIRootPath + "/" + APIPartInvalidateCache;

  public const string APICreateProject = APIProjectPath + "/" + APIPartCreateProject;
  public const string APIReadProjects = APIProjectPath + "/" + APIPartReadProjects;
  public const string APIUpdateProject = APIProjectPath + "/" + APIPartUpdateProject;
  public const string APIDeleteProject = APIProjectPath + "/" + APIPartDeleteProject;

  public const string APISaveFile = APIFilePath + "/" + APIPartSaveFile;
  public const string APILoadFile = APIFilePath + "/" + APIPartLoadFile;
  public const string APILoadFoundFile = APIFilePath + "/" + APIPartLoadFoundFile;
  public const string APIDeleteFiles = APIFilePath + "/" + APIPartDeleteFiles;
  public const string APIVacuumFiles = APIFilePath + "/" + APIPartVacuumFiles;
  public const string APIRenameFile = APIFilePath + "/" + APIPartRenameFile;
  public const string APIFindFiles = APIFilePath + "/" + APIPartFindFiles;
  public const string APIReadFileHistory = APIFilePath + "/" + APIPartReadFileHistory;

 }
}
