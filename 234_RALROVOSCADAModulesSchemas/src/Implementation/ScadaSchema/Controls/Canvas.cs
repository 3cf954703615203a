/*
 * Declares a plain Container control with its own serialization id, stored under the element name
 * "groupBox" and adding no fields.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("C0E032F0-2308-4E68-9A48-09B047E037E5")]
    public class Canvas : Container
    {
        public Canvas() {}

        #region IRalrovoSerializable Members
        
        public override string DefaultName
        {
            get { return "groupBox"; }
        }
        #endregion
    }
}
