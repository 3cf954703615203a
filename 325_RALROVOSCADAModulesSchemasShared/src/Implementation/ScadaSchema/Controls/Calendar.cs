/*
 * Declares a calendar control with no state of its own. The constructor is empty, and reading and
 * writing go entirely to the base Control, so only the element name calendar and the serialization
 * GUID set it apart from other controls.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("b57c1d76-30ed-4979-99f8-785bcc8e31c1")]
    public class Calendar : Control
    {
        #region ctor

        /// <summary> Initializes a new instance of the <see cref="Calendar"/> class. </summary>
        public Calendar()
        {
            ;
        }

        #endregion

        #region Serialization

        public override string DefaultName
        {
            get { return "calendar"; }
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
