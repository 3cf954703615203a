/*
 * Backs the Modbus table import dialog with a list of row views, one per imported prototype, and
 * turns their current state into a result for the owning editor. The constructor builds a type
 * selector and a variable selector, and their filters depend on whether the table targets coils or
 * registers. It hands the same two selectors to every row and then computes an initial result.
 * UpdateResult walks all rows and collects the new variables to create and the line-to-variable
 * mappings. It sorts rows with problems into error lists, writes error and hint text to the owner,
 * and reports success only when every list is empty. Sort and filter commands act on the sort and
 * filter state, which CleanupColumnData releases when the tool is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Bindable.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Modbus.TableImportExport;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser; // VariableView, 419 keeps it there
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions;
using System.Text;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.Controls.Wpf;
using FilteringHelper = RALROVO.ApplicationModel.View.Filtering.Helper;
using SortingHelper = RALROVO.ApplicationModel.View.Sorting.Helper;
using Void = RALROVO.ApplicationModel.Infrastructure.Void;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ImportModbusTable
{
    internal sealed partial class ImportModbusTableTool : ListViewModelBase<ModbusPrototypeItemView>, IColumnProvider, IDisposable, ILocallyCommandable
    {
        public static readonly string DataGridSessionKey = "ImportModbusTableTool_Settings";

        /// <summary>
        /// One comparer instance shared by all tools; it orders the type selector's entries through
        /// CompareTypes.
        /// </summary>
        private static readonly IComparer<LibraryElement> s_TypeComparer = Comparer<LibraryElement>.Create(CompareTypes);
        /// <summary>
        /// Delay handed to DelayedRefresh in IssueViewCollectionRefresh; being static, it is shared
        /// by every instance.
        /// </summary>
        private static int s_RefreshDelay = 200;

        private IDisposable m_ColumnDisposeCallback;

        /// <summary>
        /// The handler is kept in a field so that CleanupColumnData can detach the same delegate
        /// instance; removing a different delegate would leave the subscription in place.
        /// </summary>
        private PropertyChangedEventHandler m_CurrentFilterPropertyChangedHandler;
        private PropertyChangedEventHandler m_CurrentSortPropertyChangedHandler;

        /// <summary>
        /// Disposed and set to null in CleanupColumnData.
        /// </summary>
        private DataGridSession m_DataGridSession;

        /// <summary>
        /// Built once in the constructor and reused by every ResolveVariable call.
        /// </summary>
        private readonly Dictionary<IIdentifier, LibraryElement> m_NamespaceMap;
        /// <summary>
        /// Editor that receives the computed result, the error text and the hint text.
        /// </summary>
        private readonly ImportModbusTableEditor m_Owner;
        /// <summary>
        /// Scratch buffer passed to every ResolveVariable call, so all those calls work on this one
        /// StringBuilder.
        /// </summary>
        private readonly StringBuilder m_StringBuffer = new StringBuilder();
        /// <summary>
        /// Module passed to EnsureReference for rows that create a new variable.
        /// </summary>
        private readonly string m_DefaultModule;

        /// <summary>
        /// Groups types in a fixed order: elementary, then structure, then function block, then
        /// enumerated, then all others; inside a group it falls back to GenericCompare. Each block
        /// handles the case where at least one side is of that kind. For example, an ElementaryType
        /// against a StructureType returns -1, and an EnumeratedType against a type of none of the
        /// four kinds returns -1 from the last block.
        /// </summary>
        private static int CompareTypes(LibraryElement x, LibraryElement y)
        {
            if (x is ElementaryType || y is ElementaryType)
            {
                if (x is ElementaryType && y is ElementaryType)
                {
                    return GenericCompare(x, y);
                }

                if (x is ElementaryType)
                {
                    return -1;
                }

                return 1;
            }

            if (x is StructureType || y is StructureType)
            {
                if (x is StructureType && y is StructureType)
                {
                    return GenericCompare(x, y);
                }

                if (x is StructureType)
                {
                    return -1;
                }

                return 1;
            }

            if (x is FunctionBlockType || y is FunctionBlockType)
            {
                if (x is FunctionBlockType && y is FunctionBlockType)
                {
                    return GenericCompare(x, y);
                }

                if (x is FunctionBlockType)
                {
                    return -1;
                }

                return 1;
            }

            if (x is EnumeratedType || y is EnumeratedType)
            {
                if (x is EnumeratedType && y is EnumeratedType)
                {
                    return GenericCompare(x, y);
                }

                if (x is EnumeratedType)
                {
                    return -1;
                }

                return 1;
            }

            return GenericCompare(x, y);
        }

        /// <summary>
        /// Orders first by the canonical library name and then by the canonical element name.
        /// String.CompareTo uses the current culture's rules, so the order can differ between
        /// cultures. Both elements must have a non-null Library.
        /// </summary>
        private static int GenericCompare(LibraryElement x, LibraryElement y)
        {
            string xLibrary = x.Library.NameIdentifier.CanonicalForm.Value;
            string yLibrary = y.Library.NameIdentifier.CanonicalForm.Value;

            int libraryCompare = xLibrary.CompareTo(yLibrary);

            if (libraryCompare != 0)
            {
                return libraryCompare;
            }

            string xElement = x.NameIdentifier.CanonicalForm.Value;
            string yElement = y.NameIdentifier.CanonicalForm.Value;

            return xElement.CompareTo(yElement);
        }

        /// <summary>
        /// Set to null, with its PropertyChanged handler detached, in CleanupColumnData.
        /// </summary>
        public FilterBase CurrentFilter
        {
            get;
            private set;
        }

        /// <summary>
        /// Sort that the Sort and SortMultiselect commands pass to SortingHelper; cleared in
        /// CleanupColumnData.
        /// </summary>
        public SortUnion UserSort
        {
            get;
            private set;
        }

        public SortBase CurrentSort
        {
            get;
            private set;
        }

        /// <summary>
        /// Fixed at construction; CreateSelectors reads it to choose the coil or register filters.
        /// </summary>
        public TableTarget Target { get; }

        /// <summary>
        /// The steps run in a set order: Target and Children must exist before PopulateChildren
        /// reads and fills them, and UpdateResult runs last so the owner gets a result that matches
        /// the initial rows.
        /// </summary>
        public ImportModbusTableTool(ImportModbusTableEditor owner,
                                     TableTarget target,
                                     IReadOnlyList<IModbusItemPrototype> prototypes,
                                     string defaultModule)
            : base(true)
        {
            m_Owner = owner;
            m_DefaultModule = defaultModule;
            // The namespace map is built once here rather than on each resolve call.
            m_NamespaceMap = ImportModbusTableTask.CreateNamespaceMap();

            Target = target;

            Children = new ObservableCollectionEx<ModbusPrototypeItemView>();

            // Registers the tool as one of its own command contexts, so the commands added in
            // InitializeCommands are reachable through it.
            ContextsList.Add(this);

            PopulateChildren(prototypes);
            InitializeCommands();

            UpdateResult();
        }

        /// <summary>
        /// Marked Conditional("DEBUG"), so the compiler drops every call to it from builds without
        /// that symbol.
        /// </summary>
        [Conditional("DEBUG")]
        private static void AssertCorrectTarget(TableTarget target, IReadOnlyList<IModbusItemPrototype> prototypes)
        {
        }

        /// <summary>
        /// Every row receives the same two selector instances, so all rows pick from one shared
        /// list of types and one shared list of variables.
        /// </summary>
        private void PopulateChildren(IReadOnlyList<IModbusItemPrototype> prototypes)
        {
            // With no prototypes the selectors are never built, and the list stays empty.
            if (prototypes.Count == 0)
            {
                return;
            }

            var (libraryElementSelector, variableSelector) = CreateSelectors(Target);

            foreach (var prototype in prototypes)
            {
                ModbusPrototypeItemView child = ModbusPrototypeItemView.CreateView(prototype,
                                                                                   libraryElementSelector,
                                                                                   variableSelector);
                Children.Add(child);
            }
        }

        /// <summary>
        /// Builds the target-specific filters, then wraps each selector source as a view selector;
        /// the type selector is sorted by s_TypeComparer, and the variable selector gets no
        /// comparer.
        /// </summary>
        private (ISelectorView<LibraryElementView> TypeSelector, ISelectorView<VariableView> VariableSelector)
            CreateSelectors(TableTarget target)
        {
            CreateFilters(target, out Func<VariableModel, bool> variableFilter, out Func<LibraryElement, bool> typeFilter);

            ISelectorView<LibraryElementView> typeSelector = SelectorViewFactory
                                                            .CreateLibraryElement(typeFilter, s_TypeComparer)
                                                            .ToViewSelector()
                                                            .Value;

            ISelectorView<VariableView> variableSelector = SelectorViewFactory
                                                          .CreateVariableModel(variableFilter)
                                                          .ToViewSelector()
                                                          .Value;

            return (typeSelector, variableSelector);
        }

        /// <summary>
        /// Produces a matching pair of predicates for the target: both accept only bool-based items
        /// for coils, and both accept only exportable named types for registers. Any other target
        /// throws before either predicate is used.
        /// </summary>
        private static void CreateFilters(TableTarget target,
                                         out Func<VariableModel, bool> variableFilter,
                                         out Func<LibraryElement, bool> typeFilter)
        {
            variableFilter = null;
            typeFilter = null;

            // ReSharper disable once ConvertIfStatementToSwitchStatement
            if (target == TableTarget.Coils)
            {
                // For coils a variable qualifies when it is an STLib Variable whose type, after
                // unwrapping every DerivedType layer, is a bool type. A null model or a model
                // without such a variable is rejected.
                variableFilter = model =>
                                 {
                                     var variable = model?.Variable as Compiler.STLib.Variable;

                                     if (variable == null)
                                     {
                                         return false;
                                     }

                                     var variableType = variable.Type;

                                     // Follows BaseType until the type is no longer a DerivedType,
                                     // so an alias of an alias of a bool still counts as a bool.
                                     while (true)
                                     {
                                         if (!(variableType is DerivedType baseType))
                                         {
                                             break;
                                         }

                                         variableType = baseType.BaseType;
                                     }

                                     return variableType.IsBoolVariableType();
                                 };

                // Applies the same unwrapping to library elements, so the type list offers only
                // bool types and aliases of them for coils.
                typeFilter = type =>
                             {
                                 var baseType = type as SharkPLC.Compiler.STLib.Type;

                                 while (true)
                                 {
                                     if (!(baseType is DerivedType derivedType))
                                     {
                                         break;
                                     }

                                     baseType = derivedType.BaseType;
                                 }

                                 return baseType.IsBoolVariableType();
                             };
            }
            else if (target == TableTarget.Registers)
            {
                // For registers a model qualifies only when it has a named, non-generic STLib
                // type, has a VariableRole, and the device prototype factory can supply a Modbus
                // server exporter for that type.
                variableFilter = model =>
                                 {
                                     var variableType = model?.Type as Compiler.STLib.Type;

                                     // Unnamed and generic types are rejected before the exporter
                                     // lookup.
                                     if (variableType == null ||
                                         !(model?.Role is VariableModel.VariableRole) ||
                                         variableType.Unnamed ||
                                         variableType is GenericType)
                                     {
                                         return false;
                                     }

                                     // A non-null exporter is what makes the type usable in a
                                     // register table; any type without one is filtered out.
                                     var exporter = DevicePrototypeFactory.Current
                                                                          .GetServerVariableExporter(
                                                                               ModbusServerProtocol.Key,
                                                                               variableType);

                                     return exporter != null;
                                 };

                // Uses the same exporter rule for the type list, so a type offered for selection
                // also passes the register variable filter.
                typeFilter = type =>
                             {
                                 if (!(type is Compiler.STLib.Type typeType) || typeType.Unnamed ||
                                     type is GenericType)
                                 {
                                     return false;
                                 }

                                 var exporter = DevicePrototypeFactory.Current
                                                                      .GetServerVariableExporter(
                                                                           ModbusServerProtocol.Key,
                                                                           typeType);

                                 return exporter != null;
                             };
            }
            else
            {
                // The exception message is the parameter name, and no parameter name is supplied.
                throw new ArgumentException(nameof(target));
            }
        }

        /// <summary>
        /// Resolves a dotted or qualified name through ImportModbusTableTask, using this tool's
        /// namespace map and shared buffer; it returns false when the name cannot be resolved.
        /// </summary>
        internal bool ResolveVariable(string fullName, out IIdentifier identifier, out VariableModel variableModel)
        {
            return ImportModbusTableTask.TryResolveVariableModel(fullName,
                                                                 m_NamespaceMap,
                                                                 m_StringBuffer,
                                                                 out identifier,
                                                                 out variableModel);
        }

        /// <summary>
        /// Each member is released only when it is set and is then cleared, so a second call finds
        /// nothing left to do. Filter and sort handlers are detached before the properties are set
        /// to null, because after that the subscription can no longer be reached.
        /// </summary>
        private void CleanupColumnData()
        {
            if (m_DataGridSession != null)
            {
                m_DataGridSession.Dispose();
                m_DataGridSession = null;
            }

            if (m_ColumnDisposeCallback != null)
            {
                m_ColumnDisposeCallback.Dispose();
                m_ColumnDisposeCallback = null;
            }

            if (CurrentFilter != null)
            {
                CurrentFilter.PropertyChanged -= m_CurrentFilterPropertyChangedHandler;
                CurrentFilter = null;
            }

            m_CurrentFilterPropertyChangedHandler = null;

            if (CurrentSort != null)
            {
                CurrentSort.PropertyChanged -= m_CurrentSortPropertyChangedHandler;
                CurrentSort = null;
            }

            m_CurrentSortPropertyChangedHandler = null;

            if (UserSort != null)
            {
                UserSort = null;
            }
        }

        /// <summary>
        /// Recomputes everything from the current rows on each call; nothing carries over from an
        /// earlier run. The owner receives the new variables and mappings even when the result is
        /// false, and can decide what to do with them.
        /// </summary>
        public void UpdateResult()
        {
            bool result = TryProcessChildren(out Dictionary<string, VariableDefinition> newVariables,
                                             out List<MappedVariableNode> mappings,
                                             out List<ModbusPrototypeItemView> divergingTypeErrors,
                                             out List<ModbusPrototypeItemView> divergingRetainErrors,
                                             out List<ModbusPrototypeItemView> typeErrors,
                                             out List<ModbusPrototypeItemView> variableTypeErrors,
                                             out List<ModbusPrototypeItemView> variableNameErrors);

            ReportStatus(newVariables,
                         divergingTypeErrors,
                         divergingRetainErrors,
                         typeErrors,
                         variableTypeErrors,
                         variableNameErrors);

            // The dictionary and list are handed on as built here, without a copy.
            var data = new ImportModbusTableEditorResult
                       {
                           NewVariables = newVariables,
                           Mappings = mappings
                       };

            m_Owner.SetResult(result, data);
        }

        /// <summary>
        /// Builds one line per error kind that has entries, in a fixed order: type, new variable
        /// name, existing variable type, diverging type, and diverging retain. Lines are separated
        /// by AppendLine, so no newline appears before the first line or after the last. When no
        /// list has entries, the owner's ErrorMessage becomes an empty string.
        /// </summary>
        private void ReportStatus(Dictionary<string, VariableDefinition> newVariables,
                                  List<ModbusPrototypeItemView> divergingTypeErrors,
                                  List<ModbusPrototypeItemView> divergingRetainErrors,
                                  List<ModbusPrototypeItemView> typeErrors,
                                  List<ModbusPrototypeItemView> variableTypeErrors,
                                  List<ModbusPrototypeItemView> variableNameErrors)
        {
            var errorMessageBuilder = new StringBuilder();

            if (typeErrors.Count > 0)
            {
                errorMessageBuilder.Append(BuildErrorString(GT._("Invalid type for item(s): {0}"), typeErrors));
            }

            if (variableNameErrors.Count > 0)
            {
                if (errorMessageBuilder.Length > 0)
                {
                    errorMessageBuilder.AppendLine();
                }

                errorMessageBuilder.Append(BuildErrorString(GT._("Invalid new variable name for item(s): {0}"), variableNameErrors));
            }

            if (variableTypeErrors.Count > 0)
            {
                if (errorMessageBuilder.Length > 0)
                {
                    errorMessageBuilder.AppendLine();
                }

                errorMessageBuilder.Append(BuildErrorString(GT._("Invalid type of existing variable for item(s): {0}"), variableTypeErrors));
            }

            if (divergingTypeErrors.Count > 0)
            {
                if (errorMessageBuilder.Length > 0)
                {
                    errorMessageBuilder.AppendLine();
                }

                errorMessageBuilder.Append(BuildErrorString(GT._("Diverging type between definitions for item(s): {0}"), divergingTypeErrors));
            }

            if (divergingRetainErrors.Count > 0)
            {
                if (errorMessageBuilder.Length > 0)
                {
                    errorMessageBuilder.AppendLine();
                }

                errorMessageBuilder.Append(BuildErrorString(GT._("Diverging retain between definitions for item(s): {0}"), divergingRetainErrors));
            }

            m_Owner.ErrorMessage = errorMessageBuilder.ToString();

            // The hint always shows; the count in parentheses is added only when at least one
            // distinct new name was collected, such as " (3)" for three names.
            m_Owner.HintMessage = GT._("Variable names in bold letters will be newly created") +
                                 (newVariables.Count > 0 ? $" ({newVariables.Count})" : "");
        }

        /// <summary>
        /// Collects, in one pass over Children, the new variables, the mappings and five error
        /// lists, and returns true only when all five lists are empty.
        /// </summary>
        private bool TryProcessChildren(out Dictionary<string, VariableDefinition> newVariables,
                                      out List<MappedVariableNode> mappings,
                                      out List<ModbusPrototypeItemView> divergingTypeErrors,
                                      out List<ModbusPrototypeItemView> divergingRetainErrors,
                                      out List<ModbusPrototypeItemView> typeErrors,
                                      out List<ModbusPrototypeItemView> variableTypeErrors,
                                      out List<ModbusPrototypeItemView> variableNameErrors)
        {
            // Keys ignore case, so two rows naming the same new variable in different case share
            // one definition.
            newVariables = new Dictionary<string, VariableDefinition>(StringComparer.InvariantCultureIgnoreCase);
            mappings = new List<MappedVariableNode>();

            divergingTypeErrors = new List<ModbusPrototypeItemView>();
            divergingRetainErrors = new List<ModbusPrototypeItemView>();
            typeErrors = new List<ModbusPrototypeItemView>();
            variableTypeErrors = new List<ModbusPrototypeItemView>();
            variableNameErrors = new List<ModbusPrototypeItemView>();

            // TryGetCreateReference runs first for each row because it may call EnsureReference on
            // a new row before that row's error flags are read below.
            foreach (ModbusPrototypeItemView child in Children)
            {
                VariableModelReference reference = TryGetCreateReference(child,
                                                                      newVariables,
                                                                      divergingTypeErrors,
                                                                      divergingRetainErrors);

                // A single row can land in several lists, for example both typeErrors and
                // divergingTypeErrors.
                if (child.TypeError)
                {
                    typeErrors.Add(child);
                }

                switch (child.VariableErrorState)
                {
                    case VariableErrorState.InvalidType:
                        variableTypeErrors.Add(child);
                        break;
                    case VariableErrorState.InvalidName:
                        variableNameErrors.Add(child);
                        break;
                }

                // A row is mapped whenever it has a reference, including rows that also carry
                // errors; only a null reference leaves a row unmapped.
                if (reference != null)
                {
                    mappings.Add(new MappedVariableNode
                                 {
                                     Line = child.Line,
                                     VariableModelReference = reference
                                  });
                }
            }

            // Type errors, name errors and diverging definitions make the result fail.
            return divergingTypeErrors.Count + divergingRetainErrors.Count + typeErrors.Count + variableTypeErrors.Count +
                   variableNameErrors.Count == 0;
        }

        /// <summary>
        /// Returns the row's variable reference and, for rows that create a variable, records or
        /// checks that variable's definition. The first valid row with a given name defines the
        /// type and retain flag. Each later row with that name is compared to it and added to the
        /// matching diverging list, and the first row is never added. For example, rows "Speed"
        /// with INT and "speed" with DINT put only the second row in divergingTypeErrors.
        /// </summary>
        private VariableModelReference TryGetCreateReference(ModbusPrototypeItemView item,
                                                          Dictionary<string, VariableDefinition> newVariables,
                                                          List<ModbusPrototypeItemView> divergingTypeErrors,
                                                          List<ModbusPrototypeItemView> divergingRetainErrors)
        {
            VariableModelReference reference;

            if (item.IsNew)
            {
                // The reference and type reference are read only after this call, so that a new
                // row's reference uses the default module.
                item.EnsureReference(m_DefaultModule);

                reference = item.VariableReference;

                LibraryElementReference typeReference = item.TypeReference;
                string name = item.Variable;

                // Rows with a name error, an empty name or a missing reference or type are left
                // out of the new-variable set, though their reference can still become a mapping.
                if (item.VariableErrorState == VariableErrorState.NoError && !string.IsNullOrEmpty(name) && // None, the no-error state (332's Ok here)
                    reference != null && typeReference != null)
                {
                    // Names are compared with the dictionary's comparer, which ignores case.
                    // Names that differ only in case therefore count as the same variable.
                    if (newVariables.TryGetValue(name, out VariableDefinition definition))
                    {
                        if (!definition.TypeReference.Equals(typeReference))
                        {
                            divergingTypeErrors.Add(item);
                        }

                        if (definition.Retain != item.Retain)
                        {
                            divergingRetainErrors.Add(item);
                        }
                    }
                    else
                    {
                        newVariables.Add(name, new VariableDefinition
                                               {
                                                   TypeReference = typeReference,
                                                   Retain = item.Retain
                                               });
                    }
                }
            }

            else
            {
                // Existing variables are returned as they stand; they take part in no definition
                // checks.
                reference = item.VariableReference;
            }

            return reference;
        }

        /// <summary>
        /// Fills the format's placeholder with a comma-separated list of distinct variable names
        /// that fits within 190 characters minus the format length. The list is cut off with a
        /// trailing count text when not every name fits. The list passed in is reordered in place:
        /// the distinct entries are moved to its front.
        /// </summary>
        private string BuildErrorString(string format, List<ModbusPrototypeItemView> items)
        {
            // Duplicates are found without regard to case, and only the first row with each name
            // is kept in front.
            var set = new HashSet<string>(items.Count, StringComparer.InvariantCultureIgnoreCase);

            int length = 0;

            for (var i = 0; i < items.Count; i++)
            {
                if (set.Add(items[i].Variable))
                {
                    items[length++] = items[i];
                }
            }

            const int maxLength = 190;

            int remainingLength = maxLength - format.Length;

            // The count comes from items.Count, the number of entries passed in, not from the
            // number of distinct names.
            string countString = $"... {SH.Format("{0} items", items.Count)}";

            var itemsBuilder = new StringBuilder();

            int itemIndex = 0;

            // A name is added whole only while the space left exceeds its length plus two for the
            // separator.
            while (itemIndex < length && remainingLength - itemsBuilder.Length > 2 + items[itemIndex].Variable.Length)
            {
                if (itemIndex > 0)
                {
                    itemsBuilder.Append(", ");
                }

                itemsBuilder.Append(items[itemIndex].Variable);

                itemIndex++;
            }

            // When a name did not fit, the space left after the count text (and a separator when
            // earlier names exist) is filled with the start of that name. For example, with 30
            // characters available, a single 40-character name and an 11-character count text, the
            // loop adds nothing, remaining becomes 19, and the output is the first 19 characters
            // of the name followed by the count text.
            if (itemIndex < length)
            {
                int remaining = remainingLength - itemsBuilder.Length;
                int countLength = countString.Length + (itemIndex > 0 ? 2 : 0);

                remaining -= countLength;

                // When the count text does not fit after the names already written, that many
                // characters are removed from the end of the builder so the count text still fits.
                if (remaining < 0)
                {
                    itemsBuilder.Remove(itemsBuilder.Length - -remaining, -remaining);
                    remaining = 0;
                }

                if (itemIndex > 0)
                {
                    itemsBuilder.Append(", ");
                }

                if (remaining > 0)
                {
                    itemsBuilder.Append(items[itemIndex].Variable, 0, remaining);
                }

                itemsBuilder.Append(countString);
            }

            return SH.Format(format, itemsBuilder.ToString());
        }

        /// <summary>
        /// Sort and SortMultiselect can always run and apply the chosen sort to UserSort.
        /// ClearFilterValues clears every filter in the CurrentFilter tree and awaits each command
        /// context that the clearing returns.
        /// </summary>
        private void InitializeCommands()
        {
            CommandList.AddRange(
                                 new RoutedCommandModel<SortBase>(BaseCommands.Sort,
                                                                  sortBase => SortingHelper.SetSort(UserSort, sortBase),
                                                                  sortBase => true),
                                 new RoutedCommandModel<SortBase>(BaseCommands.SortMultiselect,
                                                                  sortBase =>
                                                                      SortingHelper.SetSortMultiselect(UserSort,
                                                                           sortBase),
                                                                  sortBase => true),
                                 new RoutedCommandModel<Void>(BaseCommands.ClearFilterValues,
                                                              async _ =>
                                                              {
                                                                  FilterBase filter = CurrentFilter;

                                                                  if (filter != null)
                                                                  {
                                                                      foreach (FilterBase child in
                                                                          FilteringHelper.DescendantsAndSelf(filter))
                                                                      {
                                                                          if (FilteringHelper.ClearFilterValue(child) is
                                                                              CommandContext context)
                                                                          {
                                                                              await context.AttachConfigureAwait();
                                                                          }
                                                                      }
                                                                  }
                                                              },
                                                              _ =>
                                                              {
                                                                  // The clear command is enabled only while some
                                                                  // filter is active and the default view of Children
                                                                  // is a ListCollectionView holding no items, that is,
                                                                  // when filtering has hidden every row.
                                                                  var view = CollectionViewSource.GetDefaultView(Children) as
                                                                           ListCollectionView;

                                                                  return FilteringHelper.AnyChildIsFiletring(CurrentFilter) &&
                                                                        view != null &&
                                                                        !(view.Count > 0);
                                                              })
                                );
        }

        /// <summary>
        /// The refresh goes through DelayedRefresh with s_RefreshDelay rather than refreshing the
        /// view at once.
        /// </summary>
        private void IssueViewCollectionRefresh()
        {
            CollectionViewSource.GetDefaultView(Children)
                                .DelayedRefresh(s_RefreshDelay);
        }

        /// <summary>
        /// Pairs the data item with itself cast to IViewModel; the cast throws InvalidCastException
        /// for an item that does not implement that interface.
        /// </summary>
        private Tuple<object, IViewModel> TranslateDataItem(object dataItem)
        {
            return new Tuple<object, IViewModel>(dataItem, (IViewModel)dataItem);
        }

        /// <summary>
        /// Disposal only releases the column, filter and sort state held by CleanupColumnData; the
        /// rows in Children are not disposed here.
        /// </summary>
        public void Dispose()
        {
            CleanupColumnData();
        }
    }
}
