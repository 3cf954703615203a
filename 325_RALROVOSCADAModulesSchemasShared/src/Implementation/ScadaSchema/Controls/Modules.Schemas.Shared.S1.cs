using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    /// <summary>
    /// Control dugme predstavlja standardno WINDOWS CONTROL dugme koji moze da se sastoji
    /// od minimum slike, i teksta preko nje.
    /// Nepodrzan je grafika koja ima vise pixel-a u sebi osim pravougaonih slika.
    /// </summary>
    [Obsolete("Do not use this one. Kept only for compatibility reasons. Use Button instead.")]
    [SerializationGuid("3E6A2B2D-95FC-4894-A1A6-CB63F31EEF6D")]
    public class Button_Obsolete : Switch
    {
        /// <summary>
        /// Nepoznat.
        /// </summary>
        [Obsolete("Not used anymore, each state has its visual settings.")]
        private Nullable<BorderStyle> m_DownBorderStyle;

        /// <summary>
        /// Takodje nepoznat. Mozda je to "da li je nevidljiv ili ne ?"
        /// </summary>
        [Obsolete("Not used anymore, visibility is held in color's alpha channel")]
        private Nullable<bool> m_Invisible;

        /// <summary>
        /// Slika koja se prikazuje u stanju kada je pritisnuto a nije prihvaceno.
        /// </summary>
        [Obsolete("Replaced with discrete state with id == -1")]
        private Picture m_PressedUnconfirmedPicture;

        #region properties

        public Nullable<BorderStyle> DownBorderStyle
        {
            get
            {
                return this.m_DownBorderStyle;
            }
            set
            {
                this.m_DownBorderStyle = value;
            }
        }

        public Nullable<bool> Invisible
        {
            get
            {
                return this.m_Invisible;
            }
            set
            {
                this.m_Invisible = value;
            }
        }

        public Picture PressedUnconfirmedPicture
        {
            get
            {
                return this.m_PressedUnconfirmedPicture;
            }
            set
            {
                this.m_PressedUnconfirmedPicture = value;
            }
        }
        #endregion

        #region constructor
        /// <summary>
        /// A new instance has DownBorderStyle vision1Simple and Invisible false. ReadFrom can reset
        /// both to null when their elements are absent.
        /// </summary>
        public Button_Obsolete()
            : this(BorderStyle.vision1Simple, false)
        {
        }

        public Button_Obsolete(BorderStyle downBorderStyle, bool invisible)
        {
            this.DownBorderStyle = downBorderStyle;
            this.Invisible = invisible;
        }

        /// <summary>
        /// Ovaj ctor se koristi kada se parsuje XML. ALI i u test klasama.
        /// </summary>
        public Button_Obsolete(BorderStyle downBorderStyle, bool invisible, string pressedUnconfirmedImage, ButtonStyle style) : this(downBorderStyle, invisible)
        {
            // A Picture is created even when the image string is null or empty.
            this.PressedUnconfirmedPicture = new Picture(pressedUnconfirmedImage);
            this.Style = style;
        }
        #endregion

        #region methods      

        public override string DefaultName
        {
            get { return ButtonGadgetId; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // The null defaults leave these fields unset for schemas that never stored them, and
            // WriteTo passes the same null default back.
            this.DownBorderStyle = reader.ReadValueAsElement<BorderStyle?>(SchemaConstants.NS, SchemaConstants.ElementNames.DownBorderStyle, null);
            this.Invisible = reader.ReadValueAsElement<bool?>(SchemaConstants.NS, SchemaConstants.ElementNames.Invisible, null);
            // Anything read that is not a Picture becomes null through the as-cast.
            this.PressedUnconfirmedPicture = reader.ReadAbstractObject(SchemaConstants.NS, SchemaConstants.AttributeNames.PressedUnconfirmedPicture) as RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls.Picture;

            // Legacy invisibility is carried over as CommonProperties.Transparent. The struct is
            // replaced through Clone because setting a field on the copy returned by the property
            // would not reach the control.
            if (this.Invisible != null && this.Invisible == true)
            {
                this.CommonProperties = this.CommonProperties.Clone(props => {
                    // Important: this is why we do not need to migrate invisible to discrete state with -1!
                    props.Transparent = true;
                    return props;
                });
            }

        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsElement<BorderStyle?>(SchemaConstants.NS, SchemaConstants.ElementNames.DownBorderStyle, this.m_DownBorderStyle, null);
            writer.WriteValueAsElement<bool?>(SchemaConstants.NS, SchemaConstants.ElementNames.Invisible, this.m_Invisible, null);

            // Written only when set, so an absent picture stays absent on the next read.
            if (this.PressedUnconfirmedPicture != null)
            {
                writer.WriteAbstractObject(SchemaConstants.NS, SchemaConstants.AttributeNames.PressedUnconfirmedPicture,
                                           this.PressedUnconfirmedPicture);
            }
        }
        #endregion
    }
}
