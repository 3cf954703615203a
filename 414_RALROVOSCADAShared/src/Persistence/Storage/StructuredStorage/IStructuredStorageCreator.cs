/*
 * Builds a structured-storage client facade from a schema definition and an error-handling
 * setting.
 */
using RALROVO.StructuredStorage.Shared;

namespace RALROVO.SCADA.Shared.Persistence.Storage.StructuredStorage
{
    public interface IStructuredStorageCreator
    {
        IStructuredStorageClientFacade InitStructuredStorage(SSSchemaDef schema, SSErrorHandling errorHandling);
    }

}
