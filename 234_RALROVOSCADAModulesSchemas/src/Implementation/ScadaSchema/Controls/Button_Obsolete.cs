/*
 * Keeps an older button format loadable. On top of Switch it reads and writes a down border style,
 * an invisible flag and a pressed-unconfirmed picture under its own serialization id. Loading
 * turns a true invisible flag into transparent common properties, so the legacy flag still takes
 * effect in the newer model.
 */
using RALROVO.SCADA.Modules.Schemas.Occurrences;
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    /// <summary>
    /// Do not use this one. Kept only for compatibility reasons. Use Button instead.
    /// </summary>
    [Obsolete("Do not use this one. Kept only for compatibility reasons. Use Button instead.")]
    [SerializationGuid("3E6A2B2D-95FC-4894-A1A6-CB63F31EEF6D")]
    public class Button_Obsolete : Switch
    {
        // button down border style
        [Obsolete("Not used anymore, each state has its visual settings.")]
        private BorderStyle? m_DownBorderStyle;

        // button invisibles
        [Obsolete("Not used anymore, visibility is held in color's alpha channel")]
        private bool? m_Invisible;

        // pressed unconfirmed picture
        [Obsolete("Replaced with discrete state with id == -1")]
        private Picture m_PressedUnconfirmedPicture;

        public BorderStyle? DownBorderStyle
        {
            get { return m_DownBorderStyle; }
            set { m_DownBorderStyle = value; }
        }
        public bool? Invisible
        {
            get { return m_Invisible; }
            set { m_Invisible = value; }
        }
        public Picture PressedUnconfirmedPicture
        {
            get { return m_PressedUnconfirmedPicture; }
            set { m_PressedUnconfirmedPicture = value; }
        }

        /// <summary>
        /// Defaults to the vision1Simple down border and a visible button, with no
        /// pressed-unconfirmed picture.
        /// </summary>
        public Button_Obsolete() : this(BorderStyle.vision1Simple, false) {}
        public Button_Obsolete(BorderStyle downBorderStyle, bool invisible)
        {
            DownBorderStyle = downBorderStyle;
            Invisible = invisible;
        }

        /// <summary>
        /// After the two-argument constructor has set border and visibility, this builds the
        /// picture from the image name and also sets the Switch style.
        /// </summary>
        public Button_Obsolete(BorderStyle downBorderStyle, bool invisible, string pressedUnconfirmedImage, ButtonStyle style) : this(downBorderStyle, invisible)
        {
            PressedUnconfirmedPicture = new Picture(pressedUnconfirmedImage);
            Style = style;
        }

        #region IRalrovoSerializable Members

        public override string DefaultName
        {
            get { return ButtonGadgetId; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            DownBorderStyle = reader.ReadValueAsElement<BorderStyle?>("http://dev.jalmedor.eu/scada/schemas", "dbs");
            Invisible = reader.ReadValueAsElement<bool?>("http://dev.jalmedor.eu/scada/schemas", "inv");
            // pup is read as an abstract object and cast with as, so a stored object of another
            // type becomes null instead of throwing.
            PressedUnconfirmedPicture = reader.ReadAbstractObject("http://dev.jalmedor.eu/scada/schemas", "pup") as Picture;
            // Only an explicit true changes anything: the common properties are replaced by a
            // clone with Transparent set, while a null or false flag has no effect.
            if (Invisible.HasValue && Invisible.Value)
            {
                CommonProperties = CommonProperties.Clone(props => { props.Transparent = true; return props; });
            }
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/schemas", "dbs", m_DownBorderStyle);
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/schemas", "inv", m_Invisible);
            // The picture element is optional and written only when present, while dbs and inv are
            // passed to the writer even when null.
            if (PressedUnconfirmedPicture != null)
            {
                writer.WriteAbstractObject("http://dev.jalmedor.eu/scada/schemas", "pup", PressedUnconfirmedPicture);
            }
        }
        #endregion
    }
}
