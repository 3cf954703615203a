/*
 * A container whose only added setting is an orientation for the controls it holds, stored as
 * attribute o after the base container's data. Reading falls back to Vertical when o is absent,
 * and writing passes Vertical as its default, so both sides share one default.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("51FC4D9B-D0A4-4E7D-8692-B4E444E83943")]
    public class UniformGrid : Container
    {
        #region ctor

        /// <summary> 
        ///     Initializes a new instance of the <see cref="UniformGrid"/> class.</summary>
        public UniformGrid()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        ///     Gets or sets the orientation for containing controls</summary>
        /// <value>The stack panel orientation.</value>
        public UniformGridOrientation Orientation { get; set; }

        #endregion
        #region Serialization

        public override string DefaultName
        {
            // The element name is stackPanel, so stored data for this type uses that string rather
            // than one matching the class name.
            get { return "stackPanel"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            Orientation = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "o", UniformGridOrientation.Vertical);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // Changing Vertical here without also changing it in ReadFrom would make a default
            // orientation read back as a different value.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "o", Orientation, UniformGridOrientation.Vertical);
        }

        #endregion
    }
}
