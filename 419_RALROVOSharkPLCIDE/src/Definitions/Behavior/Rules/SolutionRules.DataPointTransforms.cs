using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules
{
    /// <summary>
    /// The data point type rules 340's deploy check (and 240's generated variables) call, written
    /// from those callers and the transformation code 340 generates (tmp := t.forward(in := field value),
    /// the software value is tmp; t.reverse the other way; KnownStIdentifiers: forward is field to internal).
    /// </summary>
    public static partial class SolutionRules
    {
        /// <summary>The data point's ST type (its type property's element), null when unset or unresolved.</summary>
        public static Type GetDataPointEffectiveType(Item dataPoint)
        {
            return DataPointProperties.TypeProperty.Get(dataPoint)?.Element as Type;
        }

        /// <summary>The transformation a reference names, null when it is unresolved or no transform.</summary>
        public static FunctionBlockType GetTransform(LibraryElementReference transformation)
        {
            var type = transformation?.Element as Type;
            return type != null && IsTransform(type) ? (FunctionBlockType)type : null;
        }

        /// <summary>
        /// The transformation's input (field side: the forward method's first input) and output (internal
        /// side: the forward method's return) types; null without a forward method.
        /// </summary>
        public static Tuple<Type, Type> GetTransformTypes(FunctionBlockType transform)
        {
            for (var block = transform; block != null; block = block.SuperBlock)
            {
                var forward = block.LocalMethods.FirstOrDefault(m => m.NameIdentifier.CanonicalForm.Equals(KnownStIdentifiers.FORWARD));
                if (forward?.Prototype != null)
                {
                    var input = forward.Prototype.Inputs.Select(i => forward.Prototype.Variables[i].Type).FirstOrDefault();
                    return Tuple.Create(input, forward.Prototype.ReturnType);
                }
            }
            return null;
        }
    }
}
