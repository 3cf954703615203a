/*
 * Wraps a compiler library element, held through a reference, as a row in the selection dialog,
 * and serves as the base for the array-item and function-block wrappers. Each property resolves
 * Element from the reference on every read and derives the columns from it. Names and namespace
 * come from the element, type names from the virtual Type, and the kind label from the variable's
 * VarKind. When the reference or its element is null, the name and module columns fall back to
 * empty strings.
 */
using System;
using System.Windows;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
    [System.Diagnostics.DebuggerDisplay("LibraryElement: {Name} ({NamespaceString})")]
    public class LibraryElementWrapper : BaseChildWrapper, IDialogItemWrapperWithLibraryElement
    {
        /// <summary>
        /// Only the reference is stored; the element is looked up from it each time Element is
        /// read.
        /// </summary>
        private readonly LibraryElementReference m_LibraryElementReference;

        /// <summary>
        ///     Ну, собственно, вот оно, то, что завернуто...
        /// </summary>
        public LibraryElement Element => m_LibraryElementReference?.Element;

        /// <summary>
        ///     Ссылка на элемент библиотеки.
        /// </summary>
        public LibraryElementReference ElementReference => m_LibraryElementReference;

        /// <summary>
        /// Converts the element to a reference first, so both constructors end up storing a
        /// reference.
        /// </summary>
        public LibraryElementWrapper(LibraryElement element):this ((element.GetRef())){
        }

        public LibraryElementWrapper(LibraryElementReference libElRefer)
        {
            m_LibraryElementReference =libElRefer;
        }


        /// <summary>
        ///     Название.
        /// </summary>
        public override string Name => Element?.NameIdentifier.Value ?? string.Empty;

        /// <summary>
        ///     Имя типа.
        /// </summary>
        public override string TypeName
        {
            get {
                // A type that is itself a library element supplies its name. Failing that, a
                // function block element names itself, which gives a function-block row its type
                // column; anything else gives an empty string.
                if (Type is LibraryElement le)
                    return le.NameIdentifier.Value;
                if (Element is FunctionBlockType fb)
                    return fb.NameIdentifier.Value;
                return string.Empty;
            }
        }
        /// <summary>
        ///     Название родительского namespace.
        /// </summary>
        public override string NamespaceString => Element is LibraryElement le ? le.GetNamespacePlain() : string.Empty;

        /// <summary>
        /// Unlike TypeName there is no function-block fallback, so a function-block row has an
        /// empty full type name.
        /// </summary>
        public override string FullTypename => Type is LibraryElement le?le.GetFullNamePlain():string.Empty; 

        /// <summary>
        /// Virtual so derived wrappers can report a different type; for an element that is not a
        /// variable this is null.
        /// </summary>
        public virtual RALROVO.SharkPLC.Compiler.STLib.Type Type => (Element as Variable)?.Type; 

        /// <summary>
        ///     Значение/расположение элемента
        /// </summary>
        public override string FieldType => (Element as Variable) is Variable variable ? GetKindString(variable.VarKind) : string.Empty;

        /// <summary>
        /// Maps a variable kind to a translated label; Invalid gives an empty string and any
        /// unlisted value shows as "?" followed by the enum name.
        /// </summary>
        private static string GetKindString(RALROVO.SharkPLC.Compiler.STLib.Variable.Kind kind)
        {
            switch (kind) {
                    case Compiler.STLib.Variable.Kind.In:
                        return GT._("Input");
                    case Compiler.STLib.Variable.Kind.InOut:
                        return GT._("Input/Output");
                    case Compiler.STLib.Variable.Kind.Local:
                        return GT._("Local");
                    case Compiler.STLib.Variable.Kind.Out:
                        return GT._("Output");
                    case Compiler.STLib.Variable.Kind.Temporary:
                        return GT._("Temporary");
                    case Compiler.STLib.Variable.Kind.Global:
                        return GT._("Global");
                    case Compiler.STLib.Variable.Kind.Invalid:
                        return string.Empty;
                    default:
                        return "?" + kind.ToString();
                }
            
        }

        /// <summary>
        ///     Имя модуля.
        /// </summary>
        public override string ModuleName => Element?.GetModuleName() ?? string.Empty;
    }
}
