using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    /// <summary>
    /// Maps value of calculation to state text
    /// </summary>
    public interface IStateMapping : IRalrovoSerializable, System.ICloneable
    {
        /// <summary>
        /// Type of this mapping
        /// </summary>
        StateMappingType MappingType { get; set; }

        /// <summary>
        /// Value mapped to the text
        /// </summary>
        decimal Value { get; set; }

        /// <summary>
        /// And mask value (valid for mask mapping only)
        /// </summary>
        ulong AndMask { get; set; }

        /// <summary>
        /// Nop mask value (valid for mask ampping only)
        /// </summary>
        ulong NopMask { get; set; }

        /// <summary>
        /// State text
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// Determines if the mapping sets Default state (true) or Mixed state (false)
        /// </summary>
        bool IsDefaultState { get; set; }

        /// <summary>
        /// The and mask marks the bits that must be one and the nop mask the bits that may be
        /// either value. The mask editor produces no bit set in both masks.
        /// </summary>
        bool IsUnknownValue { get; set; }

        /// <summary>
        /// Initializes Value type mapping
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="text">Text</param>
        void Initialize(decimal value, string text);

        /// <summary>
        /// Redeclared so that implementations must supply their own equality for state mappings.
        /// </summary>
        bool Equals(object obj);
    }
}
