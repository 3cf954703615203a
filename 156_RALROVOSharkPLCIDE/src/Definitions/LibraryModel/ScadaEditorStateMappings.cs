/*
 * Holds editor state mappings whose kind is always fixed to mask, and can copy itself or convert
 * into the SCADA runtime mapping type.
 */
using System.Linq;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SharkPLC.IDE.Managers.LibraryBrowser.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    public class ScadaEditorStateMappings : StateMappings<ScadaEditorStateMapping>
    {
        public ScadaEditorStateMappings(System.Collections.Generic.IEnumerable<ScadaEditorStateMapping> mappings)
            : base(StateMappingType.Mask, mappings)
        {
        }

        public ScadaEditorStateMappings(params ScadaEditorStateMapping[] mappings)
            : this(mappings.AsEnumerable())
        {
        }

        public override object Clone()
        {
            // The new set is built from each mapping's own Clone result rather than from the same
            // mapping objects.
            return new ScadaEditorStateMappings(this.Select(m => m.Clone()).Cast<ScadaEditorStateMapping>());
        }

        public RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.StateMappings ToScadaStateMappings()
        {
            // The array keeps the mappings in the order this set enumerates them.
            return new RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.StateMappings
            {
                Mappings = this.Select(m => m.ToScadaStateMapping()).ToArray()
            };
        }
    }
}
