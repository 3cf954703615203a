/*
 * Defines reusable visibility predicates over the current menu contexts. They test for a deferred
 * reference, a code-unit document, a variable model, or a variable browser, plus a stricter test
 * for global variables. RefactorMenu combines these with & and |.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class RefactorMenuPredicates
    {
        public static readonly MenuEnumerablePredicate PredicateDeferredReference =
            PredicateSources.Contexts.Any(Extends<DeferredReference>.All);

        /// <summary>
        /// The Where filter lets contexts of other types through, but every DeferredReference must
        /// point to a Variable of kind Global. The leading PredicateDeferredReference stops All
        /// from passing when there are no deferred references at all.
        /// </summary>
        public static readonly MenuEnumerablePredicate PredicateGlobalVariable =
            PredicateDeferredReference & PredicateSources.Contexts.Where(x => x is DeferredReference).All(x => (x as DeferredReference).Element is Variable && ((((x as DeferredReference).Element as Variable).VarKind == Variable.Kind.Global)));

        public static readonly MenuEnumerablePredicate PredicateCodeUnitDocument =
            PredicateSources.Contexts.Any(Implements<ICodeUnitDocument>.All);

        public static readonly MenuEnumerablePredicate PredicateVariable =
            PredicateSources.Contexts.Any(Extends<VariableModel>.All);

        public static readonly MenuEnumerablePredicate PredicateVariableBrowser =
            PredicateSources.Contexts.Any(Extends<Views.VariableBrowser.VariableBrowser>.All);
    }
}
