/*
 * Maps a decimal state value to an icon id, with a flag for the default state. Value, IconId and
 * IsDefaultState are the only stored members, and they alone are compared, hashed, cloned and
 * persisted. Text is derived from Value. The remaining IStateMapping members return constants, and
 * their setters discard input.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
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
    /// Represents the Icon State mapping.
    /// </summary>
    [SerializationGuid("BC429DA3-FB94-4997-B370-C4FFC0EAFB9D")]
    public class IconIdStateMapping : IStateMapping, IRalrovoSerializable, ICloneable, IEquatable<IconIdStateMapping>
    {
        private decimal m_Value;
        private bool m_IsDefaultState;

        private uint m_IconId;

        /// <inheritdoc/>
        [Browsable(false)]
        public StateMappingType MappingType
        {
            // Always StateMappingType.Value; assignments are ignored.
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
        public string Text
        {
            // Text is derived from Value and cannot be set. For example, Value 2.50 yields "2.50"
            // under a culture that uses a dot separator, since a decimal keeps its scale when
            // formatted.
            get => Value.ToString();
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
        [Category(Localization.PropertyCategory_State_Maabing), DisplayName(Localization.PropertyDisplayName_StateMapping_IconId), Description(Localization.PropertyDescription_StateMapping_IconId)]
        public uint IconId
        {
            get => m_IconId;
            set => m_IconId = value;
        }

        /// <inheritdoc/>
        public IconIdStateMapping()
        {
        }

        /// <inheritdoc/>
        public IconIdStateMapping(IStateMapping stateMapping)
        {
            // Text is not copied because it is derived from Value; IconId stays at its default of
            // 0.
            Value = stateMapping.Value;
            IsDefaultState = stateMapping.IsDefaultState;
        }

        /// <inheritdoc/>
        public void Initialize(decimal value, string text)
        {
            // The text argument is ignored, since Text is always computed from Value.
            Value = value;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hashCode = 0;

            hashCode ^= Value.GetHashCode();

            // XOR of the three stored members, consistent with Equals. Equal decimals hash alike,
            // so 1.0 and 1.00 give the same hash, matching their numeric equality.
            return hashCode
                ^ IconId.GetHashCode()
                ^ IsDefaultState.GetHashCode();
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (obj is IconIdStateMapping)
            {
                return Equals((IconIdStateMapping)obj);
            }
            return false;
        }

        /// <inheritdoc/>
        public bool Equals(IconIdStateMapping other)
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

            // decimal.Equals compares numerically, so a stored 1.0 equals 1.00.
            if (!decimal.Equals(other.Value, Value))
            {
                return false;
            }

            return object.Equals(other.IconId, IconId)
                && object.Equals(other.IsDefaultState, IsDefaultState);
        }

        /// <inheritdoc/>
        public virtual object Clone()
        {
            // A shallow copy is complete here because every field is a value type.
            return this.MemberwiseClone();
        }

        public string DefaultName => GetType().Name;
        Guid IRalrovoSerializable.TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            // Each read passes a fallback: 0 for value and iconId, false for isDefaultState. The
            // attribute names must match those written in WriteTo.
            this.Value = reader.ReadValueAsAttribute<decimal>("http://dev.jalmedor.eu/shark-ide-2", "value", decimal.Zero);
            this.IconId = reader.ReadValueAsAttribute<uint>("http://dev.jalmedor.eu/shark-ide-2", "iconId", 0);
            this.IsDefaultState = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/shark-ide-2", "isDefaultState", false);
        }
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "value", this.Value);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "iconId", this.IconId);

            // The trailing false matches the fallback ReadFrom uses for isDefaultState.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "isDefaultState", this.IsDefaultState, false);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Formats the state id from StateMappingHelper followed by the icon id; an icon id of
            // 12 renders as '12' (IconId) after the id.
            return SH.Format("{0} → '{1}' (IconId)", StateMappingHelper.GetStateId(this, (RALROVO.SharkPLC.Compiler.STLib.ElementaryType)null), IconId);
        }
    }
}
