/*
 * Adds value display settings to the base schema gadget: a data point address (Equip, Group,
 * Number and DpId), a value range, bar and button layout, and fixed tables of seven temps and
 * eight foreground and text colours. ReadFrom reads the base attributes, then fills
 * ValueGadgetData, and WriteTo writes the same attributes back. ButtonsPosition and
 * RangeCheckingMode are stored by name through private mapping helpers, while AnalogBarKind is
 * stored as its integer value.
 */
using System;
using System.Drawing;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema
{
    [SerializationGuid("12242270-13AB-4F0A-AE4A-3FF9EAFBFBE8")]
    public class SchemaValueGadget : SchemaGadget
    {
        #region Public Enumerations

        /// <summary>
        /// Stored by name. The first member, Bottom, is what a default struct holds, but an absent
        /// or unknown buttons attribute reads as None.
        /// </summary>
        public enum ButtonsPosition
        {
            Bottom,
            Right,
            Top,
            Left,
            None
        }

        /// <summary>
        /// Stored as its integer value, so member order is the stored format: None is 0 and
        /// FromBottom 1, up to FromLeft at 4. Reordering the members would change the meaning of
        /// saved data.
        /// </summary>
        public enum AnalogBarKind
        {
            None,
            FromBottom,
            FromTop,
            FromRight,
            FromLeft
        }

        /// <summary>
        /// Stored by name; System is both the default value and the fallback for unrecognised text.
        /// </summary>
        public enum RangeCheckingMode
        {
            System,
            DynImport,
            Defined
        }

        #endregion

        #region Public Structures

        /// <summary>
        /// After ReadFrom, Temps has 7 entries and ForCols and TextCols 8 each; on a default struct
        /// these arrays are null. Arrays are references, so a copy of this struct still points at
        /// the gadget's own arrays.
        /// </summary>
        public struct ValueGadgetData
        {
            public uint Equip;
            public uint Group;
            public uint Number;
            public double MaxVal;
            public double MinVal;
            public ButtonsPosition Buttons;
            public AnalogBarKind ShowBar;
            public bool ShowValue;
            public double[] Temps;
            public Color[] ForCols;
            public Color[] TextCols;
            public RangeCheckingMode RangeChecking;
            public VertAlign VAlign;
            public HorzAlign HAlign;
            public Color BarColor;
            public Color ButtonColor;

            /// <summary>
            /// ReadFrom requests ShownInterface with 0xF as its default.
            /// </summary>
            public int ShownInterface;
            public Guid DpId;
        }

        #endregion
     
        /// <summary>
        /// Returns a copy of the struct: its scalar fields cannot be changed through it, but
        /// elements of its arrays can.
        /// </summary>
        public ValueGadgetData Data => m_ValueGadgetData;

        #region Constructors and Destructor

        public SchemaValueGadget ()
        {
        }

        #endregion

        #region Private Fields

        private ValueGadgetData m_ValueGadgetData;

        #endregion

        #region Public Methods

        public override void ReadFrom (IReader reader)
        {
            base.ReadFrom (reader);

            // Colours are read as text; an absent attribute hands StringToColor an empty string.
            m_ValueGadgetData.BarColor = StringToColor (reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "barColor", string.Empty));
            m_ValueGadgetData.ButtonColor = StringToColor (reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "buttonColor", string.Empty));
            m_ValueGadgetData.Buttons = StringToButtonsPosition (reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "buttons", string.Empty));
            m_ValueGadgetData.Equip = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "equip", (uint) 0);
            m_ValueGadgetData.Group = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "group", (uint) 0);
            m_ValueGadgetData.Number = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "number", (uint) 0);
            m_ValueGadgetData.HAlign = StringToHorizontalAlignment (reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "horizontalAlignment", string.Empty));
            m_ValueGadgetData.VAlign = StringToVerticalAlignment (reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "verticalAlignment", string.Empty));
            m_ValueGadgetData.MaxVal = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "maxValue", 0.0);
            m_ValueGadgetData.MinVal = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "minValue", 0.0);
            // showBar is read as an int and cast without a range check. For example, 2 gives
            // FromTop, while 9 yields an AnalogBarKind value with no named member.
            int x = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "showBar", 0);
            m_ValueGadgetData.ShowBar = (AnalogBarKind)x;
            // The defaults passed here are 0xF for shownInterface and true for showValue, unlike
            // the zero or false defaults used elsewhere.
            m_ValueGadgetData.ShownInterface = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "shownInterface", 0xF);
            m_ValueGadgetData.ShowValue = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "showValue", true);

            // The arrays are replaced on every read, so earlier contents are dropped; temp0 to
            // temp6 fill Temps.
            m_ValueGadgetData.Temps = new double[7];
            for (int i = 0; i < 7; i++)
            {
                m_ValueGadgetData.Temps[i] = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", $"temp{i}", 0.0);
            }
            m_ValueGadgetData.ForCols = new Color[8];
            m_ValueGadgetData.TextCols = new Color[8];
            // One loop fills both colour tables: foregroundColor0 to 7 go into ForCols and
            // textColor0 to 7 into TextCols.
            for (int i = 0; i < 8; i++)
            {
                m_ValueGadgetData.ForCols[i] = StringToColor (reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", $"foregroundColor{i}", string.Empty));
                m_ValueGadgetData.TextCols[i] = StringToColor (reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", $"textColor{i}", string.Empty));
            }

            m_ValueGadgetData.RangeChecking = StringToRangeCheckingMode (reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "rangeChecking", string.Empty));
            m_ValueGadgetData.DpId = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "dpId", Guid.Empty);
        }

        public override void WriteTo (IWriter writer)
        {
            base.WriteTo (writer);

            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "barColor",
                ColorToRgbString (m_ValueGadgetData.BarColor));
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "buttonColor",
                ColorToRgbString (m_ValueGadgetData.ButtonColor));
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "buttons",
                ButtonsPositionToString (m_ValueGadgetData.Buttons));
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "equip", m_ValueGadgetData.Equip);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "group", m_ValueGadgetData.Group);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "number", m_ValueGadgetData.Number);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "horizontalAlignment",
                HorizontalAlignmentToString (m_ValueGadgetData.HAlign));
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "verticalAlignment",
                VerticalAlignmentToString (m_ValueGadgetData.VAlign));
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "maxValue", m_ValueGadgetData.MaxVal);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "minValue", m_ValueGadgetData.MinVal);
            // Written as the enum's int so that ReadFrom's cast restores it; FromRight, for
            // example, is written as 3.
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "showBar", (int) m_ValueGadgetData.ShowBar);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "shownInterface", m_ValueGadgetData.ShownInterface);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "showValue", m_ValueGadgetData.ShowValue);

            // The loop bounds are the arrays' current lengths, not 7 and 8, so the arrays must be
            // non-null, as ReadFrom leaves them. Their lengths decide how many attributes are
            // written.
            for (int i = 0; i < m_ValueGadgetData.Temps.Length; i++)
            {
                writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", $"temp{i}", m_ValueGadgetData.Temps[i]);
            }
            // TextCols is indexed by ForCols.Length, so it must be at least as long as ForCols.
            for (int i = 0; i < m_ValueGadgetData.ForCols.Length; i++)
            {
                writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", $"foregroundColor{i}",
                    ColorToRgbString (m_ValueGadgetData.ForCols[i]));
                writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", $"textColor{i}",
                    ColorToRgbString (m_ValueGadgetData.TextCols[i]));
            }

            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "rangeChecking",
                RangeCheckingModeToString (m_ValueGadgetData.RangeChecking));
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "dpId", m_ValueGadgetData.DpId);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Matching is exact and case-sensitive. "dynImport" gives DynImport, while an empty string
        /// from an absent attribute, null or any other text gives System.
        /// </summary>
        private RangeCheckingMode StringToRangeCheckingMode (string rangeChecking)
        {
            switch (rangeChecking)
            {
                case "system":
                    return RangeCheckingMode.System;
                case "dynImport":
                    return RangeCheckingMode.DynImport;
                case "defined":
                    return RangeCheckingMode.Defined;
                default:
                    return RangeCheckingMode.System;
            }
        }
        /// <summary>
        /// Inverse mapping; an out-of-range value such as (RangeCheckingMode)5 is written as
        /// "system".
        /// </summary>
        private string RangeCheckingModeToString (RangeCheckingMode rangeCheckingMode)
        {
            switch (rangeCheckingMode)
            {
                case RangeCheckingMode.System:
                    return "system";
                case RangeCheckingMode.DynImport:
                    return "dynImport";
                case RangeCheckingMode.Defined:
                    return "defined";
                default:
                    return "system";
            }
        }
        /// <summary>
        /// Only the four exact position names map to their members; "none", an empty string and any
        /// other text give None.
        /// </summary>
        private ButtonsPosition StringToButtonsPosition (string buttonsPosition)
        {
            switch (buttonsPosition)
            {
                case "bottom":
                    return ButtonsPosition.Bottom;
                case "right":
                    return ButtonsPosition.Right;
                case "top":
                    return ButtonsPosition.Top;
                case "left":
                    return ButtonsPosition.Left;
                case "none":
                default:
                    return ButtonsPosition.None;
            }
        }
        /// <summary>
        /// Inverse mapping; None and any unnamed value are written as "none", which reads back as
        /// None.
        /// </summary>
        private string ButtonsPositionToString (ButtonsPosition buttonsPosition)
        {
            switch (buttonsPosition)
            {
                case ButtonsPosition.Bottom:
                    return "bottom";
                case ButtonsPosition.Right:
                    return "right";
                case ButtonsPosition.Top:
                    return "top";
                case ButtonsPosition.Left:
                    return "left";
                case ButtonsPosition.None:
                default:
                    return "none";
            }
        }

        #endregion
    }
}
