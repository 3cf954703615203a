/*
 * Abstract, name-based description from which SystemModules creates SystemModule instances.
 */
namespace RALROVO.SCADA.Shared.Plugins.Modules
{
    public abstract class SystemModuleDescription : ModuleDescription<SystemModule>
    {
        public SystemModuleDescription(string name)
            : base(name)
        {
        }
    }
}
