/*
 * Extends a state mapping with per-state display settings: alarm flag, image reference, colours
 * stored as colour strings, font, and editing flags. Every constructor first applies the same
 * defaults, and the serialized attribute defaults match them. Equality and hashing cover the
 * formatting fields except IsValueEditable and IsImageAllowed. The static converters turn state
 * descriptions into Value mappings whose text and foreground colour come from the description.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.StateMappingsHelpersHmi;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    [SerializationGuid("366D62FC-D96D-42F7-9765-95BFC86E703A")]
    public class HmiGraphicStateMapping : 
        StateMapping,
        IEquatable<HmiGraphicStateMapping>
    {
        private const string XmlNamespace = "http://dev.jalmedor.eu/shark-ide-2";

        private bool m_IsAlarmState = false;
        private ItemReference m_ImageSource = null;
        private string m_ForegroundColor = null;
        private string m_BackgroundColor = null;
        private string m_FontFamily = null;
        private int m_FontSize = 0;
        private bool m_Bold = false;
        private bool m_Italic = false;
        private bool m_IsValueEditable;
        private bool m_IsImageAllowed;

        public bool IsAlarmState { get => m_IsAlarmState; set => m_IsAlarmState = value; }

        public ItemReference ImageSource { get => m_ImageSource; set => m_ImageSource = value; }

        public string ForegroundColor 
        { 
            get 
            { 
                // An empty string reads back as null, so Equals and GetHashCode treat "" and null
                // as the same colour. The setter still stores "" as given.
                if (!string.IsNullOrEmpty(m_ForegroundColor)) 
                    return m_ForegroundColor; 
                return null; 
            } 
            set => m_ForegroundColor = value; 
        }

        public string BackgroundColor 
        { 
            get
            {
                if (!string.IsNullOrEmpty(m_BackgroundColor)) 
                    return m_BackgroundColor;
                return null; 
            }
            set => m_BackgroundColor = value; 
        }

        public string FontFamily { get => m_FontFamily; set => m_FontFamily = value; }
        public int FontSize { get => m_FontSize; set => m_FontSize = value; }
        public bool Bold { get => m_Bold; set => m_Bold = value; }
        public bool Italic { get => m_Italic; set => m_Italic = value; }
        public bool IsValueEditable { get => m_IsValueEditable; set => m_IsValueEditable = value; }
        public bool IsImageAllowed { get => m_IsImageAllowed; set => m_IsImageAllowed = value; }

        /// <summary>
        /// Starts every mapping with the formatting defaults; the detailed constructor chains here
        /// before overriding them.
        /// </summary>
        public HmiGraphicStateMapping() : base()
        {
            InitializeDefaultValues();
        }

        /// <summary>
        /// A state's text, value, image and text formatting, as the default alarm and state
        /// mappings are built; colours left null keep the defaults.
        /// </summary>
        public HmiGraphicStateMapping(string text, decimal value, ItemReference imageSource, string fontFamily, int fontSize,
            bool bold, bool italic, bool isValueEditable, bool isImageAllowed, string foregroundColor = null, string backgroundColor = null)
            : this()
        {
            Text = text;
            Value = value;
            ImageSource = imageSource;
            FontFamily = fontFamily;
            FontSize = fontSize;
            Bold = bold;
            Italic = italic;
            IsValueEditable = isValueEditable;
            IsImageAllowed = isImageAllowed;
            // Null means "keep the default" (opaque white foreground, transparent background). An
            // empty string is stored, though, and the getter then reports null.
            if (foregroundColor != null)
                ForegroundColor = foregroundColor;
            if (backgroundColor != null)
                BackgroundColor = backgroundColor;
        }

        /// <summary>
        /// Copies only the base mapping fields (type, value, masks, text, unknown and default
        /// flags). All formatting stays at the defaults, because an IStateMapping carries none.
        /// </summary>
        public HmiGraphicStateMapping(IStateMapping stateMapping)
        {
            InitializeDefaultValues();
            MappingType = stateMapping.MappingType;
            Value = stateMapping.Value;
            AndMask = stateMapping.AndMask;
            NopMask = stateMapping.NopMask;
            Text = stateMapping.Text;
            IsUnknownValue = stateMapping.IsUnknownValue;
            IsDefaultState = stateMapping.IsDefaultState;
        }

        /// <summary>
        /// Protected so derived mappings can reset to the same baseline. In "#00FFFFFF" the leading
        /// 00 is a zero alpha channel, so the default background is transparent.
        /// </summary>
        protected void InitializeDefaultValues()
        {
            IsAlarmState = false;
            ImageSource = null;
            ForegroundColor = "#FFFFFFFF";
            BackgroundColor = "#00FFFFFF";
            FontFamily = "Open Sans";
            FontSize = 12;
            Bold = false;
            Italic = false;
            IsValueEditable = true;
            IsImageAllowed = true;
        }
        
        /// <summary>
        /// Combines with XOR the same formatting fields that Equals compares. The two editing flags
        /// are left out of both, so objects that are equal always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^
                (Text ?? string.Empty).GetHashCode() ^
                (ImageSource?.GetHashCode()).GetValueOrDefault(0) ^
                (FontFamily ?? string.Empty).GetHashCode() ^
                (ForegroundColor ?? string.Empty).GetHashCode() ^
                (BackgroundColor ?? string.Empty).GetHashCode() ^
                FontSize.GetHashCode() ^
                Bold.GetHashCode() ^
                Italic.GetHashCode() ^
                IsAlarmState.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as HmiGraphicStateMapping);
        }

        /// <summary>
        /// The base comparison runs first. The static Equals handles an ImageSource that is null on
        /// one or both sides. The colour checks go through the getters, so "" and null match.
        /// </summary>
        public virtual bool Equals(HmiGraphicStateMapping other)
        {
            return base.Equals(other) &&
                Equals(ImageSource, other.ImageSource) && 
                ForegroundColor == other.ForegroundColor &&
                BackgroundColor == other.BackgroundColor &&
                FontFamily == other.FontFamily &&
                FontSize == other.FontSize &&
                Bold == other.Bold &&
                Italic == other.Italic &&
                IsAlarmState == other.IsAlarmState;
        }

        /// <summary>
        /// MemberwiseClone shares the immutable strings. ImageSource is cloned separately, so
        /// changing the clone's reference leaves the original's untouched.
        /// </summary>
        public override object Clone()
        {
            var clone = MemberwiseClone() as HmiGraphicStateMapping;
            clone.ImageSource = ImageSource != null ? ImageSource.Clone() as ItemReference : null;
            return clone;
        }

        /// <summary>
        /// The base fields are read first, as WriteTo writes them first. Each attribute default
        /// equals the constructor default, so attributes that WriteTo omits read back unchanged.
        /// The foreground colour lives under the attribute name "Color".
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            IsAlarmState = reader.ReadValueAsAttribute<bool>(XmlNamespace, "isAlarmState", false);
            ImageSource = reader.ReadObject<ItemReference>(XmlNamespace, "ImageSource");
            ForegroundColor = reader.ReadValueAsAttribute<string>(XmlNamespace, "Color", "#FFFFFFFF");
            BackgroundColor = reader.ReadValueAsAttribute<string>(XmlNamespace, "BackgroundColor", "#00FFFFFF");
            FontFamily = reader.ReadValueAsAttribute<string>(XmlNamespace, "FontFamily", "Open Sans");
            FontSize = reader.ReadValueAsAttribute<int>(XmlNamespace, "FontSize", 12);
            Bold = reader.ReadValueAsAttribute<bool>(XmlNamespace, "Bold", false);
            Italic = reader.ReadValueAsAttribute<bool>(XmlNamespace, "Italic", false);
            IsValueEditable = reader.ReadValueAsAttribute<bool>(XmlNamespace, "IsValueEditable", true);
            IsImageAllowed = reader.ReadValueAsAttribute<bool>(XmlNamespace, "IsImageAllowed", true);
        }

        /// <summary>
        /// Flags are written only when they differ from their read defaults. For example, Bold
        /// false and IsValueEditable true are both omitted and restored on read. Colours, font
        /// family and font size are always written.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            if (IsAlarmState)
                writer.WriteValueAsAttribute<bool>(XmlNamespace, "isAlarmState", IsAlarmState);

            if (ImageSource != null)
                writer.WriteObject(XmlNamespace, "ImageSource", ImageSource);

            writer.WriteValueAsAttribute<string>(XmlNamespace, "Color", ForegroundColor);
            writer.WriteValueAsAttribute<string>(XmlNamespace, "BackgroundColor", BackgroundColor);
            writer.WriteValueAsAttribute<string>(XmlNamespace, "FontFamily", FontFamily);
            writer.WriteValueAsAttribute<int>(XmlNamespace, "FontSize", FontSize);

            if (Bold)
                writer.WriteValueAsAttribute<bool>(XmlNamespace, "Bold", Bold);

            if (Italic)
                writer.WriteValueAsAttribute<bool>(XmlNamespace, "Italic", Italic);

            if (!IsValueEditable)
                writer.WriteValueAsAttribute<bool>(XmlNamespace, "IsValueEditable", IsValueEditable);

            if (!IsImageAllowed)
                writer.WriteValueAsAttribute<bool>(XmlNamespace, "IsImageAllowed", IsImageAllowed);
        }

        /// <summary>
        /// Publishes the private converters as delegates, so callers can plug them in wherever a
        /// state-description converter is expected.
        /// </summary>
        public static readonly StateDescriptionConverter<HmiGraphicStateMapping> DefaultGraphicStateDescriptionConverter = TryConvertStateDescription;
        public static readonly PersistentStateDescriptionConverter<HmiGraphicStateMapping> DefaultGraphicPersistentStateDescriptionConverter = TryConvertPersistentStateDescription;

        /// <summary>
        /// Overwrites the mapping's foreground from the gadget, unlike the collection version,
        /// which fills it only where it is null. The background colour is left untouched.
        /// Color.ToString yields the #AARRGGBB form that the colour string fields hold.
        /// </summary>
        public static void CopyTextFormatting(GadgetBase gadget, HmiGraphicStateMapping mapping)
        {
            if (gadget == null || mapping == null) { return; }

            mapping.ForegroundColor = GadgetProperties.ForegroundProperty.Get(gadget).ToString();
            mapping.FontFamily = GadgetProperties.FontFamilyProperty.Get(gadget);
            mapping.FontSize = GadgetProperties.FontSizeProperty.Get(gadget);
            mapping.Bold = GadgetProperties.BoldTextProperty.Get(gadget);
            mapping.Italic = GadgetProperties.ItalicTextProperty.Get(gadget);
        }

        /// <summary>
        /// Fails with a null mapping when TryGetMappingValue rejects the state's value. Otherwise
        /// it builds a Value mapping. The object initializer runs after the constructor, so a null
        /// state.Color replaces the white default, and ForegroundColor then reads null.
        /// </summary>
        private static bool TryConvertStateDescription(IStateDescription state, out HmiGraphicStateMapping mapping)
        {
            decimal mapValue;
            if ((TryGetMappingValue(state.Value, mappingValue: out mapValue) == false))
            {
                mapping = null;
                return false;
            }
            else
            {
                mapping = new HmiGraphicStateMapping
                {
                    MappingType = StateMappingType.Value,
                    Value = mapValue,
                    Text = state.Description,
                    ForegroundColor = state.Color
                };
                return true;
            }
        }

        /// <summary>
        /// Same conversion as above, for the persistent form of a state description.
        /// </summary>
        private static bool TryConvertPersistentStateDescription(PersistentStateDescription state, out HmiGraphicStateMapping mapping)
        {
            decimal mapValue;
            if ((TryGetMappingValue(state.Value, mappingValue: out mapValue) == false))
            {
                mapping = null;
                return false;
            }
            else
            {
                mapping = new HmiGraphicStateMapping
                {
                    MappingType = StateMappingType.Value,
                    Value = mapValue,
                    Text = state.Description,
                    ForegroundColor = state.Color
                };
                return true;
            }
        }

        /// <summary>
        /// Shows the state id next to the image item's name when an image is set, and falls back to
        /// the state text otherwise. The id is computed without an elementary type.
        /// </summary>
        public override string ToString()
        {
            string pattern = "{0} → '{1}'";
            string stateId = StateMappingHelper.GetStateId(this, (RALROVO.SharkPLC.Compiler.STLib.ElementaryType)null);
            string dependedItemName = ImageSource?.GetName();
            string dependedItemNameOrText = dependedItemName ?? Text;
            return SH.Format(pattern, stateId, dependedItemNameOrText);
        }
    }
}
