/*
 * Pairs one HMI link value with a color as a bar graph limit, with value equality, deep cloning of
 * the link and persistence through the reader and writer interfaces. ReadFrom and WriteTo use the
 * same namespace string and the names "Value" and "Color". Renaming either on one side stops files
 * written by the other from loading these members.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    /// <summary>
    /// Represents the Bargraph Limit definition.
    /// </summary>
    [SerializationGuid("6DFADF94-32D1-4574-9BEC-C17DA665C827")]
    public class BarGraphLimit : IRalrovoSerializable, IEquatable<BarGraphLimit>, ICloneable
    {
        private HmiLinkBase m_Value;
        private Color m_Color;

        /// <summary>
        /// Gets or sets a the value of the limit.
        /// </summary>
        public HmiLinkBase Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        /// <summary>
        /// Gets or sets a the color of the limit.
        /// </summary>
        public Color Color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Combines the link's hash, or 0 when there is no link, with the color hash by XOR.
            // This matches Equals, which compares the same two members.
            return (((object)Value)?.GetHashCode() ?? 0)
                ^ (Color.GetHashCode());
        }

        /// <inheritdoc/>
        public override bool Equals(object? obj)
        {return (obj as BarGraphLimit)?.Equals(this)
                ?? false;
        }

        /// <inheritdoc/>
        public bool Equals(BarGraphLimit? other)
        {
            if (other is null)
            {
                return false;
            }

            if(ReferenceEquals(other, this))
            {
                return true;
            }

            if(other.GetType() != other.GetType())
            {
                return false;
            }

            // object.Equals treats two null links as equal and otherwise uses the link's own
            // Equals.
            if(!object.Equals(Value, other.Value))
            {
                return false;
            }

            if (!Color.Equals(Color, other.Color))
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        public object Clone()
        {
            var clone = new BarGraphLimit();

            // The link is cloned rather than shared, so edits to the copy do not reach this
            // instance; a null link stays null.
            clone.Value = (Value?.Clone() as HmiLinkBase)!;
            clone.Color = Color;

            return clone;
        }

        /// <inheritdoc/>
        public string DefaultName => GetType().Name;
        /// <inheritdoc/>
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <inheritdoc/>
        public void ReadFrom(IReader reader)
        {
            // The as cast leaves Value null when the stored object is not an HmiLinkBase;
            // Transparent is passed as the fallback for the color.
            this.Value = reader.ReadAbstractObject("http://dev.jalmedor.eu/shark-ide-2", "Value") as HmiLinkBase;
            this.Color = reader.ReadValueAsAttribute<Color>("http://dev.jalmedor.eu/shark-ide-2", "Color", Colors.Transparent);
        }

        /// <inheritdoc/>
        public void WriteTo(IWriter writer)
        {
            // A null link is skipped rather than written, while the color is always written.
            if (Value is not null)
            {
                writer.WriteAbstractObject("http://dev.jalmedor.eu/shark-ide-2", "Value", Value);
            }
            writer.WriteValueAsAttribute<Color>("http://dev.jalmedor.eu/shark-ide-2", "Color", Color);
        }
    }
}
