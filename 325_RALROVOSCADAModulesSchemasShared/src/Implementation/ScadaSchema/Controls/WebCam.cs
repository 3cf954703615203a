/*
 * Represents a web camera as a control with nothing beyond the base Control. The constructor is
 * empty, and both serialization overrides only delegate to base, so the stored form is the base
 * data under the element name webCam and this type's GUID.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    /// <summary>
    /// Represents web camera.
    /// </summary>
    [SerializationGuid("0756006b-5d88-439f-94bd-4b803194ac99")]
    public class WebCam : Control
    {
        
        #region ctor
        /// <summary> 
        ///     Initializes a new instance of the <see cref="WebCam"/> class.</summary>
        public WebCam()
        {
            
        }   
        #endregion

        #region Serialization

        public override string DefaultName
        {
            get { return "webCam"; }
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
