/*
 * A Container with an orientation that is stored in the "o" attribute and defaults to Vertical on
 * read.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("51FC4D9B-D0A4-4E7D-8692-B4E444E83943")]
    public class UniformGrid : Container
    {
        #region Properties
        public UniformGridOrientation Orientation { get; set; }
        #endregion

        #region Constructors
        public UniformGrid()
        {
        }
        #endregion

        #region IRalrovoSerializable Members
        public override string DefaultName
        {
            // Used as the element name during serialization, so this element is named "stackPanel"
            // despite the class name.
            get { return "stackPanel"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            this.Orientation = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/schemas", "o", UniformGridOrientation.Vertical);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // Passes Vertical, the same default that ReadFrom falls back to, so writing and
            // reading agree on the default value.
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/schemas", "o", this.Orientation, UniformGridOrientation.Vertical);
        }
        #endregion
    }
}
