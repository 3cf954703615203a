/*
 * Wraps a program library element, held by reference, as a row in the selection dialog. The
 * element is resolved from the reference on every read. The name, parent namespace and module
 * columns come from it and fall back to empty strings when it is null. The type name is the fixed
 * translated word Program, the full type name and kind columns are empty, and Type is null.
 * Explicit interface members give the same element and reference to code that works with any
 * library-element row.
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
    [System.Diagnostics.DebuggerDisplay("Program: {Name} ({NamespaceString})")]
    public class ProgramWrapper : BaseChildWrapper, IDialogItemWrapperWithLibraryElement
    {
        /// <summary>
        /// Only the reference is kept; Program looks the element up from it each time.
        /// </summary>
        private readonly LibraryElementReference m_ProgramReference;

        /// <summary>
        ///     Ну, собственно, вот оно, то, что завернуто...
        /// </summary>
        public Compiler.STLib.LibraryElement Program =>
            m_ProgramReference?.Element;

        /// <summary>
        ///     Ссылка на программу.
        /// </summary>
        public LibraryElementReference ProgramReference => m_ProgramReference;

        /// <summary>
        /// Routes the interface's Element to Program, so interface callers see the same resolved
        /// element.
        /// </summary>
        RALROVO.SharkPLC.Compiler.STLib.LibraryElement IDialogItemWrapperWithLibraryElement.Element => Program;
        LibraryElementReference IDialogItemWrapperWithLibraryElement.ElementReference => m_ProgramReference;

        /// <summary>
        ///     Название.
        /// </summary>
        public override string Name => Program?.NameIdentifier.Value ?? string.Empty;

        /// <summary>
        ///     Имя типа.
        /// </summary>
        public override string TypeName => GT._("Program");

        /// <summary>
        ///     Название родительского namespace.
        /// </summary>
        public override string NamespaceString => Program is LibraryElement le ? le.GetNamespacePlain() : string.Empty;

        public override string FullTypename => string.Empty; 

        /// <summary>
        ///     Значение/расположение элемента
        /// </summary>
        public override string FieldType => string.Empty;

        /// <summary>
        ///     Имя модуля.
        /// </summary>
        public override string ModuleName => Program?.GetModuleName() ?? string.Empty;

        /// <summary>
        ///     Тип, если необходимо задать тип
        /// </summary>
        public Compiler.STLib.Type Type => null;


        /// <summary>
        /// The program is turned into a reference before it is stored, so both constructors keep
        /// only a reference.
        /// </summary>
        public ProgramWrapper(Compiler.STLib.Program program):this(program.GetRef())
        {
        }

        public ProgramWrapper(LibraryElementReference programRefer)
        {
            m_ProgramReference = programRefer;
        }
    }
}
