/*
 * Registers the module under the name "Schemas" and returns a new SchemasModule for each
 * CreateInstance call, ignoring its parameters.
 */
using RALROVO.SCADA.Shared.Plugins.Modules;

namespace RALROVO.SCADA.Modules.Schemas
{
    public class SchemasModuleDescription : SystemModuleDescription
    {
        public SchemasModuleDescription()
            : base("Schemas")
        { }

        public override SystemModule CreateInstance(params object[] creationParameters)
        {
            return new SchemasModule();
        }
    }
}
