/*
 * Declares the current button control: a Switch with its own serialization id, whose element name
 * is ButtonGadgetId and whose reading and writing are entirely those of Switch.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("7B8E3BB6-6831-4223-BE5D-85837F4A7902")]
    public class Button : Switch
    {
        public Button() {}

        #region IRalrovoSerializable Members

        public override string DefaultName
        {
            get { return ButtonGadgetId; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
        }

        #endregion
    }
}
