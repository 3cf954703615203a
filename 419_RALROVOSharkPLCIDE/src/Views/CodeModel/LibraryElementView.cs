/*
 * Specialises the deferred reference view for library element references, adding a user-defined
 * name, display name, namespace and variable type name. LibraryElementView is the sealed,
 * selectable variant and adds nothing beyond the base. Type reads the type of a Variable element,
 * preferring the variable registered under the reference's own module when the element reports a
 * different module.
 */
using System.Linq;

using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.Compiler.STLib;

using RALROVO.Core.Extensions;


using LibraryElementRef = RALROVO.SharkPLC.IDE.Definitions.CodeModel.LibraryElementReference;

using RALROVO.Core.Collections;
using System;

namespace RALROVO.SharkPLC.IDE.Views.CodeModel
{
    public sealed class LibraryElementView: LibraryElementViewBase, ISelectable
    {
        public LibraryElementView(LibraryElementRef o) : base(o)
        {
        }
    }

    public class LibraryElementViewBase : DeferredReferenceView<LibraryElementRef>
    {
        public override string Name => WrappedItem.GetUserDefinedName();

        /// <summary>
        /// Null-conditional access gives null when there is no wrapped item or no element.
        /// </summary>
        public string DisplayName => WrappedItem?.Element?.GetDisplayName();

        /// <summary>(369's library element selector column): the element's namespace.</summary>
        public string Namespace => WrappedItem.GetNamespacePlain();

        public string Type
        {
            get
            {
                var v = WrappedItem.Element as Variable;
                if (v != null)
                {
                    var moduleName = WrappedItem.ModuleName;
                    // When the reference's module differs from the variable's own module, the
                    // current variable manager is searched for a VariableModel in the reference's
                    // module whose escaped full name matches, ignoring case.
                    if (moduleName != v.GetModuleName())
                    {
                        var fne = WrappedItem.FullNameEscaped;

                        var x = VariableManager.Current.Children.OfType<VariableModel>()
                            .Where(@var => @var.ModuleName == moduleName &&
                                           fne.Equals(@var.VariableFullNameEscaped,
                                               StringComparison.InvariantCultureIgnoreCase))
                            .FirstOrDefault();

                        // A match replaces v only if its Variable is itself a Variable; otherwise
                        // v becomes null, hence the recheck below.
                        if (x != null)
                            v = x.Variable as Variable;
                    }

                    if (v != null)
                        return v.Type.NameIdentifier.Value;
                }

                // Any element that is not a Variable has no type name here.
                return null;
            }
        }



        public LibraryElementViewBase(LibraryElementRef libraryElementReference) : base(libraryElementReference)
        {
        }
    }
}
