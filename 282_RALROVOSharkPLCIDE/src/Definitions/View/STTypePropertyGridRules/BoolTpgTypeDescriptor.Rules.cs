using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules
{
    /// <summary>
    /// The rules part of this (partial) descriptor never came; its rules are those of the
    /// Definitions.StTypeDescriptors descriptor of the same TPG block (the same editor, the same
    /// selected value and default states), which its dialog rules reuse.
    /// </summary>
    public partial class BoolTpgTypeDescriptor
    {
        public SimplePropertyGridRules CreateRules(Type type, PropertyDefinitionBase p)
        {
            return new StTypeDescriptors.BoolTpgTypeDescriptor().CreateRules(type, p);
        }

        public SimplePropertyGridRules CreateStRules(Type type, PropertyDefinitionBase p)
        {
            return new StTypeDescriptors.BoolTpgTypeDescriptor().CreateStRules(type, p);
        }
    }
}
