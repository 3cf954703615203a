/*
 * Metadata listing the keys a commissioning context provider applies to.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
    public interface ICommissioningContextProviderMetadata
    {
        string[] Keys { get; }
    }
}
