/*
 * A control kind carrying no settings of its own. It is identified in stored data by the name
 * fvePlugin and its GUID, while reading and writing are left entirely to the base Control
 * implementation.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("56f002e9-3bd1-49f0-8c96-22e92f129d96")]
    public class FVEPlugin : Control
    {
        #region ctor
        /// <summary> Initializes a new instance of the <see cref="FVEPlugin"/> class. </summary>
        public FVEPlugin()
        {
            ;
        }
        #endregion

        #region Serialization
        public override string DefaultName
        {
            get { return "fvePlugin"; }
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
