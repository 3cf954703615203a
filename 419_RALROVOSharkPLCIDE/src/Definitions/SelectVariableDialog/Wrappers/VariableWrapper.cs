/*
 * Wraps a variable for the selection dialog from two sources given at construction, a
 * VariableModel and a library element. The model supplies the name, type and module columns. The
 * namespace and the kind label come from the library element when it is a Variable. Type casts the
 * model's type to a compiler type and is the source of FullTypename. Both sources are held
 * directly rather than by reference, and the references returned are built on demand through
 * GetRefSafe.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using System;
using RALROVO.SharkPLC.Compiler.STLib;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
    [System.Diagnostics.DebuggerDisplay("Variable: {Name} ({NamespaceString})")]
    public class VariableWrapper : BaseChildWrapper, IDialogItemWrapperWithLibraryElement, IDialogItemWrapperWithVariableModel
    {
        /// <summary>
        /// Held directly, unlike the library wrappers that store only a reference.
        /// </summary>
        private readonly LibraryElement m_LibraryElement;
        /// <summary>
        /// Модель переменной.
        /// </summary>
        public VariableModel Model => m_VariableModel;
        /// <summary>
        /// Source of the name, the type and the module; Name prefers the model's FieldName over the
        /// variable's own name.
        /// </summary>
        private readonly VariableModel m_VariableModel;

        /// <summary>
        ///     Ну, собственно, вот оно, то, что завернуто...
        /// </summary>
        public LibraryElement Element => m_LibraryElement;

        /// <summary>
        /// Ссылка на модель переменной.
        /// </summary>
        public VariableModelReference ModelReference => m_VariableModel.GetRefSafe();
        /// <summary>
        /// Built on each read rather than stored.
        /// </summary>
        public LibraryElementReference ElementReference => m_LibraryElement.GetRefSafe();

        /// <summary>
        ///     Название.
        /// </summary>
        public override string Name => m_VariableModel != null ? (m_VariableModel.FieldName ?? m_VariableModel.Variable.NameIdentifier.Value) : string.Empty;

        /// <summary>
        ///     Имя типа.
        /// </summary>
        public override string TypeName => m_VariableModel != null ? m_VariableModel.Type.NameIdentifier.Value : string.Empty;

        /// <summary>
        ///     Название родительского namespace.
        /// </summary>
        public override string NamespaceString => Element is LibraryElement le ? le.GetNamespacePlain() : string.Empty;

        
        /// <summary>
        /// Joins the parts of the type's full name identifier with dots, so parts Lib and TON give
        /// "Lib.TON"; if the model's type is not a compiler Type the column is empty.
        /// </summary>
        public override string FullTypename => Type is RALROVO.SharkPLC.Compiler.STLib.Type t ? string.Join(".",t.FullNameIdentifier.Value) : string. Empty;

        /// <summary>
        ///     Значение/расположение элемента
        /// </summary>
        public override string FieldType => (Element as Variable) is Variable variable ? GetKindString(variable.VarKind) : string.Empty;

        /// <summary>
        /// Same mapping as in LibraryElementWrapper: Invalid gives an empty string and an unlisted
        /// kind shows as "?" plus its enum name.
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
        public override string ModuleName => Model.ModuleName;

        /// <summary>
        /// Тип, если необходимо задать тип
        /// </summary>
        public RALROVO.SharkPLC.Compiler.STLib.Type Type => (Model?.Type as RALROVO.SharkPLC.Compiler.STLib.Type);

        /// <summary>
        /// The model and the element are stored as given; neither is checked here.
        /// </summary>
        public VariableWrapper(VariableModel model, RALROVO.SharkPLC.Compiler.STLib.LibraryElement element)
        {
            m_VariableModel = model;
            m_LibraryElement = element;
        }
    }
}
