/*
 * Lists where projects are stored, with explicit values 0 to 2.
 */
namespace RALROVO.SCADA.Server.ProjectStorage
{
	internal enum ProjectStorageType
	{
		FileSystem = 0,
		SingleProjectStorage = 1,
		ManagedByOrchestrator = 2
	}
}
