/*
 * Adds picture settings to the base schema gadget. ReadFrom first lets SchemaGadget read its own
 * attributes, then fills a PictureGadgetData struct from the picture attributes. WriteTo mirrors
 * that, using the same names in the same order. Colours are stored as strings through
 * StringToColor and ColorToRgbString.
 */
using System.Drawing;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema
{
    [SerializationGuid("EACD7DCC-5C5F-454E-B76C-09C526D2A59A")]
    public class SchemaPictureGadget : SchemaGadget
    {
        #region Private Fields

        private PictureGadgetData m_PictureGadgetData;

        #endregion
        #region Public Properties

        /// <summary>
        /// Data returns a copy of the struct, so changing a field on the result does not change the
        /// gadget; only ReadFrom updates the private field.
        /// </summary>
        public PictureGadgetData Data => m_PictureGadgetData;

        #endregion
        #region Public Structures

        /// <summary>
        /// On a default instance, ImageFile is null, Frames and Rotate are zero, the flags are
        /// false and both Color fields are empty.
        /// </summary>
        public struct PictureGadgetData
        {
            public string ImageFile;
            public uint Frames;
            public bool Stretch;
            public int Rotate;
            public bool Mirror;
            public Color TransparentColor;
            public bool UseTransparentColor;
        }

        #endregion
        #region Constructors and Destructor

        public SchemaPictureGadget ()
        {
        }

        #endregion
        #region Public Methods

        public override void ReadFrom (IReader reader)
        {
            // Base attributes are read before the picture ones, the same order WriteTo uses.
            base.ReadFrom (reader);

            // The (uint) cast makes the default, and so the value read, a uint to match Frames.
            m_PictureGadgetData.Frames = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "frames", (uint) 0);
            m_PictureGadgetData.ImageFile = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "imageFile", string.Empty);
            m_PictureGadgetData.Mirror = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "mirror", false);
            m_PictureGadgetData.Rotate = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "rotate", 0);
            m_PictureGadgetData.Stretch = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "stretch", false);
            // transparentColor is read as text and then converted; an absent attribute hands
            // StringToColor an empty string.
            m_PictureGadgetData.TransparentColor = StringToColor (reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "transparentColor", string.Empty));
            m_PictureGadgetData.UseTransparentColor = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "useTransparentColor", false);
        }

        public override void WriteTo (IWriter writer)
        {
            base.WriteTo (writer);

            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "frames", m_PictureGadgetData.Frames);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "imageFile", m_PictureGadgetData.ImageFile);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "mirror", m_PictureGadgetData.Mirror);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "rotate", m_PictureGadgetData.Rotate);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "stretch", m_PictureGadgetData.Stretch);
            // The colour is turned back into text by ColorToRgbString, the counterpart of
            // StringToColor in ReadFrom.
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "transparentColor", ColorToRgbString (m_PictureGadgetData.TransparentColor));
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "useTransparentColor", m_PictureGadgetData.UseTransparentColor);
        }

        #endregion
    }
}
