/*
 * Declares a container control that adds nothing to Container except its serialization id and the
 * default name "groupBox".
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("C0E032F0-2308-4E68-9A48-09B047E037E5")]
    public class Canvas : Container
    {
        public Canvas() { }

        public override string DefaultName
        {
            get { return "groupBox"; }
        }

    }
}
