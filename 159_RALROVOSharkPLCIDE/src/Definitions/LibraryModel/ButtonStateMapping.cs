/*
 * Describes one button state in a state mapping table: a decimal state value, whether it is the
 * default state, and what the button shows. ButtonType chooses what the button shows: an icon id,
 * an image reference or a text. GetHashCode, Equals, ReadFrom, WriteTo and ToString each look only
 * at the content field that matches the current type. Values left in the other two fields are
 * ignored and not persisted. The mask, unknown-value and mapping-type members of IStateMapping
 * return constants, and their setters discard input.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.ComponentModel;
using System.Drawing;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    /// <summary>
    /// Represents the Button State mapping.
    /// </summary>
    [SerializationGuid("{AEF23C64-A385-403E-8F48-FCF5A3C88FF4}")]
    public class ButtonStateMapping : IStateMapping, IRalrovoSerializable, ICloneable, IEquatable<ButtonStateMapping>
    {
        private decimal m_Value;
        private bool m_IsDefaultState;

        /// <summary>
        /// Only the content field selected by this value (m_IconId, m_ImageSource or m_Text) takes
        /// part in comparison and persistence.
        /// </summary>
        private HmiGraphicEditor.MK.ButtonType m_ButtonType;
        private uint m_IconId;
        private ItemReference? m_ImageSource;
        private string m_Text;

        /// <inheritdoc/>
        [Browsable(false)]
        public StateMappingType MappingType
        {
            // Always reports StateMappingType.Value; the empty setter lets the property be
            // assigned without effect.
            get => StateMappingType.Value;
            set { }
        }
        /// <inheritdoc/>
        [Category(Localization.PropertyCategory_State_Maabing), DisplayName(Localization.PropertyDisplayName_StateMapping_Value), Description(Localization.PropertyDescription_StateMapping_Value)]
        public decimal Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
        /// <inheritdoc/>
        [Browsable(false)]
        public ulong AndMask
        {
            // Masks are fixed at 0 here and assignments are dropped.
            get => 0;
            set { }
        }
        /// <inheritdoc/>
        [Browsable(false)]
        public ulong NopMask
        {
            get => 0;
            set { }
        }
        /// <inheritdoc/>
        [Browsable(false)]
        public bool IsUnknownValue
        {
            get => false;
            set { }
        }
        /// <inheritdoc/>
        [Category(Localization.PropertyCategory_State_Maabing), DisplayName(Localization.PropertyDisplayName_StateMapping_IsDefaultState), Description(Localization.PropertyDescription_StateMapping_IsDefaultState)]
        public bool IsDefaultState
        {
            get { return m_IsDefaultState; }
            set { m_IsDefaultState = value; }
        }

        /// <summary>
        /// Switching the type does not clear the other content fields; they simply stop being
        /// compared, hashed and saved.
        /// </summary>
        [Category(Localization.PropertyCategory_State_Maabing), DisplayName(Localization.PropertyDisplayName_StateMapping_ButtonType), Description(Localization.PropertyDescription_StateMapping_ButtonType)]
        public HmiGraphicEditor.MK.ButtonType ButtonType
        {
            get => m_ButtonType;
            set => m_ButtonType = value;
        }

        [Category(Localization.PropertyCategory_State_Maabing), DisplayName(Localization.PropertyDisplayName_StateMapping_IconId), Description(Localization.PropertyDescription_StateMapping_IconId)]
        public uint IconId
        {
            get => m_IconId;
            set => m_IconId = value;
        }

        [Category(Localization.PropertyCategory_State_Maabing), DisplayName(Localization.PropertyDisplayName_StateMapping_ImageSource), Description(Localization.PropertyDescription_StateMapping_ImageSource)]
        public ItemReference? ImageSource
        {
            get => m_ImageSource;
            set => m_ImageSource = value;
        }

        /// <inheritdoc/>
        [Category(Localization.PropertyCategory_State_Maabing), DisplayName(Localization.PropertyDisplayName_StateMapping_Text), Description(Localization.PropertyDescription_StateMapping_Text)]
        public string Text
        {
            get => m_Text;
            set => m_Text = value;
        }

        /// <inheritdoc/>
        public ButtonStateMapping()
        {
        }

        /// <inheritdoc/>
        public ButtonStateMapping(IStateMapping stateMapping)
        {
            // Copies only the members shared by all IStateMapping types; ButtonType, IconId and
            // ImageSource keep their field defaults.
            Value = stateMapping.Value;
            Text = stateMapping.Text;
            IsDefaultState = stateMapping.IsDefaultState;
        }

        /// <inheritdoc/>
        public void Initialize(decimal value, string text)
        {
            Value = value;
            Text = text;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hashCode = 0;

            hashCode ^= Value.GetHashCode();

            int tmpHash = 0;

            // Mixes in only the hash of the content field for the active button type, mirroring
            // Equals; a ButtonType outside the three cases leaves tmpHash at 0. For example, two
            // Text buttons with equal Value, Text and default flag get the same hash even if their
            // IconId fields differ.
            switch (ButtonType)
            {
                case HmiGraphicEditor.MK.ButtonType.Icon:
                    tmpHash = IconId.GetHashCode();
                    break;
                case HmiGraphicEditor.MK.ButtonType.Image:
                    tmpHash = ImageSource is null ? 0 : ImageSource.GetHashCode();
                    break;
                case HmiGraphicEditor.MK.ButtonType.Text:
                    // A null text hashes like an empty string here.
                    tmpHash = (Text ?? string.Empty).GetHashCode();
                    break;
            }

            // tmpHash.GetHashCode() on an int returns the int itself, so this is a plain XOR of
            // four values.
            return hashCode
                ^ ButtonType.GetHashCode()
                ^ tmpHash.GetHashCode()
                ^ IsDefaultState.GetHashCode();
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (obj is ButtonStateMapping)
            {
                return Equals((ButtonStateMapping)obj);
            }
            return false;
        }

        /// <inheritdoc/>
        public bool Equals(ButtonStateMapping other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            // decimal.Equals compares numerically, so 1.0 and 1.00 count as the same state value.
            if (!decimal.Equals(other.Value, Value))
            {
                return false;
            }

            if (!object.Equals(ButtonType, other.ButtonType))
            {
                return false;
            }

            // Compares only the content field for the shared ButtonType; for a type outside the
            // three cases no content is compared at all.
            switch (ButtonType)
            {
                case HmiGraphicEditor.MK.ButtonType.Icon:
                    if (!object.Equals(other.IconId, IconId))
                    {
                        return false;
                    }
                    break;
                case HmiGraphicEditor.MK.ButtonType.Image:
                    if (!object.Equals(ImageSource, other.ImageSource))
                    {
                        return false;
                    }
                    break;
                case HmiGraphicEditor.MK.ButtonType.Text:
                    if (!string.Equals(Text, other.Text))
                    {
                        return false;
                    }
                    break;
            }

            return object.Equals(other.IsDefaultState, IsDefaultState);
        }

        /// <inheritdoc/>
        public virtual object Clone()
        {
            // MemberwiseClone makes a shallow copy: the clone shares the same ImageSource
            // reference and Text string instance.
            return this.MemberwiseClone();
        }

        public string DefaultName => GetType().Name;
        Guid IRalrovoSerializable.TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            this.Value = reader.ReadValueAsAttribute<decimal>("http://dev.jalmedor.eu/shark-ide-2", "value", decimal.Zero);

            // The button type is read before the switch because it decides which content attribute
            // is read next. Icon is passed as the fallback value.
            this.ButtonType = reader.ReadValueAsAttribute<HmiGraphicEditor.MK.ButtonType>("http://dev.jalmedor.eu/shark-ide-2", "buttonType", HmiGraphicEditor.MK.ButtonType.Icon);

            switch (ButtonType)
            {
                case HmiGraphicEditor.MK.ButtonType.Icon:

                    this.IconId = reader.ReadValueAsAttribute<uint>("http://dev.jalmedor.eu/shark-ide-2", "iconId", 0);

                    break;
                case HmiGraphicEditor.MK.ButtonType.Image:

                    // The image reference is read with ReadObject rather than as an attribute,
                    // matching the WriteObject call in WriteTo.
                    this.ImageSource = reader.ReadObject<SolutionModel.ItemReference>("http://dev.jalmedor.eu/shark-ide-2", "ImageSource");

                    break;
                case HmiGraphicEditor.MK.ButtonType.Text:

                    this.Text = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "text", string.Empty);
                    break;
            }

            // isDefaultState is read after the content for every button type, in the same order
            // WriteTo uses.
            this.IsDefaultState = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/shark-ide-2", "isDefaultState", false);
        }
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "value", this.Value);

            // buttonType must be written so that ReadFrom can take the same switch branch when
            // loading.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "buttonType", this.ButtonType);

            switch (ButtonType)
            {
                case HmiGraphicEditor.MK.ButtonType.Icon:
                    writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "iconId", this.IconId);

                    break;
                case HmiGraphicEditor.MK.ButtonType.Image:
                    // A null image reference is left out of the output.
                    if (this.ImageSource is not null)
                        writer.WriteObject("http://dev.jalmedor.eu/shark-ide-2", "ImageSource", this.ImageSource);
                    break;
                case HmiGraphicEditor.MK.ButtonType.Text:

                    writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "text", this.Text);
                    break;
            }

            // The trailing false matches the fallback ReadFrom uses for isDefaultState.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "isDefaultState", this.IsDefaultState, false);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Icon and Image have their own formats; Text and any other type fall through to the
            // text format below. An Image button without an image shows its Text instead. For
            // example, an Icon state with IconId 7 renders as its state id followed by '7'
            // (IconId).
            switch (ButtonType)
            {
                case HmiGraphicEditor.MK.ButtonType.Icon:
                    return SH.Format("{0} → '{1}' (IconId)", StateMappingHelper.GetStateId(this, (RALROVO.SharkPLC.Compiler.STLib.ElementaryType)null), IconId);
                case HmiGraphicEditor.MK.ButtonType.Image:
                    return SH.Format("{0} → '{1}' (ImageSource)", StateMappingHelper.GetStateId(this, (RALROVO.SharkPLC.Compiler.STLib.ElementaryType)null), ImageSource is not null ? ImageSource.GetName() : Text);
            }

            return SH.Format("{0} → '{1}' (Text)", StateMappingHelper.GetStateId(this, (RALROVO.SharkPLC.Compiler.STLib.ElementaryType)null), Text);
        }
    }
}
