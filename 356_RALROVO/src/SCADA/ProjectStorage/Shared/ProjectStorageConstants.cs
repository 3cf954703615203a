/*
 * Compile-time string constants shared by both ends of the project storage HTTP API. They give the
 * server type name, JSON content types, multipart part names and relative route segments.
 * BaseAndAPIRootPath is joined at compile time, so it evaluates to "projectStorage/api".
 */
namespace RALROVO.SCADA.ProjectStorage.Shared
{
	public static class ProjectStorageConstants
	{
		public const string ServerType = "ProjectStorage";
		public const string JsonContentType = "application/json";
		/// <summary>
		/// Content type for a body that carries JSON together with file data, unlike the plain JSON
		/// type above.
		/// </summary>
		public const string JsonWithFileStreamContentType = "application/json.and.blob";

		public const string JsonWithFileStreamMark = "GRFS";

		/// <summary>
		/// Part names for the JSON part and the file part of a combined body; both sides must use
		/// the same strings.
		/// </summary>
		public const string JsonPartName = "jsonData";
		public const string FilePartName = "fileData";

		public const string BasePath = "projectStorage";
		public const string APIRootPath = "api";
		public const string BaseAndAPIRootPath = BasePath + "/" + APIRootPath;

		/// <summary>
		/// The API* values are relative route segments with no leading slash, to be appended after
		/// the root path.
		/// </summary>
		public const string APIPing = "ping";
		public const string APIInvalidateCache = "cache/invalidate";

		public const string APIProjectCreate = "project/create";
		public const string APIProjectRead = "project/read";
		public const string APIProjectUpdate = "project/update";
		public const string APIProjectDelete = "project/delete";
		public const string APIGetFileChanges = "file/changes";

		public const string APISaveFile = "file/save";
		public const string APILoadFile = "file/load";
		public const string APILoadFoundFile = "file/loadFound";
		public const string APIDeleteFiles = "file/delete";
		public const string APIDeleteFoundFiles = "file/deleteFound";
		public const string APIVacuumFiles = "file/vacuum";
		public const string APIRenameFile = "file/rename";
		public const string APIFindFiles = "file/find";
		public const string APIReadFileHistory = "file/history";

		/// <summary>
		/// The project target routes nest one level deeper under "project/target".
		/// </summary>
		public const string APIProjectTargetGet = "project/target/get";
		public const string APIProjectTargetSet = "project/target/set";
		public const string APIProjectTargetDelete = "project/target/detele";
	}
}
