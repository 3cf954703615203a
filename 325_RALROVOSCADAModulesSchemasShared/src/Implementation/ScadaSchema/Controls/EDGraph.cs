/*
 * Defines a control that has no fields of its own. ReadFrom and WriteTo only call the base
 * Control, so it saves and restores exactly the base control data, under the element name edGraph
 * and its own serialization GUID.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("47fcdf3d-8a96-425b-817c-e80ecd406904")]
    public class EDGraph : Control
    {
        #region ctor
        /// <summary> Initializes a new instance of the <see cref="EDGraph"/> class. </summary>
        public EDGraph()
        {
            ;
        }
        #endregion

        #region Serialization
        public override string DefaultName
        {
            get { return "edGraph"; }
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
