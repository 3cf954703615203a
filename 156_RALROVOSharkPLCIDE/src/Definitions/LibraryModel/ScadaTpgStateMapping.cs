using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    /// <summary>
    /// Represents specific state of an TPG element used in the library.
    /// </summary>
    [SerializationGuid("985A32AC-149A-4EA2-B154-95BC95C7BB8A")]
    public class ScadaTpgStateMapping : StateMapping, IEquatable<ScadaTpgStateMapping>
    {
        #region Implementation

        private string m_Color;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets user defined color code.
        /// </summary>
        public string Color
        {
            get => m_Color;
            set => m_Color = value;
        }

        #endregion

        #region RALROVO.Core.Persistence.Serialization.IWritable Members

        /// <summary>
        /// Writes this instance state to the specified writer.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // Written as an attribute in the same namespace that ReadFrom reads, so both must
            // change together or saved colours are lost on load.
            writer.WriteValueAsAttribute("http://dev.example/shark-ide-2", "color", Color);
        }

        /// <summary>
        /// Overwrites this instance with data stored with the specified reader.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // Files without the attribute load as black, matching the colour Initialize sets.
            m_Color = reader.ReadValueAsAttribute<string>("http://dev.example/shark-ide-2", "color", "#000000");
        }

        #endregion

        
        #region Methods

        public override void Initialize(decimal value, string text)
        {
            base.Initialize(value, text);
            // Initialize always resets the colour to black, discarding any colour set before the
            // call.
            m_Color = "#000000";
        }
        

        #endregion
        
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ScadaTpgStateMapping()
        {
        }

        /// <summary>
        /// Constructor for use in Graphic editor logic (the is translator StateMapping from one domain representation to another)
        /// </summary>
        public ScadaTpgStateMapping(HmiGraphicStateMapping stateMapping)
        {
            // Copies the editor state field by field, so a field added to the editor state is not
            // carried over unless it is added here too.
            MappingType = stateMapping.MappingType;
            Value = stateMapping.Value;
            AndMask = stateMapping.AndMask;
            NopMask = stateMapping.NopMask;
            Text = stateMapping.Text;
            // The editor's foreground colour becomes this state's text colour.
            Color = stateMapping.ForegroundColor;
            IsDefaultState = stateMapping.IsDefaultState;
            IsUnknownValue = stateMapping.IsUnknownValue;
        }
        

        #region System.Object Members/Overrides

        /// <summary>
        /// Calculates the hash code of the object.
        /// </summary>
        public override int GetHashCode()
        {
            // A null colour hashes like an empty string; Equals still tells them apart, which is
            // allowed, since equal objects still get equal hashes.
            return base.GetHashCode() ^ (Color ?? String.Empty).GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Exact type match is not required, so a derived instance can equal a base instance
            // when base fields and colour agree.
            if (obj is ScadaTpgStateMapping)
                return Equals(obj as ScadaTpgStateMapping);

            return false;
        }

        #endregion

        #region System.IEquatable<ScadaTpgStateMapping> Members

        /// <summary>
        /// Determines whether the specified <see cref="ScadaTpgStateMapping"/> is equal to the current <see cref="ScadaTpgStateMapping"/>.
        /// </summary>
        /// <param name="other">
        /// The System.Object to compare with the current <see cref="ScadaTpgStateMapping"/>.
        /// </param>
        /// <returns> true if the specified object is equal to the current <see cref="ScadaTpgStateMapping"/>; otherwise, false. </returns>
        public bool Equals(ScadaTpgStateMapping other)
        {
            // Colour comparison is ordinal and case-sensitive, so "#FFFFFF" and "#ffffff" are
            // different states.
            return base.Equals(other)
                && String.Equals(other.Color, Color);
        }

        #endregion
    }
}
