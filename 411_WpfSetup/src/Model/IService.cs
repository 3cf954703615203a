/*
 * Contract for a service with a name, model and installed-state check.
 */
using WpfSetup.Model.Service;

namespace WpfSetup.Model
{
    public interface IService
    {
        string Name { get;}

        ServiceModel ServiceModel { get; }

        bool GetIsInstalled();

        string GetServiceName();
    }
}
