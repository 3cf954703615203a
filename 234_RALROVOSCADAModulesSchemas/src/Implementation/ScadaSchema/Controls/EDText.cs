/*
 * Control subtype with no fields of its own, set apart from the other such controls only by its
 * SerializationGuid and the "edText" default name; reading and writing go wholly to Control.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("4d6d4594-78d8-4c6c-9a47-23a08410f095")]
    public class EDText : Control
    {
        public EDText()
        {
        }

        public override string DefaultName
        {
            get
            {
                return "edText";
            }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
        }
    }
}
