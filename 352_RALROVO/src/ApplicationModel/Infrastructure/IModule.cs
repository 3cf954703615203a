/*
 * MEF module contract; InheritedExport exports every implementer, and Initialize runs its setup.
 */
using System.ComponentModel.Composition;

namespace RALROVO.ApplicationModel.Infrastructure
{
    [InheritedExport]
    public interface IModule
    {
        void Initialize();
    }
}
