/*
 * Contract for bundling an item's dependencies and unbundling each dependency item; the
 * asynchronous prerequisite check and unbundling share one unbundle context.
 */
using System.Threading.Tasks;

using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.Bundling
{
    public interface IDependencyBundler
    {
        Task CheckPrerequisites(UnbundleContext context);
        void Unbundle(DependencyItem dependency, UnbundleContext context);
        void Bundle(DependencyBundle bundle, Item item);
    }
    
}
