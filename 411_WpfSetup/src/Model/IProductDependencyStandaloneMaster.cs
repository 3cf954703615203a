using System.Collections.Generic;

namespace WpfSetup.Model
{
    /// <summary>
    /// Implemented by a type that owns a list of standalone dependencies.
    /// </summary>
    public interface IProductDependencyStandaloneMaster
    {
        List<IProductDependencyStandalone> StandaloneDependencies { get; }
    }
}
