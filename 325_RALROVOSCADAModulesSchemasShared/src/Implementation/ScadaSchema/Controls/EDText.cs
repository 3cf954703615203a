/*
 * Marks a control kind named edText with its own GUID. It keeps no extra fields, and both
 * serialization overrides forward straight to the base Control, so a round trip preserves only
 * base control data.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("4d6d4594-78d8-4c6c-9a47-23a08410f095")]
    public class EDText : Control
    {
        #region ctor
        /// <summary> Initializes a new instance of the <see cref="EDText"/> class. </summary>
        public EDText()
        {
            ;
        }
        #endregion

        #region Serialization
        public override string DefaultName
        {
            get { return "edText"; }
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
