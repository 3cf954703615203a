using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    /// <summary>
    /// Picks a switch state from the text of the referenced resource by way of the text-to-state
    /// mappings.
    /// </summary>
    [SerializationGuid("ADFE531A-C9E5-4A74-AF2E-B3D8CD3A822D")]
    public class TextEvaluator : ResourceReferencingEvaluator
    {
        List<TextToStateMapping> m_StateMappings;

        #region ctor
        /// <summary> 
        ///     Initializes a new instance of the <see cref="TextEvaluator"/> class.</summary>
        public TextEvaluator()
        {
        }  
        #endregion

        #region fields
        /// <summary> Gets the state mappings.</summary>
        /// <value> The state mappings.</value>
        public IEnumerable<TextToStateMapping> StateMappings
        {
            // This list is null until AddMapping is called or a list is read; an empty sequence
            // is returned meanwhile.
            get { return m_StateMappings != null ? m_StateMappings.AsEnumerable() : Enumerable.Empty<TextToStateMapping>(); }
        }
        #endregion

        #region Methods

        /// <summary> 
        ///     Adds the mapping.</summary>
        /// <param name="mapping">The mapping.</param>
        public void AddMapping(TextToStateMapping mapping)
        {
            if (m_StateMappings == null)
                m_StateMappings = new List<TextToStateMapping>(1);

            m_StateMappings.Add(mapping);
        } 
        #endregion

        #region Serialization

        public override string DefaultName
        {
            get { return "textEval"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // The list is read with the item name "m" given explicitly, which matches the
            // DefaultName of the mapping.
            m_StateMappings = (List<TextToStateMapping>)reader.ReadListOfObjects<TextToStateMapping>("http://dev.jalmedor.eu/scada/schemas", "map", "m");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            // An empty list is not written, so it reads back however the reader treats a missing
            // "map".
            if (m_StateMappings != null && m_StateMappings.Count > 0)
                writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/schemas", "map", "m", m_StateMappings);
        }

        #endregion
    }
}
