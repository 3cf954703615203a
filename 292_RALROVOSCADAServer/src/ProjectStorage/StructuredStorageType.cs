/*
 * Lists the structured storage options, with explicit values 0 and 1.
 */
namespace RALROVO.SCADA.Server.ProjectStorage
{
	internal enum StructuredStorageType
	{
		SingleStructuredStorage = 0,
		ManagedByOrchestrator = 1
	}
}
