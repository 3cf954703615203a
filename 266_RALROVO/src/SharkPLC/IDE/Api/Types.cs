/*
 * Lists the type library elements held by the current type manager as TypeDescription values,
 * optionally narrowed by a caller-supplied predicate. Both the walk over the types and each
 * predicate call run inside a callback sent to the UI context, and the collected list is returned
 * afterwards.
 */
using System.Collections.Generic;
using System.Globalization;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Api
{
    public struct TypeDescription
    {
        public LibraryElement Type;

        public Compiler.Utilities.IIdentifier Name => Type.FullNameIdentifier;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}", Name.OptEscapedValue);
        }
    }

    public class Types : SolutionManagerService
    {
        internal Types(SolutionManager parentManager)
            : base(parentManager)
        {

        }

        public IEnumerable<TypeDescription> Get(System.Predicate<LibraryElement> filter)
        {
            var result = new List<TypeDescription>();

            GlobalContext.UIContext.Send((state) =>
            {
                foreach (var typeModel in IDE.Definitions.CodeModel.Service.TypeManager.Current.Types)
                {
                    // A null filter lets every type through; otherwise the predicate decides for
                    // each element.
                    if ((filter == null) || filter(typeModel))
                    {
                        result.Add(new TypeDescription() { Type = typeModel });
                    }
                }
            }, null);

            return result;
        }
    }
}
