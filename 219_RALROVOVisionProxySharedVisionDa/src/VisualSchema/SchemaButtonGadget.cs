/*
 * Describes one on-screen button gadget and stores it as attributes in a fixed namespace, on top
 * of whatever the base SchemaGadget stores. ReadFrom fills a single private ButtonGadgetData
 * struct, and WriteTo emits the same attribute keys from it; each calls the base class first.
 * Alignment text goes through SchemaGadget's converters, while the button style uses the two
 * private helpers at the end, which map between the enum and lowercase keywords. The struct is
 * exposed only as a read-only copy, so ReadFrom is the only way its values change.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema
{
    /// <summary>
    /// Trieda reprezentujucia vlastnosti gadgetu Tlacitko na obrazovke.
    /// </summary>
    [SerializationGuid("F0E1E8F5-1B18-462D-8C1C-A0F25A68C057")]
    public class SchemaButtonGadget : SchemaGadget
    {
        /// <summary>
        /// Every attribute key here is qualified by this namespace. The other schema types repeat
        /// the same string, and both reading and writing use it, so any change must be made on both
        /// paths at once.
        /// </summary>
        private const string Namespace = "http://dev.vendor.example/vision-proxy";

        #region ButtonGadgetStyle

        /// <summary>
        /// Vyctovy typ urcujuci styl gadgetu.
        /// </summary>
        public enum ButtonGadgetStyle
        {
            /// <summary>
            /// Sedo modre tlacitko s textom.
            /// </summary>
            Button,

            /// <summary>
            /// Tlacitko tvoreny obrazkom.
            /// </summary>
            Picture,

            /// <summary>
            /// Neviditelne tlacitko.
            /// </summary>
            Invisible
        }

        #endregion //ButtonGadgetStyle

        #region ButtonGadgetData

        /// <summary>
        /// Equip, Group and Number together address one data value. Interface and SwitchInterface
        /// are plain ints but have different read defaults, -1 and 0.
        /// </summary>
        public struct ButtonGadgetData
        {
            /// <summary>
            /// Cislo strediska
            /// </summary>
            public uint Equip;

            /// <summary>
            /// Cislo skupiny.
            /// </summary>
            public uint Group;

            /// <summary>
            /// Cislo dat v skupine.
            /// </summary>
            public uint Number;

            /// <summary>
            /// Typ rozhrania (_ds_DataInterface).
            /// </summary>
            public int Interface;

            /// <summary>
            /// Styl gadgetu.
            /// </summary>
            public ButtonGadgetStyle ButtonStyle;

            /// <summary>
            /// Popisek tlacitka v stylu 'tlacitko'.
            /// </summary>
            public string Text;

            /// <summary>
            /// Vertikalne zarovnanie textu v stylu button.
            /// </summary>
            public VertAlign VAlign;

            /// <summary>
            /// Horizontalne zarovnanie textu v stylu button.
            /// </summary>
            public HorzAlign HAlign;

            /// <summary>
            /// Obrazok tlacitka v stylu 'obrazok' v normalnom stave.
            /// </summary>
            public string ImageUpFile;

            /// <summary>
            /// Obrazok tlacitka v stylu 'obrazok' v stlacenom stave.
            /// </summary>
            public string ImageDownFile;

            /// <summary>
            /// Obrazok tlacitka v stylu 'obrazok' v stave prechodu.
            /// </summary>
            public string ImageBetweenFile;

            /// <summary>
            /// Definuje ci je tlacitko switch.
            /// </summary>
            public bool IsSwitchButton;

            /// <summary>
            /// Pokial je tlacitko switch a true definuje rozhranie pre switch button.
            /// </summary>
            public int SwitchInterface;
        } //ButtonGadgetData

        #endregion //ButtonGadgetData

        #region Constructors

        /// <summary>
        /// Defaultny konstruktor.
        /// </summary>
        public SchemaButtonGadget()
        {

        }// SchemaButtonGadget

        #endregion //Constructors

        #region Properties

        /// <summary>
        /// Vlastnosti gadgetu.
        /// </summary>
        private ButtonGadgetData m_ButtonGadgetData;
        /// <summary>
        /// ButtonGadgetData is a struct, so this returns a copy, and assigning to fields of the
        /// returned value never changes the gadget. Until ReadFrom runs, it holds default values:
        /// null strings, and ButtonStyle equal to Button, the enum's first member.
        /// </summary>
        public ButtonGadgetData Data => m_ButtonGadgetData;

        #endregion //Properties

        #region IRalrovoSerializable Members

        public override void ReadFrom(IReader reader)
        {
            // The base gadget's attributes are read before the button's own, and WriteTo keeps the
            // same order.
            base.ReadFrom(reader);

            this.m_ButtonGadgetData.Equip = reader.ReadValueAsAttribute(Namespace, "equip", (uint)0);
            this.m_ButtonGadgetData.Group = reader.ReadValueAsAttribute(Namespace, "group", (uint)0);
            this.m_ButtonGadgetData.Number = reader.ReadValueAsAttribute(Namespace, "number", (uint)0);
            // The default given here is -1, unlike the switch interface below, whose default is 0.
            this.m_ButtonGadgetData.Interface = reader.ReadValueAsAttribute(Namespace, "interface", -1);
            // Both alignments are parsed by static helpers on SchemaGadget, with an empty string
            // as the default text handed to them.
            m_ButtonGadgetData.HAlign = SchemaGadget.StringToHorizontalAlignment(reader.ReadValueAsAttribute(Namespace, "horizontalAlignment", ""));
            m_ButtonGadgetData.VAlign = SchemaGadget.StringToVerticalAlignment(reader.ReadValueAsAttribute(Namespace, "verticalAlignment", ""));
            m_ButtonGadgetData.Text = reader.ReadValueAsAttribute(Namespace, "text", "");
            // An empty or unrecognised style string becomes Button; see StringToButtonStyle.
            m_ButtonGadgetData.ButtonStyle = this.StringToButtonStyle(reader.ReadValueAsAttribute(Namespace, "buttonStyle", ""));
            m_ButtonGadgetData.ImageDownFile = reader.ReadValueAsAttribute(Namespace, "buttonDownImageFile", "");
            m_ButtonGadgetData.ImageUpFile = reader.ReadValueAsAttribute(Namespace, "buttonUpImageFile", "");
            m_ButtonGadgetData.ImageBetweenFile = reader.ReadValueAsAttribute(Namespace, "buttonBetweenImageFile", "");
            this.m_ButtonGadgetData.IsSwitchButton = reader.ReadValueAsAttribute(Namespace, "isSwitchButton", false);
            // The key switchOffButtonInterface does not follow the field name. ReadFrom and
            // WriteTo must both use this exact key for stored data to round-trip.
            this.m_ButtonGadgetData.SwitchInterface = reader.ReadValueAsAttribute(Namespace, "switchOffButtonInterface", 0);
        }

        public override void WriteTo(IWriter writer)
        {
            // Mirrors ReadFrom, with the same base-first order and the same keys. The enum and the
            // alignments are turned back into strings.
            base.WriteTo(writer);

            writer.WriteValueAsAttribute(Namespace, "equip", this.m_ButtonGadgetData.Equip);
            writer.WriteValueAsAttribute(Namespace, "group", this.m_ButtonGadgetData.Group);
            writer.WriteValueAsAttribute(Namespace, "number", this.m_ButtonGadgetData.Number);
            writer.WriteValueAsAttribute(Namespace, "interface", this.m_ButtonGadgetData.Interface);
            writer.WriteValueAsAttribute(Namespace, "horizontalAlignment", HorizontalAlignmentToString(m_ButtonGadgetData.HAlign));
            writer.WriteValueAsAttribute(Namespace, "verticalAlignment", VerticalAlignmentToString(m_ButtonGadgetData.VAlign));
            writer.WriteValueAsAttribute(Namespace, "text", this.m_ButtonGadgetData.Text);
            writer.WriteValueAsAttribute(Namespace, "buttonStyle", ButtonStyleToString(this.m_ButtonGadgetData.ButtonStyle));
            writer.WriteValueAsAttribute(Namespace, "buttonDownImageFile", m_ButtonGadgetData.ImageDownFile);
            writer.WriteValueAsAttribute(Namespace, "buttonUpImageFile", m_ButtonGadgetData.ImageUpFile);
            writer.WriteValueAsAttribute(Namespace, "buttonBetweenImageFile", this.m_ButtonGadgetData.ImageBetweenFile);
            writer.WriteValueAsAttribute(Namespace, "isSwitchButton", this.m_ButtonGadgetData.IsSwitchButton);
            writer.WriteValueAsAttribute(Namespace, "switchOffButtonInterface", this.m_ButtonGadgetData.SwitchInterface);
        }
        #endregion IRalrovoSerializable Members

        #region Internal Helpers

        /// <summary>
        /// Matching is exact and case-sensitive. "picture" gives Picture, but "Picture", an empty
        /// string or any other text falls through to Button.
        /// </summary>
        private ButtonGadgetStyle StringToButtonStyle(string buttonStyle)
        {
            switch (buttonStyle)
            {
                case "button":
                    return ButtonGadgetStyle.Button;
                case "picture":
                    return ButtonGadgetStyle.Picture;
                case "invisible":
                    return ButtonGadgetStyle.Invisible;
            }
            return ButtonGadgetStyle.Button;
        }
        /// <summary>
        /// Inverse of StringToButtonStyle for the three defined members. An undefined enum value,
        /// for example one cast from the int 7, is written as "button" and so reads back as Button.
        /// </summary>
        private string ButtonStyleToString(ButtonGadgetStyle buttonStyle)
        {
            switch (buttonStyle)
            {
                case ButtonGadgetStyle.Button:
                    return "button";
                case ButtonGadgetStyle.Picture:
                    return "picture";
                case ButtonGadgetStyle.Invisible:
                    return "invisible";
            }
            return "button";
        }

        #endregion
    } //SchemaButtonGadget
} //RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema
