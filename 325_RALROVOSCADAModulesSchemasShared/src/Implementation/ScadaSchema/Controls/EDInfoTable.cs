/*
 * Adds nothing to the base Control except identity. It is stored under the element name
 * edInfoTable with its own GUID, and its read and write overrides simply delegate, so its saved
 * form is the base control's data.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("eeb65839-4d59-4324-96e1-5c1ce0f295ad")]
    public class EDInfoTable : Control
    {
        #region ctor
        /// <summary> Initializes a new instance of the <see cref="EDInfoTable"/> class. </summary>
        public EDInfoTable()
        {
            ;
        }
        #endregion

        #region Serialization
        public override string DefaultName
        {
            get { return "edInfoTable"; }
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
