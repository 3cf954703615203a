/*
 * Defines one colored segment of a gauge bounded by two HMI links, From and To, with value
 * equality, deep cloning of both links and persistence through the reader and writer interfaces.
 * The three members are compared, hashed, cloned and saved independently. The names "From", "To"
 * and "Color" must match between ReadFrom and WriteTo.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    /// <summary>
    /// Represents the Gauge Segment definition.
    /// </summary>
    [SerializationGuid("9943E322-D694-477E-9510-C553C518962E")]
    public class GaugeSegment : IRalrovoSerializable, IEquatable<GaugeSegment>, ICloneable
    {
        private HmiLinkBase m_From;
        private HmiLinkBase m_To;
        private Color m_Color;

        /// <summary>
        /// Gets or sets a the value of the limit.
        /// </summary>
        public HmiLinkBase From
        {
            get { return m_From; }
            set { m_From = value; }
        }

        /// <summary>
        /// Gets or sets a the value of the limit.
        /// </summary>
        public HmiLinkBase To
        {
            get { return m_To; }
            set { m_To = value; }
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
            // XOR of the two link hashes and the color hash, using 0 for a missing link. Because
            // XOR is symmetric, swapping From and To gives the same hash. Equal From and To hashes
            // cancel each other and leave only the color hash. Equals still tells such segments
            // apart.
            return (((object)From)?.GetHashCode() ?? 0)
                ^ (((object)To)?.GetHashCode() ?? 0)
                ^ (Color.GetHashCode());
        }

        /// <inheritdoc/>
        public override bool Equals(object? obj)
        {
            // Delegates to the typed Equals with the argument as receiver; a null or
            // non-GaugeSegment argument yields false.
            return (obj as GaugeSegment)?.Equals(this)
                ?? false;
        }

        /// <inheritdoc/>
        public bool Equals(GaugeSegment? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            if (other.GetType() != other.GetType())
            {
                return false;
            }

            // object.Equals treats two null links as equal and otherwise uses the link's own
            // Equals.
            if (!object.Equals(From, other.From))
            {
                return false;
            }
            if (!object.Equals(To, other.To))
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
            var clone = new GaugeSegment();

            // Each link is cloned so the copy owns its own link objects; null links stay null.
            clone.From = (From?.Clone() as HmiLinkBase)!;
            clone.To = (To?.Clone() as HmiLinkBase)!;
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
            // A stored object that is not an HmiLinkBase leaves that bound null through the as
            // cast; Transparent is passed as the color fallback.
            this.From = reader.ReadAbstractObject("http://dev.jalmedor.eu/shark-ide-2", "From") as HmiLinkBase;
            this.To = reader.ReadAbstractObject("http://dev.jalmedor.eu/shark-ide-2", "To") as HmiLinkBase;
            this.Color = reader.ReadValueAsAttribute<Color>("http://dev.jalmedor.eu/shark-ide-2", "Color", Colors.Transparent);
        }

        /// <inheritdoc/>
        public void WriteTo(IWriter writer)
        {
            // Null bounds are skipped on write, while the color is always written.
            if (From is not null)
            {
                writer.WriteAbstractObject("http://dev.jalmedor.eu/shark-ide-2", "From", From);
            }

            if (To is not null)
            {
                writer.WriteAbstractObject("http://dev.jalmedor.eu/shark-ide-2", "To", To);
            }

            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "Color", Color);
        }
    }
}
