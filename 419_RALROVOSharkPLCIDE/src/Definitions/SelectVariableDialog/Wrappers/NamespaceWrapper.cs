/*
 * Wraps a namespace library element, held by reference, as a row in the selection dialog. It
 * exposes the element under its own NamespaceElement and NamespaceReference names and also through
 * IDialogItemWrapperWithLibraryElement, so code that handles library-element rows in general can
 * read it too. The type columns are empty and Type is null. Name, parent namespace and module come
 * from the resolved element and fall back to empty strings when it is null.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using System;
using RALROVO.SharkPLC.Compiler.STLib;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
    [System.Diagnostics.DebuggerDisplay("Namespace: {Name} ({NamespaceString})")]
    public class NamespaceWrapper : BaseChildWrapper, IDialogItemWrapperWithLibraryElement
    {
        /// <summary>
        /// The element is resolved from this reference on every read.
        /// </summary>
        private readonly LibraryElementReference m_NamespaceReference;

        /// <summary>
        ///     Ну, собственно, вот оно, то, что завернуто...
        /// </summary>
        public LibraryElement NamespaceElement =>
            m_NamespaceReference?.Element;

        /// <summary>
        ///     Ссылка на пространство имён.
        /// </summary>
        public LibraryElementReference NamespaceReference => m_NamespaceReference;

        /// <summary>
        /// Explicit implementations route the interface's Element and ElementReference to the
        /// namespace members, so callers using the interface get the same element.
        /// </summary>
        LibraryElement IDialogItemWrapperWithLibraryElement.Element => NamespaceElement;
        LibraryElementReference IDialogItemWrapperWithLibraryElement.ElementReference => m_NamespaceReference;

        /// <summary>
        ///     Название.
        /// </summary>
        public override string Name => NamespaceElement?.NameIdentifier.Value ?? string.Empty;

        /// <summary>
        ///     Имя типа.
        /// </summary>
        public override string TypeName => GT._("Namespace");

        /// <summary>
        ///     Название родительского namespace.
        /// </summary>
        public override string NamespaceString => NamespaceElement is LibraryElement le ? le.GetNamespacePlain() : string.Empty;

        /// <summary>
        /// A namespace has no type, so this column stays blank while TypeName is fixed to the
        /// translated word Namespace.
        /// </summary>
        public override string FullTypename => string.Empty;

        /// <summary>
        ///     Значение/расположение элемента
        /// </summary>
        public override string FieldType => string.Empty;

        /// <summary>
        ///     Имя модуля.
        /// </summary>
        public override string ModuleName => NamespaceElement?.GetModuleName() ?? string.Empty;

        /// <summary>
        ///     Тип, если необходимо задать тип
        /// </summary>
        public Compiler.STLib.Type Type => null;


        public NamespaceWrapper(LibraryElementReference namespaceRefer)
        {
            m_NamespaceReference = namespaceRefer;
        }
    }
}
