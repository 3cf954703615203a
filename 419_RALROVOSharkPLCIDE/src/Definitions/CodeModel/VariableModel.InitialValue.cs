using System.Linq;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    public sealed partial class VariableModel
    {
        /// <summary>
        /// (written from its callers: 283's instance-initial-value view and its Make Initial Value, 262's
        /// HMI gadgets): the initial value this instance starts with, as ST initializer text: its root variable's
        /// initializer over its type's default, followed down the model's path (a structure or function block
        /// member by name, an array element by its position; a segment or base-class layer stands for the value of
        /// its parent). Null where the root is no variable or the path leaves the value.
        /// </summary>
        public string GetInstanceInitialValue()
        {
            var root = VariableModelParentOrSelf;
            if (root.Variable == null)
                return null;

            InitialValue value = new InitialValueResolver().GetInitialValue(root.Variable);
            var path = GetParentsAndSelf(this).ToArray();
            for (int i = 1; i < path.Length && value != null; i++)
            {
                if (path[i].Role is FieldRole field)
                    value = (value as StructInitialvalue)?.Values.FirstOrDefault(x => Equals(x.FieldName, field.Variable?.NameIdentifier)).Value;
                else if (path[i].Role is ArrayElementRole element)
                    value = (value as ArrayInitialvalue)?.GetPlainEnumerator().ElementAtOrDefault(element.Index);
            }
            return value?.ToString();
        }
    }
}
