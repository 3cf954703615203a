/*
 * Adds a text, an image file, a button flag and a data point address to the base schema gadget.
 * The address is made of Equip, Group and Number. Each value is serialized as its own attribute
 * after the base attributes.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema
{
    [SerializationGuid("8C5D25C7-89CC-4846-9B5D-8017E452D5BF")]
    public class SchemaTpgGadget : SchemaGadget
    {
        #region Public Structures

        public struct TpgGadgetData
        {
            public string Text;
            /// <summary>
            /// DpAddr is flattened into the equip, group and number attributes rather than written
            /// as a nested object.
            /// </summary>
            public RcAddr DpAddr;
            public bool ShowButton;
            public string ImageFile;
        }

        #endregion
        #region Private Fields

        private TpgGadgetData m_TpgGadgetData;

        #endregion
        #region Constructors and Destructor

        public SchemaTpgGadget ()
        {
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Returns a copy of the struct; the gadget's data is set only by ReadFrom.
        /// </summary>
        public TpgGadgetData Data => m_TpgGadgetData;

        #endregion
        #region Public Methods

        public override void ReadFrom (IReader reader)
        {
            base.ReadFrom (reader);

            // The (uint) defaults make each address part read as a uint.
            m_TpgGadgetData.DpAddr.Equip = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "equip", (uint) 0);
            m_TpgGadgetData.DpAddr.Group = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "group", (uint) 0);
            m_TpgGadgetData.DpAddr.Number = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "number", (uint) 0);
            m_TpgGadgetData.ImageFile = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "imageFile", string.Empty);
            // showButton is requested with a default of false, and the text and image file with
            // empty strings.
            m_TpgGadgetData.ShowButton = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "showButton", false);
            m_TpgGadgetData.Text = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "text", string.Empty);
        }

        public override void WriteTo (IWriter writer)
        {
            base.WriteTo (writer);

            // The address parts are written in the same order and under the same names ReadFrom
            // reads.
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "equip", m_TpgGadgetData.DpAddr.Equip);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "group", m_TpgGadgetData.DpAddr.Group);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "number", m_TpgGadgetData.DpAddr.Number);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "imageFile", m_TpgGadgetData.ImageFile);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "showButton", m_TpgGadgetData.ShowButton);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "text", m_TpgGadgetData.Text);
        }

        #endregion
    }
}
