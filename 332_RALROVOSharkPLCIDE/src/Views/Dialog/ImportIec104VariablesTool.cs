/*
 * Builds the rows of an IEC 104 variable import dialog and works out the dialog's result from
 * them. For each datapoint prototype it adds one Mapped row, plus a CommError, Flags or Timestamp
 * row when the prototype's ASDU type calls for one. Each row gets a pair of selector views, one
 * for library types and one for variables, filtered by guards. These pairs are cached in two
 * dictionaries, so rows with the same ASDU type or the same extra property share one pair.
 * UpdateResult walks every row, collects new variable definitions, mappings and grouped errors,
 * and pushes the message, hint and result to the owning dialog. Dispose releases the grid column
 * state and every cached selector.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RALROVO.ApplicationModel;

using RALROVO.Controls.Wpf;
using RALROVO.Core;
using RALROVO.Core.Gettext;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Linq;
using RALROVO.Core.Message;
using RALROVO.Core.Reflection;
using RALROVO.Core.Text;
using RALROVO.Core.Utility;
using RALROVO.Core.Wpf;
using RALROVO.Core.Wpf.Commands;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using FilterHelper = RALROVO.ApplicationModel.View.Filtering.Helper;
using SortHelper = RALROVO.ApplicationModel.View.Sorting.Helper;


namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public class ImportIec104VariablesTool : ListViewModelBase<Iec104DatapointPrototypeView>, IColumnProvider, IDisposable
	{
		public const string DataGridSessionKey = "ImportIec104VariablesTool_Settings";

		/// <summary>
		/// Orders library elements in the type selectors: by kind first (see CompareTypes), then by
		/// library and element name.
		/// </summary>
		private static readonly IComparer<LibraryElement> m_TypeComparer = Comparer<LibraryElement>.Create(CompareTypes);

		private IDisposable m_ColumnDisposeCallback;
		private PropertyChangedEventHandler m_CurrentFilterPropertyChangedHandler;
		private PropertyChangedEventHandler m_CurrentSortPropertyChangedHandler;
		private DataGridSession m_DataGridSession;
		/// <summary>
		/// Built once in the constructor and passed on each ResolveVariable call, so name
		/// resolution does not rebuild it.
		/// </summary>
		private Dictionary<IIdentifier, LibraryElement> m_NamespaceMap;
		private ImportIec104VariablesDialog m_Owner;
		/// <summary>
		/// Scratch buffer handed to TryResolveVariableModel on every resolution instead of
		/// allocating a new one per call.
		/// </summary>
		private StringBuilder m_StringBuffer;
		/// <summary>
		/// Selector pairs keyed by ASDU type for Mapped rows; Item1 is the type selector and Item2
		/// the variable selector.
		/// </summary>
		private Dictionary<Iec104ASDUType, (ISelectorView<LibraryElementView>, ISelectorView<VariableView>)> m_TypeSelectorDictionary;
		/// <summary>
		/// Selector pairs keyed by extra property (CommError, Flags, Timestamp); these guards
		/// depend only on the property, so every ASDU type shares one entry.
		/// </summary>
		private Dictionary<Iec104VariableProperty, (ISelectorView<LibraryElementView>, ISelectorView<VariableView>)> m_PropertySelectorDictionary;
		/// <summary>
		/// Module handed to EnsureReference for rows that create a new variable.
		/// </summary>
		private string m_DefaultModule;


		public FilterBase CurrentFilter { get; private set; }

		public SortUnion UserSort { get; private set; }

		public SortBase CurrentSort { get; private set; }


		public ImportIec104VariablesTool(ImportIec104VariablesDialog owner, string defaultModule, IReadOnlyList<Iec104Prototype> prototypes)
			: base(true)
		{
			m_DefaultModule = defaultModule;
			m_Owner = owner;
			m_NamespaceMap = ImportIec104DeviceTask.CreateNamespaceMap();
			m_StringBuffer = new StringBuilder(256);

			Children = new ObservableCollectionEx<Iec104DatapointPrototypeView>();
			m_TypeSelectorDictionary = new Dictionary<Iec104ASDUType, (ISelectorView<LibraryElementView>, ISelectorView<VariableView>)>();
			m_PropertySelectorDictionary = new Dictionary<Iec104VariableProperty, (ISelectorView<LibraryElementView>, ISelectorView<VariableView>)>();

			ContextsList.Add(this);
			InitializeCommands();

			foreach (var prototype in prototypes)
			{
				// GetCreate returns the cached pair or runs the factory once and stores it, so ten
				// prototypes of the same ASDU type share one selector pair.
				var selectorPair = m_TypeSelectorDictionary.GetCreate(
					prototype.Type,
					() => CreateSelectors(prototype.Type));

				// The row constructor takes the variable selector (Item2) before the type selector
				// (Item1), the reverse of the tuple order.
				Children.Add(
					new Iec104DatapointPrototypeView(
						prototype,
						Iec104VariableProperty.Mapped,
						selectorPair.Item2,
						selectorPair.Item1));

				if (Iec104Helpers.IsCommErrorType(prototype.Type))
				{
					selectorPair = m_PropertySelectorDictionary.GetCreate(
						Iec104VariableProperty.CommError,
						() => CreateSelectors(Iec104VariableProperty.CommError));

					Children.Add(
						new Iec104DatapointPrototypeView(
							prototype,
							Iec104VariableProperty.CommError,
							selectorPair.Item2,
							selectorPair.Item1));
				}

				if (Iec104Helpers.IsFlagsVariableType(prototype.Type))
				{
					selectorPair = m_PropertySelectorDictionary.GetCreate(
						Iec104VariableProperty.Flags,
						() => CreateSelectors(Iec104VariableProperty.Flags));

					Children.Add(
						new Iec104DatapointPrototypeView(
							prototype,
							Iec104VariableProperty.Flags,
							selectorPair.Item2,
							selectorPair.Item1));
				}

				if (Iec104Helpers.IsTimeType(prototype.Type))
				{
					selectorPair = m_PropertySelectorDictionary.GetCreate(
						Iec104VariableProperty.Timestamp,
						() => CreateSelectors(Iec104VariableProperty.Timestamp));

					Children.Add(
						new Iec104DatapointPrototypeView(
							prototype,
							Iec104VariableProperty.Timestamp,
							selectorPair.Item2,
							selectorPair.Item1));
				}
			}
			// Runs once here so the dialog shows its error text, hint and result before the user
			// edits anything.
			UpdateResult();
		}

		/// <summary>
		/// Resolves a full variable name against the namespace map; returns whether it was found,
		/// with the identifier and model as out values.
		/// </summary>
		internal bool ResolveVariable(string fullName, out IIdentifier identifier, out VariableModel variableModel)
		{
			return ImportIec104DeviceTask.TryResolveVariableModel(fullName, m_NamespaceMap, m_StringBuffer, out identifier, out variableModel);
		}

		/// <summary>
		/// Builds selectors for an extra property row, with the same validity check applied to a
		/// variable's type and to a library element. Only CommError, Flags and Timestamp are
		/// handled; any other value, Mapped included, throws ArgumentOutOfRangeException.
		/// </summary>
		private (ISelectorView<LibraryElementView>, ISelectorView<VariableView>) CreateSelectors(Iec104VariableProperty property)
		{
			Func<VariableModel, bool> variableGuard;
			Func<LibraryElement, bool> typeGuard;
			switch (property)
			{
				case Iec104VariableProperty.CommError:
					variableGuard = vm => vm.Type is RALROVO.SharkPLC.Compiler.STLib.Type type && Iec104Helpers.IsValidTypeForCommError(type);
					typeGuard = libraryElement => libraryElement is RALROVO.SharkPLC.Compiler.STLib.Type type && Iec104Helpers.IsValidTypeForCommError(type);
					break;
				case Iec104VariableProperty.Flags:
					variableGuard = vm => vm.Type is RALROVO.SharkPLC.Compiler.STLib.Type type && Iec104Helpers.IsValidTypeForFlags(type);
					typeGuard = libraryElement => libraryElement is RALROVO.SharkPLC.Compiler.STLib.Type type && Iec104Helpers.IsValidTypeForFlags(type);
					break;
				case Iec104VariableProperty.Timestamp:
					variableGuard = vm => vm.Type is RALROVO.SharkPLC.Compiler.STLib.Type type && Iec104Helpers.IsValidTypeForTimestamp(type);
					typeGuard = libraryElement => libraryElement is RALROVO.SharkPLC.Compiler.STLib.Type type && Iec104Helpers.IsValidTypeForTimestamp(type);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(property));
			}
			var variableCollection = SelectorViewFactory.CreateVariableModel(variableGuard);

			ISelectorView<VariableView> vv = variableCollection.ToViewSelector().Value;
			// The tuple is (type selector, variable selector); the type selector is sorted with
			// m_TypeComparer.
			return (SelectorViewFactory.CreateLibraryElement(typeGuard, m_TypeComparer).ToViewSelector().Value, vv);
		}

		/// <summary>
		/// Builds selectors for a Mapped row; the ASDU type is captured by both guards, so each
		/// cached pair filters for exactly one ASDU type.
		/// </summary>
		private (ISelectorView<LibraryElementView>, ISelectorView<VariableView>) CreateSelectors(Iec104ASDUType type)
		{
			Func<VariableModel, bool> variableGuard = vm => vm.Type is RALROVO.SharkPLC.Compiler.STLib.Type typeVM && Iec104Helpers.IsValidTypeForIecType(type, typeVM);
			Func<LibraryElement, bool> typeGuard = element => element is RALROVO.SharkPLC.Compiler.STLib.Type typeVM && Iec104Helpers.IsValidTypeForIecType(type, typeVM);
			var variableSelectors = SelectorViewFactory.CreateVariableModel(variableGuard);

			ISelectorView<VariableView> vv = variableSelectors.ToViewSelector().Value;

			return (SelectorViewFactory.CreateLibraryElement(typeGuard, m_TypeComparer).ToViewSelector().Value, vv);
		}

		/// <summary>
		/// Ranks kinds as elementary, structure, function block, enumerated, then the rest, and
		/// compares by name only within one rank. Example: a FunctionBlockType x against an
		/// ElementaryType y enters the first branch and returns 1, so y sorts first.
		/// </summary>
		private static int CompareTypes(LibraryElement x, LibraryElement y)
		{
			if (x is ElementaryType || y is ElementaryType)
			{
				if ((x is ElementaryType) && (y is ElementaryType))
				{
					return GenericCompare(x, y);
				}
				else if (x is ElementaryType)
				{
					return -1;
				}
				else
				{
					return 1;
				}
			}
			else if (x is StructureType || y is StructureType)
			{
				if ((x is StructureType) && (y is StructureType))
				{
					return GenericCompare(x, y);
				}
				else if (x is StructureType)
				{
					return -1;
				}
				else
				{
					return 1;
				}
			}
			else if (x is FunctionBlockType || y is FunctionBlockType)
			{
				if ((x is FunctionBlockType) && (y is FunctionBlockType))
				{
					return GenericCompare(x, y);
				}
				else if (x is FunctionBlockType)
				{
					return -1;
				}
				else
				{
					return 1;
				}
			}
			else if (x is EnumeratedType || y is EnumeratedType)
			{
				if ((x is EnumeratedType) && (y is EnumeratedType))
				{
					return GenericCompare(x, y);
				}
				else if (x is EnumeratedType)
				{
					return -1;
				}
				else
				{
					return 1;
				}
			}
			else
			{
				return GenericCompare(x, y);
			}
		}

		/// <summary>
		/// Compares the canonical library names first and falls back to the canonical element names
		/// only on a tie.
		/// </summary>
		private static int GenericCompare(LibraryElement x, LibraryElement y)
		{
			var xLibCF = x.Library.NameIdentifier.CanonicalForm.Value;
			var yLibCF = y.Library.NameIdentifier.CanonicalForm.Value;
			var libCompare = xLibCF.CompareTo(yLibCF);
			if (libCompare != 0)
			{
				return libCompare;
			}

			var xElCF = x.NameIdentifier.CanonicalForm.Value;
			var yElCF = y.NameIdentifier.CanonicalForm.Value;
			return xElCF.CompareTo(yElCF);
		}

		private void InitializeCommands()
		{
			CommandList.AddRange(
				new RoutedCommandModel<object>(
					BaseCommands.Sort,
						x =>
						{
							// A parameter that is not a SortBase becomes null through the as cast
							// before reaching SetSort.
							SortHelper.SetSort(UserSort, x as SortBase);
						},
						x => true
				),
				new RoutedCommandModel<object>(
					BaseCommands.SortMultiselect,
						x =>
						{
							SortHelper.SetSortMultiselect(UserSort, x as SortBase);
						},
						x => true
				),

				new RoutedCommandModel<object>(
					BaseCommands.ClearFilterValues,
						async x =>
						{
							if (CurrentFilter != null)
							{
								// Walks the filter tree, root included; when clearing a filter
								// yields a CommandContext it is awaited before the next filter is
								// cleared.
								foreach (var filter in FilterHelper.DescendantsAndSelf(CurrentFilter))
								{
									if (FilterHelper.ClearFilterValue(filter) is CommandContext task)
									{
										await task.AttachConfigureAwait();
									}
								}
							}
						},
						x =>
						{
							// The command is enabled only when some child filter is active and the
							// default view is a ListCollectionView that shows zero rows, that is,
							// when the filters hide every row.
							var objRef = CollectionViewSource.GetDefaultView(Children);
							if (!FilterHelper.AnyChildIsFiletring(CurrentFilter) || !(objRef is ListCollectionView view) || (view.Count > 0))
							{
								return false;
							}

							return true;
						}
				)
			);
		}

		/// <summary>
		/// Recomputes the dialog's state from all rows and must be called again after any row edit
		/// for the error text and result to follow.
		/// </summary>
		internal void UpdateResult()
		{
			// Case-insensitive, so rows naming "Var1" and "VAR1" describe the same new variable.
			var newVariables = new Dictionary<string, VariableDefinition>(StringComparer.InvariantCultureIgnoreCase);
			var mapped = new List<MappedVariableNode>();

			var reTyped = new List<Iec104DatapointPrototypeView>();
			var reTimestamp = new List<Iec104DatapointPrototypeView>();
			var invalidType = new List<Iec104DatapointPrototypeView>();
			var invalidExistingType = new List<Iec104DatapointPrototypeView>();
			var invalidName = new List<Iec104DatapointPrototypeView>();

			foreach (var prototype in Children)
			{
				VariableModelReference reference;
				if (prototype.IsNew)
				{
					// Must run before the references are read, so new rows get a reference in the
					// default module.
					prototype.EnsureReference(m_DefaultModule);
					reference = prototype.VariableReference;
					var typeRef = prototype.TypeReference;
					var variable = prototype.Variable;

					// Only error-free rows with a name and both references define a new variable;
					// other new rows still fall through to the error and mapping steps below.
					if ((prototype.VariableErrorState == VariableErrorState.NoError) &&
						(!string.IsNullOrEmpty(variable)) &&
						(reference != null) &&
						(typeRef != null))
					{
						// The first row to define a name wins; later rows with the same name are
						// checked against it. Example: "x" first as INT, then as BOOL puts the
						// second row in reTyped.
						if (newVariables.TryGetValue(variable, out var vd))
						{
							if (!vd.TypeRef.Equals(typeRef))
							{
								reTyped.Add(prototype);
							}
							// Despite its name, reTimestamp collects rows whose retain flag
							// differs from the first definition.
							if (vd.Retain != prototype.Retain)
							{
								reTimestamp.Add(prototype);
							}
						}
						else
						{
							newVariables.Add(variable, new VariableDefinition() { TypeRef = typeRef, Retain = prototype.Retain });
						}
					}
				}
				else
				{
					reference = prototype.VariableReference;
				}

				// TypeError is checked for every row, new or existing.
				if (prototype.TypeError)
				{
					invalidType.Add(prototype);
				}

				switch (prototype.VariableErrorState)
				{
					case VariableErrorState.NoError:
						break;

					case VariableErrorState.InvalidType:
						invalidExistingType.Add(prototype);
						break;

					case VariableErrorState.InvalidName:
						invalidName.Add(prototype);
						break;
				}

				// Every row with a reference, new or existing, becomes a mapping, whatever its
				// error state.
				if (reference != null)
				{
					mapped.Add(new MappedVariableNode()
					{
						Line = prototype.Line,
						Property = prototype.Property,
						VariableModelReference = reference
					});
				}
			}

			// ok depends on the retype, retain, invalid-type and existing-type lists; invalidName
			// only adds text to the message.
			bool ok = ((reTyped.Count + reTimestamp.Count + invalidType.Count + invalidExistingType.Count) == 0);

			// Message sections come in a fixed order, separated by line breaks only between
			// sections that are present.
			var errorMessage = new StringBuilder();
			if (invalidType.Count > 0)
			{
				errorMessage.Append(BuildErrorString(GT._("Invalid type for item(s): {0}"), invalidType));
			}
			if (invalidName.Count > 0)
			{
				if (errorMessage.Length > 0)
				{
					errorMessage.AppendLine();
				}
				errorMessage.Append(BuildErrorString(GT._("Invalid new variable name for item(s): {0}"), invalidName));
			}
			if (invalidExistingType.Count > 0)
			{
				if (errorMessage.Length > 0)
				{
					errorMessage.AppendLine();
				}
				errorMessage.Append(BuildErrorString(GT._("Invalid type of existing variable for item(s): {0}"), invalidExistingType));
			}
			if (reTyped.Count > 0)
			{
				if (errorMessage.Length > 0)
				{
					errorMessage.AppendLine();
				}
				errorMessage.Append(BuildErrorString(GT._("Diverging type between definitions for item(s): {0}"), reTyped));
			}
			if (reTimestamp.Count > 0)
			{
				if (errorMessage.Length > 0)
				{
					errorMessage.AppendLine();
				}
				errorMessage.Append(BuildErrorString(GT._("Diverging retain between definitions for item(s): {0}"), reTimestamp));
			}

			m_Owner.ErrorMessage = errorMessage.ToString();
			// The count is added only when positive, for example " (3)" for three new variables.
			m_Owner.HintMessage = GT._("Variable names in bold letters will be newly created") + (newVariables.Count > 0 ? $" ({newVariables.Count})" : "");
			// The result is passed even when ok is false, together with that flag.
			m_Owner.SetResult(
				ok,
					new ImportIec104VariablesDialogResult
					{
						NewVariables = newVariables,
						Mappings = mapped
					});
		}

		/// <summary>
		/// Removes duplicate names case-insensitively by compacting the list in place, so the
		/// caller's list is reordered and its first itemsCount entries are unique. The names are
		/// then joined into a list limited to about 190 characters, less the length of the format.
		/// </summary>
		private string BuildErrorString(string format, List<Iec104DatapointPrototypeView> items)
		{
			var variableSet = new HashSet<string>(items.Count, StringComparer.InvariantCultureIgnoreCase);
			int itemsCount = 0;
			for (int i = 0; i < items.Count; i++)
			{
				if (variableSet.Add(items[i].Variable))
				{
					items[itemsCount++] = items[i];
				}
			}

			const int StringLimit = 190;
			int maxLength = StringLimit - format.Length;
			// The "... N items" suffix is built from items.Count, which still includes the
			// duplicates because the list is never shortened.
			string secondString = $"... {"{0} items".Format(items.Count)}";
			var listBuilder = new StringBuilder();
			int printedItems = 0;
			// A name is added only while the remaining room is greater than its length plus 2, the
			// two characters of the ", " separator.
			for (; printedItems < itemsCount && (maxLength - listBuilder.Length) > (2 + items[printedItems].Variable.Length); printedItems++)
			{
				if (printedItems > 0)
				{
					listBuilder.Append(", ");
				}
				listBuilder.Append(items[printedItems].Variable);
			}
			// When not all names fit, room is reserved for the suffix and a separator. Example:
			// maxLength 150, list 140, suffix 14 gives 10 - 16 = -6, so the last 6 characters are
			// cut and no part of the next name is added.
			if (printedItems < itemsCount)
			{
				int avaliable = maxLength - listBuilder.Length;
				int stringReserve = secondString.Length + (printedItems > 0 ? 2 : 0);
				avaliable -= stringReserve;
				if (avaliable < 0)
				{
					listBuilder.Remove(listBuilder.Length - -avaliable, -avaliable);
					avaliable = 0;
				}
				if (printedItems > 0)
				{
					listBuilder.Append(", ");
				}

				if (avaliable > 0)
				{
					// Fills the leftover room with the first characters of the next name, just
					// before the suffix.
					listBuilder.Append(items[printedItems].Variable, 0, avaliable);
				}
				listBuilder.Append(secondString);
			}
			// The list replaces {0} in the translated format.
			return string.Format(format, listBuilder.ToString());
		}

		private void IssueViewCollRefresh()
		{
			RALROVO.Core.Extensions.CollectionViewDelayedRefreshExtensions.DelayedRefresh(CollectionViewSource.GetDefaultView(Children), 200);
		}

		/// <summary>
		/// Columns come from the rules in ColumnProviderHelpers, with this tool as the provider.
		/// </summary>
		public IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view)
		{
			return ColumnProviderHelpers.GetColumnsFromRules(this, view);
		}

		private Tuple<object, IViewModel> TranslateIdataItem(object dataItem)
		{
			// The cast throws InvalidCastException when the item is not an IViewModel.
			return new Tuple<object, IViewModel>(
					dataItem,
					(IViewModel)dataItem);
		}

		/// <summary>
		/// Disposes the grid session and column callback, and removes the change handlers before
		/// clearing the filter and sort references.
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
				// Removing the handler before dropping the reference stops the filter from calling
				// back into this tool.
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
		/// Column state is cleaned up first, then each cached selector is disposed if it implements
		/// IDisposable.
		/// </summary>
		public void Dispose()
		{
			CleanupColumnData();
			foreach (var item in m_TypeSelectorDictionary)
			{
				(item.Value.Item1 as IDisposable)?.Dispose();
				(item.Value.Item2 as IDisposable)?.Dispose();
			}
			foreach (var item in m_PropertySelectorDictionary)
			{
				(item.Value.Item1 as IDisposable)?.Dispose();
				(item.Value.Item2 as IDisposable)?.Dispose();
			}
		}
	}
}
