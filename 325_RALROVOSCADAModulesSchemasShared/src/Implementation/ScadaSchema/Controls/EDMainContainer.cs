/*
 * A control type whose whole persisted content comes from the base Control. Its constructor sets
 * nothing, and ReadFrom and WriteTo only call base, so only the element name edMainContainer and
 * the GUID distinguish it when stored.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("7d795895-502f-4fab-9cea-6db74729a75c")]
    public class EDMainContainer : Control
    {
        #region ctor
        /// <summary> Initializes a new instance of the <see cref="EDMainContainer"/> class. </summary>
        public EDMainContainer()
        {
            ;
        }
        #endregion

        #region Serialization
        public override string DefaultName
        {
            get { return "edMainContainer"; }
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
