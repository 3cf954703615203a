/*
 * Wraps a VariableSection so the variable-selection dialog can show it as a row with name, kind,
 * namespace, module and type columns. Kind is worked out on each read. It comes from the isGlobal
 * flag given at construction, or else from the section's metadata bits, and FieldType turns that
 * kind into a label translated through GT._. NamespaceString and ModuleName read the section's
 * chain of parent sections, while the type columns come from the section's DataTypeSection. The
 * wrapper holds only the section and the flag, both set once in the constructor.
 */
using System;
using System.Linq;
using System.Windows;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using VariableMetadata = RALROVO.SharkPLC.ImageParser.Metadata;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
    /// <summary>
    ///     Представление <see cref="VariableSection"/> в диалоге выбора переменных (и не только).
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("DS Variable: {Name} ({TypeName})")]
    public class DataSourceVariableWrapper : BaseChildWrapper, IDialogItemWrapperWithDataSourceVariable
    {
        /// <summary>
        ///     Секция глобальной переменной.
        /// </summary>
        public VariableSection VariableSection => m_VariableSection;
        /// <summary>
        /// The wrapped section, set once by the constructor; every column is read from it on
        /// demand, so changes to the section show up on the next read.
        /// </summary>
        private VariableSection m_VariableSection;
        /// <summary>
        /// When true, Kind reports Global whatever the metadata flags say.
        /// </summary>
        private bool m_IsGlobal;
        /// <summary>
        ///     Конструктор.
        /// </summary>
        public DataSourceVariableWrapper(VariableSection ns,bool isGlobal=false )
        {
            // Stored as given; the constructor does no check on the section.
            m_VariableSection = ns;
            m_IsGlobal = isGlobal;
        }

        /// <summary>
        ///     Название.
        /// </summary>
        public override string Name => m_VariableSection.Name;

        /// <summary>
        ///     Вид переменной.
        /// </summary>
        public Compiler.STLib.Variable.Kind Kind {
            get {
                // The global flag wins over metadata, so a section with In set but created with
                // isGlobal true still shows as Global.
                if (m_IsGlobal)
                    return Compiler.STLib.Variable.Kind.Global;
                // Both In and Out must be tested before either alone; otherwise a section with
                // both bits would stop at the In check and show as Input.
                if ((m_VariableSection.Metadata & VariableMetadata.In) ==
                    VariableMetadata.In && ((m_VariableSection.Metadata & VariableMetadata.Out) ==
                    VariableMetadata.Out))
                    return Compiler.STLib.Variable.Kind.InOut;
                if ((m_VariableSection.Metadata & VariableMetadata.In) == VariableMetadata.In)
                    return Compiler.STLib.Variable.Kind.In;
                if ((m_VariableSection.Metadata & VariableMetadata.Out) == VariableMetadata.Out)
                    return Compiler.STLib.Variable.Kind.Out;
                // Temp is checked only after In and Out, so a section with both In and Temp
                // reports In.
                if ((m_VariableSection.Metadata & VariableMetadata.Temp) == VariableMetadata.Temp)
                    return Compiler.STLib.Variable.Kind.Temporary;
                // None of the checked bits set means an ordinary local variable.
                return Compiler.STLib.Variable.Kind.Local;
            }
        }

        /// <summary>
        ///     Значение/расположение элемента
        /// </summary>
        public override string FieldType {
            get {
                // Each known kind maps to a translated label; any other value gives an empty
                // string.
                switch (Kind) {
                    case Compiler.STLib.Variable.Kind.InOut:
                        return GT._("Input/Output");
                    case Compiler.STLib.Variable.Kind.In:
                        return GT._("Input");
                    case Compiler.STLib.Variable.Kind.Out:
                        return GT._("Output");
                    case Compiler.STLib.Variable.Kind.Temporary:
                        return GT._("Temporary");
                    case Compiler.STLib.Variable.Kind.Global:
                        return GT._("Global");
                    case Compiler.STLib.Variable.Kind.Local:
                        return GT._("Local");
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        ///     Название родительского namespace.
        /// </summary>
        public override string NamespaceString {
            get {
                // Only the direct parent is used; with no parent the result is null, not an empty
                // string.
                ProgramPartSection ns = m_VariableSection.ParentSection;
                return ns?.Name;
            }
        }

        /// <summary>
        ///     Имя модуля.
        /// </summary>
        public override string ModuleName {
            get {
                // Walks upward from the direct parent and returns the nearest ancestor that is a
                // NamespaceSection reporting IsModule. For example, a variable in namespace N
                // inside module M gives M, provided N is not itself a module. With no such
                // ancestor the result is empty.
                for (var ns = m_VariableSection.ParentSection; ns != null; ns = ns.ParentSection)
                    if (ns is NamespaceSection && (ns as NamespaceSection).IsModule())
                        return ns.Name;
                return string.Empty;
            }
        }

        /// <summary>
        ///     Имя типа.
        /// </summary>
        public override string TypeName => Type.Name;

        /// <summary>
        ///     Полное имя типа.
        /// </summary>
        public override string FullTypename => string.Join(".", Type.GetFullNameIdentifier().Value);

        /// <summary>
        ///     Шарпковый идентификатор.
        /// </summary>
        public Compiler.Utilities.IIdentifier SharkVarId => m_VariableSection.GetFullNameIdentifier();

        /// <summary>
        ///     Задает полный путь к переменной, включая элементы структуры/ФБ
        /// </summary>
        public IIdentifier FieldPath => null;

        /// <summary>
        ///     Типд данных.
        /// </summary>
        public DataTypeSection Type => VariableSection.Type;
    }
}
