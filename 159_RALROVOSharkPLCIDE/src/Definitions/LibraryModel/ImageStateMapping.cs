/*
 * Maps a decimal state value to an image reference, with a flag for the default state. Value,
 * ImageSource and IsDefaultState are the stored members that are compared, hashed and persisted.
 * Text only mirrors Value. The other IStateMapping members return constants, and their setters
 * discard input. ImageSource may be null, and each place that dereferences it checks for null
 * first.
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
    /// Represents the Image State mapping.
    /// </summary>
    [SerializationGuid("6FD27CAB-008B-4929-9D5A-CE22B42D10C5")]
    public class ImageStateMapping : IStateMapping, IRalrovoSerializable, ICloneable, IEquatable<ImageStateMapping>
    {
        private decimal m_Value;
        private bool m_IsDefaultState;

        /// <summary>
        /// A mapping can exist without an image; in that case the reference is omitted on save and
        /// ToString shows Text instead.
        /// </summary>
        private ItemReference? m_ImageSource;

        /// <inheritdoc/>
        [Browsable(false)]
        public StateMappingType MappingType
        {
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
            // Derived from Value and not settable; Value 3 yields "3".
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
        [Category(Localization.PropertyCategory_State_Maabing), DisplayName(Localization.PropertyDisplayName_StateMapping_ImageSource), Description(Localization.PropertyDescription_StateMapping_ImageSource)]
        public ItemReference? ImageSource
        {
            get => m_ImageSource;
            set => m_ImageSource = value;
        }

        /// <inheritdoc/>
        public ImageStateMapping()
        {
        }

        /// <inheritdoc/>
        public ImageStateMapping(IStateMapping stateMapping)
        {
            // ImageSource is not copied from the source mapping and stays null.
            Value = stateMapping.Value;
            IsDefaultState = stateMapping.IsDefaultState;
        }

        /// <inheritdoc/>
        public void Initialize(decimal value, string text)
        {
            // The text argument is ignored, since Text follows Value.
            Value = value;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hashCode = 0;

            hashCode ^= Value.GetHashCode();

            // XOR of the stored members, using 0 for a missing image. This matches Equals, which
            // treats two null images as equal.
            return hashCode
                ^ (ImageSource is not null ? ImageSource.GetHashCode() : 0)
                ^ IsDefaultState.GetHashCode();
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (obj is ImageStateMapping)
            {
                return Equals((ImageStateMapping)obj);
            }
            return false;
        }

        /// <inheritdoc/>
        public bool Equals(ImageStateMapping other)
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

            if (!decimal.Equals(other.Value, Value))
            {
                return false;
            }

            // object.Equals counts two null image references as equal and otherwise uses the
            // reference's own Equals.
            return object.Equals(other.ImageSource, ImageSource)
                && object.Equals(other.IsDefaultState, IsDefaultState);
        }

        /// <inheritdoc/>
        public virtual object Clone()
        {
            // Shallow copy: the clone and this mapping refer to one ItemReference object.
            return this.MemberwiseClone();
        }

        public string DefaultName => GetType().Name;
        Guid IRalrovoSerializable.TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            this.Value = reader.ReadValueAsAttribute<decimal>("http://dev.jalmedor.eu/shark-ide-2", "value", decimal.Zero);

            // Read with ReadObject rather than as an attribute, matching the WriteObject call in
            // WriteTo. The surrounding attributes pass zero and false as fallbacks.
            this.ImageSource = reader.ReadObject<SolutionModel.ItemReference>("http://dev.jalmedor.eu/shark-ide-2", "ImageSource");
            
            this.IsDefaultState = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/shark-ide-2", "isDefaultState", false);
        }
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "value", this.Value);

            // A null ImageSource is not written at all.
            if (this.ImageSource is not null)
                writer.WriteObject("http://dev.jalmedor.eu/shark-ide-2", "ImageSource", this.ImageSource);

            // The trailing false matches the fallback ReadFrom uses for isDefaultState.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "isDefaultState", this.IsDefaultState, false);
        }
        /// <inheritdoc/>
        public override string ToString()
        {
            // Shows the image item's name when an image is set and otherwise Text, which is Value
            // as a string. For example, Value 4 with no image renders as the state id followed by
            // '4' (ImageSource).
            return SH.Format("{0} → '{1}' (ImageSource)", StateMappingHelper.GetStateId(this, (RALROVO.SharkPLC.Compiler.STLib.ElementaryType)null), ImageSource is not null ? ImageSource.GetName() : Text);
        }
    }
}
