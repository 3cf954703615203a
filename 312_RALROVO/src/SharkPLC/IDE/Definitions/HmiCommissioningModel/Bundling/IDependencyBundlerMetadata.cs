/*
 * Metadata naming the item keys that a dependency bundler supports.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.Bundling
{
    public interface IDependencyBundlerMetadata
    {
        string[] SupportedItemKeys { get; }
    }
}
