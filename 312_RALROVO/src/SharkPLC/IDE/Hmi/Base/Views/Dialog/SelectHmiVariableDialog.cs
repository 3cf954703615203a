/*
 * Models a dialog for picking HMI variables from a variable tree, and converts in both directions
 * between tree items and HMI links. When the tree's selection changes, UpdateResult runs
 * UpdateResultInternal, which drops folder and namespace items, applies the optional validity
 * filter and publishes a reused result list. GetHmiLinkFromDialogItem builds a link for a selected
 * item from its chain of ancestors. FindPreselected does the reverse, walking down the tree to
 * locate the item a link points at, with FindWithoutVm, FindDsVar and FindVariableModel for the
 * variable cases. CreateWithPreselectedLink resolves the preselection before building the dialog
 * through Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Implementation;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.SelectVariableDialog;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.Core.Gettext;
using LibraryModel = RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using LibraryElementPathLinkParts = RALROVO.SharkPLC.IDE.Definitions.LibraryElementPathLinkParts;
using HmiLink = RALROVO.SharkPLC.IDE.Definitions.HmiLink;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog
{
	/// <summary>
	/// Dialog logic for selecting HMI variables
	/// </summary>
	public class SelectHmiVariableDialog
		: SelectVariableDialogBase<SelectHmiVariableResult>
	{

		/// <summary>
		/// Single result instance reused for the dialog's lifetime: it is cleared on every update
		/// and only exposed through Result when the update produced a result. Its InsertIn is kept
		/// equal to the tree's InsertIn.
		/// </summary>
		private SelectHmiVariableResult m_Result;

		/// <summary>
		/// Optional predicate from the caller. When set, every selected item must pass it,
		/// otherwise the dialog shows an error and has no result.
		/// </summary>
		private Func<IDialogItemWrapper, bool> m_ValidityFilter;

		#region HintMessage Property

		private string m_HintMessage;
		/// <summary>
		/// Reset to null at the start of every result update.
		/// </summary>
		public string HintMessage
		{
			get { return m_HintMessage; }
			set { DoPropertyChange(ref m_HintMessage, "HintMessage", value); }
		}

		#endregion

		#region ErrorMessage Property

		private string m_ErrorMessage;
		/// <summary>
		/// Besides raising the change notification, the setter asks WPF to re-evaluate CanExecute
		/// on all commands, so command availability follows the new error state.
		/// </summary>
		public string ErrorMessage
		{
			get { return m_ErrorMessage; }
			set
			{
				DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
				System.Windows.Input.CommandManager.InvalidateRequerySuggested();
			}
		}

		#endregion

		/// <summary>
		/// Typed view of the base tree. The constructor only accepts this tree type, so the cast
		/// matches the object passed in.
		/// </summary>
		public SelectHmiVariableDialogTreeView VariableTree => base.VariableTree as SelectHmiVariableDialogTreeView;



		/// <summary>
		/// Order matters: m_Result reads InsertIn from VariableTree, so the base constructor must
		/// have stored the tree first. Commands are registered before the first UpdateResult, which
		/// needs m_Result to exist.
		/// </summary>
		public SelectHmiVariableDialog(
			SelectHmiVariableDialogTreeView variableTree,
			Func<IDialogItemWrapper, bool> validityFilter = null)
			: base(variableTree)
		{
			m_Result = new SelectHmiVariableResult { InsertIn = VariableTree.InsertIn };
			m_ValidityFilter = validityFilter;


			InitializeCommands();
			UpdateResult();
		}

		void InitializeCommands()
		{
			// Clears every filter in the current filter tree. Each clear that returns a
			// CommandContext is awaited before the next one starts, so the clears run one after
			// another.
			var clearCommandModel = new RoutedCommandModel<object>(
				BaseCommands.ClearFilterValues,
				async x =>
				{
					FilterBase firstFilter = VariableTree.CurrentFilter;

					if (firstFilter != null)
					{
						foreach (FilterBase f in firstFilter.DescendantsAndSelf())
						{
							var commandContext = Helper.ClearFilterValue(f) as CommandContext;

							if (commandContext != null)
							{
								await commandContext.AttachConfigureAwait();
							}
						}
					}
				},
				x =>
				{
					// If the default view is not a ListCollectionView, currentView is null, "null
					// == 0" is false and the command stays disabled.
					var currentView = CollectionViewSource.GetDefaultView(VariableTree.FlatView) as ListCollectionView;

					// Enabled only when some filter is active and the flat view is empty, so the
					// clear is offered when filtering has hidden every item.
					return Helper.AnyChildIsFiletring(VariableTree.CurrentFilter) && currentView?.Count == 0;
				});

			CommandList.AddRange(clearCommandModel);
		}

		/// <summary>
		/// Only forwards to the base implementation.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
		}

		protected override void VariableTree_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.VariableTree_PropertyChanged(sender, e);

			// Keeps the result's InsertIn in step when the tree's value changes after
			// construction.
			if (e.PropertyName == nameof(VariableTree.InsertIn))
			{
				m_Result.InsertIn = VariableTree.InsertIn;
			}
		}

		#region VariableTree - Event Handler(s)

		protected override void VariableTree_OnChildrenSelectionChanged(object sender, ChildrenSelectionEventArgs e)
		{
			base.VariableTree_OnChildrenSelectionChanged(sender, e);
			// Every selection change recomputes the result from scratch.
			UpdateResult();
		}

		#endregion

		/// <summary>
		/// Always starts from a cleared state, so a stale error, hint or result never survives a
		/// new selection.
		/// </summary>
		protected override void UpdateResultInternal()
		{
			m_Result.Clear();
			HasResult = false;
			Result = null;

			HintMessage = null;
			ErrorMessage = null;

			// Folder (DummyWrapper) and namespace rows are structural and can never be part of a
			// result, even if the user selected them.
			var selectedItems = SelectedViews
				.Select(view => view.WrappedItem)
				.OfType<IDialogItemWrapper>()
				.Where(item => !(item is DummyWrapper) && !(item is NamespaceWrapper) && !(item is DataSourceNamespaceWrapper))
				.ToList();

			if (selectedItems.Count > 0)
			{
				// All-or-nothing: with three selected items of which one fails the filter, the
				// error is set, HasResult stays false and Result stays null.
				if (m_ValidityFilter != null && !selectedItems.All(m_ValidityFilter))
				{
					ErrorMessage = GT._("Wrong variables are selected, please select something else");
				}
				else
				{
					// In single-selection mode only the first selected item is taken, even if the
					// view reports several.
					if (DataSelectionMode == DataGridSelectionMode.Single)
					{
						m_Result.Add(selectedItems.First());
					}
					else
					{
						m_Result.AddRange(selectedItems);
					}
					HasResult = true;
				}
			}

			if (HasResult)
			{
				Result = m_Result;
				// Saves the tree path of the last item in the result.
				if (Result.Count > 0) { VariableTree.SavePath(Result[Result.Count - 1]); }
			}
		}

		/// <summary>
		/// Drops the filter delegate and result list after the base has disposed; the dialog must
		/// not be updated after this.
		/// </summary>
		protected override void OnDisposing()
		{
			base.OnDisposing();

			m_ValidityFilter = null;
			m_Result = null;
		}

		/// <summary>
		/// get <see cref="HmiLinkBase"/> from <paramref name="dialogItem"/>
		/// </summary>
		/// <param name="dialogItem">selected <see cref="IDialogItemWrapper"/></param>
		public static HmiLinkBase GetHmiLinkFromDialogItem(IDialogItemWrapper dialogItem)
		{
			// collect parents up to the root item
			var parents = new List<IDialogItemWrapper>();
			// At the end of the loop lastParent is the root item. The parents list holds the
			// ancestors nearest-first and skips folder wrappers; when the root is not a folder it
			// is the last entry. Example: variable V under program P under device D under terminal
			// root T gives parents = [P, D, T].
			IDialogItemWrapper lastParent = dialogItem;
			while (lastParent.Parent != null)
			{
				if (!(lastParent.Parent is DummyWrapper))
				{ parents.Add(lastParent.Parent); }

				lastParent = lastParent.Parent;
			}

			// A selected controller or data-source device becomes a link to the device itself;
			// other device types fall through to the rules below.
			if (dialogItem is DeviceWrapper deviceWrapper)
			{
				Item deviceItem = deviceWrapper.Item;

				if (deviceItem?.IsAnyItemOf("controller", "dataSource") == true)
				{
					return new DeviceLink(deviceItem);
				}
			}

			// Under a device root the link kind depends on the device type. If no case matches,
			// the method returns null here without trying the later rules.
			if (lastParent is DeviceWrapper deviceParentWrapper)
			{
				var deviceRef = deviceParentWrapper.ItemReference;

				Item io = (lastParent as DeviceWrapper).Item;
				if (io != null)
				{
					bool isTerminal = false;
					// With a terminal root, the entry before the root in parents is the device
					// directly below the terminal. In the example [P, D, T], index Count-2 = 1
					// picks D. That device then decides the link kind, and the link is wrapped
					// together with it in a chain link.
					if (io.TypeId == "terminal"
						&& (parents.ElementAtOrDefault(parents.Count - 2) is DeviceWrapper))
					{
						DeviceWrapper terminal = parents.ElementAtOrDefault(parents.Count - 2) as DeviceWrapper;
						deviceRef = terminal.ItemReference;
						io = terminal.Item;
						isTerminal = true;
					}

					if (io.TypeId == "controller") // Program/Variable
					{
						if (dialogItem is VariableWrapper varWrapper)
						{
							// The nearest program ancestor supplies the program reference for the
							// variable link.
							var progRef = parents.OfType<ProgramWrapper>()
								.Select(p => p.ProgramReference)
								.FirstOrDefault();

							if (progRef != null)
							{
								// Global variables are not bound to a program, so the program
								// reference is dropped even when a program ancestor exists.
								if (varWrapper.Model?.VariableParentOrSelf.IsGlobVar() == true)
								{
									progRef = null;
								}
							}

							var varLink = new VariableModelLink(varWrapper.ModelReference, progRef);

							if (isTerminal)
							{ return new PlcVariableLink(io, varLink); }

							return varLink;
						}

						if (dialogItem is ProgramWrapper)
						{
							var progLink = new ProgramLink((dialogItem as ProgramWrapper).ProgramReference);

							if (isTerminal)
							{ return new PlcProgramLink(io, progLink); }

							return progLink;
						}
					}

					if (io.TypeId == "dataSource")
					{
						if (dialogItem is IDialogItemWrapperWithDataSourceVariable dataSourceVariableWrapper)
						{
							// Built from the item's id, field path, module and type name, plus the
							// name of the nearest data-source program ancestor, or null when there
							// is none.
							var varLink = new ExternalVariableLink(
												dataSourceVariableWrapper.SharkVarId,
												dataSourceVariableWrapper.FieldPath,
												dataSourceVariableWrapper.ModuleName,
												dataSourceVariableWrapper.Type.GetFullNameIdentifier(),
												parents.OfType<DataSourceProgramWrapper>()
													.Select(p => p.Program.GetFullNameIdentifier())
													.FirstOrDefault());

							// For enum types the link carries default state mappings that pair
							// each enum value with its name.
							if (dataSourceVariableWrapper.Type is EnumSection enm)
							{
								varLink.AddMetadata(new ExternalVariableLinkMetadata_StateMappings(
									"DefaultEnumStates",
									new LibraryModel.StateMappings(
										LibraryModel.StateMappingType.Value, enm.ValueNames.Select(
											valueName => new LibraryModel.StateMapping
											{
												MappingType = LibraryModel.StateMappingType.Value,
												Value = valueName.Val,
												Text = valueName.Name
											}
										)
									)));
							}

							if (isTerminal)
							{ return new DataSourceVariableLink(io, varLink); }

							return varLink;
						}


						if (dialogItem is DataSourceProgramWrapper dataSourceProgramWrapper)
						{
							var progLink = new ExternalProgramLink(dataSourceProgramWrapper.Program.GetFullNameIdentifier(), null);

							if (isTerminal)
							{ return new DataSourceProgramLink(io, progLink); }

							return progLink;
						}
					}
				}

				// Reached when the root device has no item, or when neither the device type nor
				// the item kind matched.
				return null;
			}

			// Variable outside any device tree. The program reference is chosen the same way as in
			// the controller case.
			if (dialogItem is VariableWrapper fnVarWrapper)
			{
				var progRef = parents.OfType<ProgramWrapper>()
					.Select(p => p.ProgramReference)
					.FirstOrDefault();

				if (progRef != null)
				{
					if (fnVarWrapper.Model?.VariableParentOrSelf.IsGlobVar() == true)
					{
						progRef = null;
					}
				}

				return new VariableModelLink(fnVarWrapper.ModelReference, progRef);
			}


			// Library paths are built only when both the root and the selected item are library
			// elements.
			if (lastParent is LibraryElementWrapper
				&& dialogItem is LibraryElementWrapper)
			{
				var path = new List<LibraryElementPathPart>();

				// TakeWhile drops the root and Reverse gives root-down order, and the selected
				// item is appended last. Only library-element wrappers become path parts.
				foreach (LibraryElementWrapper elementWrapper in parents.TakeWhile(p => p != lastParent).Reverse()
					.Concat(new IDialogItemWrapper[] { dialogItem }).OfType<LibraryElementWrapper>())
				{
					if (elementWrapper is LibraryElementArrayItemWrapper arrayItemWrapper)
					{
						// An array item replaces the element part just before it when both refer
						// to the same element. Example: parts [A] followed by item A[2] end as
						// [ArrayIndexPart(A, [2])].
						var elementPart = path.LastOrDefault() as LibraryElementPathLinkParts.LibraryElementPart;
						if (elementPart != null
							&& Equals(elementPart.TargetReference, elementWrapper.ElementReference))
						{ path.Remove(elementPart); }

						path.Add(new LibraryElementPathLinkParts.ArrayIndexPart(
							elementWrapper.ElementReference, (elementWrapper as LibraryElementArrayItemWrapper).Indexes));
					}
					else
					{
						// A function-block part records whether it is a super block; this flag is
						// used again when the path is resolved back in FindPreselected.
						path.Add(new LibraryElementPathLinkParts.LibraryElementPart(
							elementWrapper.ElementReference, elementWrapper is LibraryElementFbWrapper fb && fb.IsSuperBlock));
					}
				}

				if (path.Count > 0)
				{ return new LibraryElementPathLink(path); }
			}



			// Dataset instances are linked through the nearest dataset ancestor's reference; that
			// reference is null when no dataset ancestor exists.
			if (dialogItem is InstanceModelWrapper datasetInstance)
			{
				return new HmiLink.DatasetInstanceLink(
					parents.OfType<DatasetWrapper>().Select(w => w.ItemReference).FirstOrDefault(),
					datasetInstance.Model);
			}


			return null;
		}


		/// <summary>
		/// validationFilter decides which selections are valid results, while visibilityFilter goes
		/// to the tree and decides which items are shown.
		/// </summary>
		public static SelectHmiVariableDialog Create(IEnumerable<IDialogItemWrapper> rootVariables,
			IDialogItemWrapper preselectedItem = null,
			DataGridSelectionMode selectionMode = DataGridSelectionMode.Single,
			Func<IDialogItemWrapper, bool> validationFilter = null,
			Func<IDialogItemWrapper, bool> visibilityFilter = null,
			ItemReference saveObject = null,
			bool canInsertIn = false)
		{
			return new SelectHmiVariableDialog(
					new SelectHmiVariableDialogTreeView(rootVariables, preselectedItem, selectionMode, saveObject, canInsertIn, visibilityFilter),
					validationFilter);
		}

		public static SelectHmiVariableDialog CreateWithPreselectedLink(IEnumerable<IDialogItemWrapper> rootVariables,
			HmiLinkBase preselectedItem,
			DataGridSelectionMode selectionMode = DataGridSelectionMode.Single,
			Func<IDialogItemWrapper, bool> validationFilter = null,
			Func<IDialogItemWrapper, bool> visibilityFilter = null,
			ItemReference saveObject = null,
			bool canInsertIn = false)
		{

			IDialogItemWrapper secondaryCache;
			// An exact match is preferred. Otherwise the deepest partial match that
			// FindPreselected reported is preselected, which may also be null.
			IDialogItemWrapper preSelected = FindPreselected(preselectedItem, rootVariables, out secondaryCache) ?? secondaryCache;
			return Create(rootVariables, preSelected, selectionMode, validationFilter, visibilityFilter, saveObject, canInsertIn);
		}

		/// <summary>
		/// Returns the item the link points at, or null. secondaryResult receives the closest item
		/// reached on the way: a containing device, program, array or variable, or a program whose
		/// name matched when its reference or module did not. Callers can fall back to it.
		/// </summary>
		public static IDialogItemWrapper FindPreselected(HmiLinkBase link, IEnumerable<IDialogItemWrapper> rootVariables,
			out IDialogItemWrapper secondaryResult)
		{
			secondaryResult = null;

			// A null link, or no roots to search, yields null in both outputs.
			if (link == null || rootVariables == null
				|| !rootVariables.Any())
			{ return null; }

			// Device links only narrow the search. A chain link continues below its device, with
			// its inner link as the target.
			if (link is DeviceLink)
			{
				var deviceRef = (link as DeviceLink).ItemReference;

				if (deviceRef == null)
				{ return secondaryResult; }

				// The device is searched only when every root is a device; otherwise only the
				// chain unwrapping below applies.
				if (rootVariables.All(v => v is DeviceWrapper))
				{
					var deviceWrapper = rootVariables
						.OfType<DeviceWrapper>().FirstOrDefault(v => deviceRef.Equals(v.ItemReference));

					if (deviceWrapper == null)
					{ return secondaryResult; }

					// A plain device link is resolved by the device itself. A chain link keeps the
					// device as the fallback and searches its children.
					if (!(link is IHmiChainLink))
					{ return deviceWrapper; }

					secondaryResult = deviceWrapper;
					rootVariables = deviceWrapper.Children;
				}

				if (link is IHmiChainLink)
				{
					link = (link as IHmiChainLink).InnerLink;
				}
			}

			if (link is VariableModelLink)
			{
				var variableModelLink = link as VariableModelLink;

				// Variable links are resolved only from the folder level, where every root is a
				// DummyWrapper; otherwise this block is skipped.
				if (rootVariables.All(v => v is DummyWrapper))
				{
					var programRef = variableModelLink.ProgramReference;

					if (programRef != null)
					{
						var programFolder = rootVariables.FirstOrDefault(
							f => f.Name == VariableDialogManager.ProgramsFolderName) as IDialogItemWrapperWithChildren;

						if (programFolder == null)
						{ return null; }

						// An identical program reference wins and stops the search. A program with
						// only the same full name is taken provisionally, and the last one found
						// is kept if no identical match appears.
						ProgramWrapper programWrapper = null;
						foreach (var program in programFolder.Children.OfType<ProgramWrapper>())
						{
							var otherRef = program.ProgramReference;

							if (otherRef != null)
							{
								if (otherRef.Equals(programRef))
								{
									programWrapper = program;
									break;
								}
								else if (otherRef.FullNameIdentifier
									.Equals(programRef.FullNameIdentifier))
								{
									programWrapper = program;
								}
							}
						}

						if (programWrapper == null)
						{ return null; }

						rootVariables = programWrapper.Children;
						secondaryResult = programWrapper;
					}
					else
					{
						// Variables without a program may be global or hardware variables, so both
						// folders are searched together when both exist.
						var globalFolder = rootVariables.FirstOrDefault(
							f => f.Name == VariableDialogManager.GlobalVariablesFolderName) as IDialogItemWrapperWithChildren;

						var hwFolder = rootVariables.FirstOrDefault(
							f => f.Name == VariableDialogManager.HwVariablesFolderName) as IDialogItemWrapperWithChildren;

						if (globalFolder != null && hwFolder != null)
						{
							rootVariables = globalFolder.Children.Concat(hwFolder.Children);
						}
						else if (globalFolder != null)
						{
							rootVariables = globalFolder.Children;
						}
						else if (hwFolder != null)
						{
							rootVariables = hwFolder.Children;
						}
						else
						{
							rootVariables = Enumerable.Empty<IDialogItemWrapper>();
						}
					}

					// A resolved variable model allows matching by reference; without one,
					// matching falls back to identifiers and the field path.
					var targetModel = variableModelLink.TargetModel;
					if (targetModel != null)
					{
						return FindVariableModel(rootVariables, targetModel);
					}
					else
					{
						return FindWithoutVm(rootVariables, variableModelLink);
					}
				}
			}

			if (link is LibraryElementPathLink)
			{
				var pathLink = link as LibraryElementPathLink;

				var levelItems = rootVariables;

				IDialogItemWrapper lastSrlizedParent = null;

				// Walks the path one part per tree level. Each matched item becomes the fallback,
				// and its children become the next level to search.
				foreach (var child in pathLink.Children)
				{
					IIdentifier searched = child.NameIdentifier;

					if (child is LibraryElementPathLinkParts.LibraryElementPart
						|| child is LibraryElementPathLinkParts.UnresolvedLibraryElementPart)
					{
						// A super-block part matches the first super-block function block on the
						// level, whatever its name.
						if ((child is LibraryElementPathLinkParts.LibraryElementPart
								&& (child as LibraryElementPathLinkParts.LibraryElementPart).IsSuperBlock)
							|| (child is LibraryElementPathLinkParts.UnresolvedLibraryElementPart
								&& (child as LibraryElementPathLinkParts.UnresolvedLibraryElementPart).IsSuperBlock))
						{

							lastSrlizedParent = levelItems.OfType<LibraryElementFbWrapper>()
								.FirstOrDefault(w => w.IsSuperBlock);
						}
						else
						{
							// A compound name is compared by its last segment; a simple name is
							// compared by its canonical form.
							lastSrlizedParent = levelItems.OfType<LibraryElementWrapper>()
								.FirstOrDefault(w =>
								{
									var elementRef = w.ElementReference;
									if (elementRef != null)
									{
										IIdentifier nameId = elementRef.GetNameIdentifier();
										if (nameId != null)
										{
											if (nameId is ICompoundIdentifier compound)
											{ return searched.Equals(((IEnumerable<IIdentifier>)compound).LastOrDefault()); }

											return searched.Equals(nameId.CanonicalForm);
										}
									}
									return false;
								});
						}
					}

					if (child is LibraryElementPathLinkParts.UnresolvedArrayIndexPart
						|| child is LibraryElementPathLinkParts.ArrayIndexPart)
					{
						// Array parts first locate the array element by name, then the child item
						// whose index sequence is equal element by element.
						searched = child is LibraryElementPathLinkParts.ArrayIndexPart
							? (child as LibraryElementPathLinkParts.ArrayIndexPart).ArrayName
							: (child as LibraryElementPathLinkParts.UnresolvedArrayIndexPart).ArrayName;

						var element = levelItems.OfType<LibraryElementWrapper>()
							.FirstOrDefault(w =>
							{
								var elementRef = w.ElementReference;
								if (elementRef != null)
								{
									IIdentifier nameId = elementRef.GetNameIdentifier();
									if (nameId != null)
									{
										if (nameId is ICompoundIdentifier compound)
										{ return searched.Equals(((IEnumerable<IIdentifier>)compound).LastOrDefault()); }

										return searched.Equals(nameId.CanonicalForm);
									}
								}
								return false;
							});

						if (element == null)
						{ return null; }

						// The array itself becomes the fallback even if the requested index is not
						// found below it.
						secondaryResult = element;

						IEnumerable<int> indexes = (child is LibraryElementPathLinkParts.ArrayIndexPart
							? (child as LibraryElementPathLinkParts.ArrayIndexPart).Indexes
							: (child as LibraryElementPathLinkParts.UnresolvedArrayIndexPart).Indexes);

						lastSrlizedParent = element.Children.OfType<LibraryElementArrayItemWrapper>()
							.FirstOrDefault(arrCh => arrCh.Indexes.SequenceEqual(indexes));
					}

					// On any unmatched part the method returns null, and secondaryResult holds the
					// deepest item matched so far.
					if (lastSrlizedParent == null)
					{ return null; }

					secondaryResult = lastSrlizedParent;
					levelItems = null;
					if (lastSrlizedParent is IDialogItemWrapperWithChildren)
					{ levelItems = (lastSrlizedParent as IDialogItemWrapperWithChildren).Children; }
				}

				return lastSrlizedParent;
			}

			if (link is IHmiProgramLink)
			{
				// At the folder level, programs are looked up inside the programs folder.
				if (rootVariables.All(v => v is DummyWrapper))
				{
					var programRoot = rootVariables.FirstOrDefault(
							f => f.Name == VariableDialogManager.ProgramsFolderName) as IDialogItemWrapperWithChildren;

					if (programRoot != null)
					{
						rootVariables = programRoot.Children;
					}
				}
				if (link is ProgramLink)
				{
					var programRef = (link as ProgramLink).ProgramReference;
					if (programRef == null)
					{ return null; }

					// An identical reference returns at once. A name-only match is kept as the
					// fallback, so the result is null with a fallback.
					foreach (var programWrapper in rootVariables.OfType<ProgramWrapper>())
					{
						var otherRef = programWrapper.ProgramReference;
						if (otherRef != null)
						{
							if (otherRef.Equals(programRef))
							{
								return programWrapper;
							}
							else if (otherRef.FullNameIdentifier
								.Equals(programRef.FullNameIdentifier))
							{
								secondaryResult = programWrapper;
							}
						}
					}

					return null;
				}
				else if (link is ExternalProgramLink)
				{
					var programName = (link as ExternalProgramLink).NameIdentifier;
					if (programName == null)
					{ return null; }

					var moduleName = (link as ExternalProgramLink).ModuleName;
					foreach (var programWrapper in rootVariables.OfType<DataSourceProgramWrapper>())
					{
						var otherName = programWrapper.Program?.GetFullNameIdentifier();
						if (otherName != null && otherName.Equals(programName))
						{
							// An exact match needs both the program name and a non-null module
							// name to be equal; a name-only match becomes the fallback.
							if (moduleName != null
								&& string.Equals(moduleName, programWrapper.ModuleName))
							{
								return programWrapper;
							}
							else
							{
								secondaryResult = programWrapper;
							}
						}
					}
				}
			}

			if (link is ExternalVariableLink)
			{
				var externalLink = link as ExternalVariableLink;

				// External variables are resolved only from the folder level, in the same way as
				// model variable links.
				if (rootVariables.All(v => v is DummyWrapper))
				{
					var programName = externalLink.ProgramName;
					if (programName != null)
					{
						var programFolder = rootVariables.FirstOrDefault(
							f => f.Name == VariableDialogManager.ProgramsFolderName) as IDialogItemWrapperWithChildren;
						if (programFolder == null)
						{ return null; }

						var moduleName = (link as ExternalVariableLink).ModuleName;
						DataSourceProgramWrapper last = null;
						// Among programs with the given name, the first one whose module also
						// matches wins. Otherwise the last name match is used.
						foreach (var dsProgW in programFolder.Children.OfType<DataSourceProgramWrapper>())
						{
							var otherName = dsProgW.Program?.GetFullNameIdentifier();
							if (otherName != null && otherName.Equals(programName))
							{
								last = dsProgW;
								if (moduleName != null
									&& string.Equals(moduleName, dsProgW.ModuleName))
								{ break; }
							}
						}
						if (last == null)
						{ return null; }

						secondaryResult = last;
						rootVariables = last.Children;
					}
					else
					{
						var globalFolder = rootVariables.FirstOrDefault(
							f => f.Name == VariableDialogManager.GlobalVariablesFolderName) as IDialogItemWrapperWithChildren;

						var hwFolder = rootVariables.FirstOrDefault(
							f => f.Name == VariableDialogManager.HwVariablesFolderName) as IDialogItemWrapperWithChildren;

						if (globalFolder != null && hwFolder != null)
						{
							rootVariables = globalFolder.Children.Concat(hwFolder.Children);
						}
						else if (globalFolder != null)
						{
							rootVariables = globalFolder.Children;
						}
						else if (hwFolder != null)
						{
							rootVariables = hwFolder.Children;
						}
						else
						{
							rootVariables = Enumerable.Empty<IDialogItemWrapper>();
						}
					}

					// The variable search starts below the chosen program, or in the global and
					// hardware folders.
					return FindDsVar(rootVariables, externalLink.SharkVarId, externalLink.FieldPath, externalLink.ModuleName);
				}
			}

			// if nothing was found
			return null;
		}

		/// <summary>
		/// Finds a variable by identifier when no variable model is available. The first phase
		/// locates the variable, following namespaces whose names are prefixes of its id. The
		/// second phase descends the field path. When only part of the way can be followed, the
		/// deepest item reached is returned.
		/// </summary>
		private static IDialogItemWrapper FindWithoutVm(IEnumerable<IDialogItemWrapper> rootVariables, VariableModelLink vmLink)
		{
			var varId = vmLink.SharkVarId.AsCompound();
			var @fixed = vmLink.FieldPath.AsCompound();

			IDialogItemWrapper candidate = null;

			foreach (var wrapper in rootVariables)
			{
				if (wrapper is NamespaceWrapper)
				{
					var nspNameId = (wrapper as NamespaceWrapper).NamespaceReference.FullNameIdentifier;
					// A namespace is entered only when its full name is a prefix of the variable's
					// id. At each level the first child namespace that is a prefix, or the first
					// variable with an equal id, is taken.
					if (varId.StartsWith(nspNameId))
					{
						candidate = wrapper;

						var nsWrapper = wrapper as NamespaceWrapper;
						while (nsWrapper != null)
						{
							var children = nsWrapper.Children;
							nsWrapper = null;
							foreach (var child in children)
							{
								if (child is NamespaceWrapper)
								{
									var childNspNameId = (child as NamespaceWrapper).NamespaceReference.FullNameIdentifier;
									if (varId.StartsWith(childNspNameId))
									{
										nsWrapper = child as NamespaceWrapper;
										candidate = child;
										break;
									}
								}
								if (child is IDialogItemWrapperWithVariableModel)
								{
									var vmWrapper = child as IDialogItemWrapperWithVariableModel;
									if (vmWrapper.ModelReference.EnclosingGlobalOrSelfIdentifier.Equals(varId))
									{
										candidate = vmWrapper;
										break;
									}
								}
							}
							// Stops descending once a variable is found; otherwise the candidate
							// may remain a namespace.
							if (candidate is IDialogItemWrapperWithVariableModel)
							{ break; }
						}

						if (candidate is IDialogItemWrapperWithVariableModel)
						{ break; }
					}
				}
				// same level
				if (wrapper is IDialogItemWrapperWithVariableModel)
				{
					var vmWrapper = wrapper as IDialogItemWrapperWithVariableModel;
					var varInfoRef = vmWrapper.ModelReference.EnclosingGlobalOrSelfIdentifier;

					if (varInfoRef.Equals(varId))
					{
						candidate = vmWrapper;
						break;
					}
				}
			}

			if (candidate == null)
			{ return null; }

			if (@fixed != null && candidate is IDialogItemWrapperWithVariableModel)
			{
				// startDepth is the least number of leading field-path segments a child must share
				// with the target to be accepted.
				int startDepth = 1;
				var next = candidate;
				while (next != null)
				{
					var children = (next as IDialogItemWrapperWithChildren)
										.Children.OfType<IDialogItemWrapperWithVariableModel>();
					next = null;

					foreach (var vmW in children)
					{
						var chModelFixed = IdentifierHelpers.Parse(vmW.Model.FieldPath).AsCompound();

						// match counts the leading segments the child's path shares with the
						// target path, up to the shorter of the two.
						int match = 0;
						for (int i = 0; i < Math.Min(@fixed.Compounds.Length, chModelFixed.Compounds.Length); i++)
						{
							if (!@fixed.Compounds[i].Equals(chModelFixed.Compounds[i]))
							{
								break;
							}

							match++;
						}

						if (match > 0
							&& match >= startDepth)
						{
							// A child matching every target segment is returned at once; otherwise
							// the search descends into it.
							if (match == @fixed.Compounds.Length)
							{ return vmW; }

							candidate = next = vmW;
							// After accepting a child with n shared segments, children on the next
							// level must share at least n + 2. Example: a first match of 1
							// requires at least 3 on the next level. If no child qualifies, the
							// last accepted item is returned.
							startDepth = match + 2;
							break;
						}
					}
				}
			}

			return candidate;

		}

		/// <summary>
		/// Same two phases as FindWithoutVm, applied to data-source namespaces and data-source
		/// variables. The field path is followed by the children's display names.
		/// </summary>
		private static IDialogItemWrapper FindDsVar(IEnumerable<IDialogItemWrapper> rootVariables,
			IIdentifier sharkVarId, IIdentifier fieldPath, string moduleName)
		{
			IDialogItemWrapper candidate = null;

			ICompoundIdentifier varId = sharkVarId.AsCompound();

			foreach (var wrapper in rootVariables)
			{
				if (wrapper is DataSourceNamespaceWrapper)
				{
					var nspNameId = (wrapper as DataSourceNamespaceWrapper).Namespace.GetFullNameIdentifier();
					if (varId.StartsWith(nspNameId))
					{
						candidate = wrapper;

						var nsWrapper = wrapper as DataSourceNamespaceWrapper;
						while (nsWrapper != null)
						{
							var children = nsWrapper.Children;
							nsWrapper = null;
							foreach (var child in children)
							{
								if (child is DataSourceNamespaceWrapper)
								{
									var childNspNameId = (child as DataSourceNamespaceWrapper).Namespace.GetFullNameIdentifier();
									if (varId.StartsWith(childNspNameId))
									{
										nsWrapper = child as DataSourceNamespaceWrapper;
										candidate = child;
										break;
									}
								}
								if (child is IDialogItemWrapperWithDataSourceVariable)
								{
									var dsVarWrapper = child as IDialogItemWrapperWithDataSourceVariable;
									// Data-source variables are compared by their full id, not by
									// an enclosing identifier.
									if (dsVarWrapper.SharkVarId.Equals(sharkVarId))
									{
										candidate = child;
										break;
									}
								}
							}
							if (candidate is IDialogItemWrapperWithDataSourceVariable)
							{ break; }
						}

						if (candidate is IDialogItemWrapperWithDataSourceVariable)
						{ break; }
					}
				}
				// same level
				if (wrapper is IDialogItemWrapperWithDataSourceVariable)
				{
					var dsVarWrapper = wrapper as IDialogItemWrapperWithDataSourceVariable;
					var sharkVarRef = dsVarWrapper.SharkVarId;

					if (sharkVarRef.Equals(sharkVarId))
					{
						candidate = dsVarWrapper;
						break;
					}
				}
			}

			if (candidate == null)
			{ return null; }

			if (fieldPath != null)
			{
				ICompoundIdentifier @fixed = fieldPath.AsCompound();

				IDialogItemWrapper lastW = candidate;
				// Each segment of the field path selects the child whose name equals it, ignoring
				// case under the invariant culture.
				foreach (var step in @fixed.Value)
				{
					// Stops when the current item has no children, or when the previous segment
					// matched nothing, which leaves lastW null.
					if (!(lastW is IDialogItemWrapperWithChildren)) { break; }

					var children = (lastW as IDialogItemWrapperWithChildren).Children
									.OfType<IDialogItemWrapperWithDataSourceVariable>();
					lastW = null;

					foreach (var child in children)
					{
						if (string.Equals(child.Name, step, StringComparison.InvariantCultureIgnoreCase))
						{
							candidate = lastW = child;
							break;
						}
					}
				}
			}

			return candidate;
		}

		/// <summary>
		/// Finds a variable model by following its chain of variable models, as returned by
		/// GetParentsAndSelf, downward from start. The sequence is matched in order, one tree level
		/// per entry, after skipping skipCount leading entries. It returns the deepest item
		/// matched, which may be a namespace or a partial match, or null when nothing matched.
		/// </summary>
		private static IDialogItemWrapper FindVariableModel(IEnumerable<IDialogItemWrapper> start, VariableModel target, int skipCount = 0)
		{
			var toFind = VariableModel.GetParentsAndSelf(target).ToArray().Skip(skipCount).ToList();

			if (start == null || toFind.Count == 0)
			{ return null; }

			var currentRoot = start;
			IDialogItemWrapper lastPositive = null;

			LibraryElement firstModel = toFind[0].Variable;
			if (firstModel != null)
			{
				var namespacesToFind = new List<Namespace>();

				// Collects the namespaces enclosing the first variable, stopping below depth 1.
				// Reversing the list gives outermost-first order for the descent.
				while (firstModel.ParentElement is Namespace && firstModel.Depth > 1)
				{
					namespacesToFind.Add(firstModel.ParentElement as Namespace);
					firstModel = firstModel.ParentElement;
				}

				if (namespacesToFind.Count > 0)
				{
					namespacesToFind.Reverse();

					foreach (var nsp in namespacesToFind)
					{
						if (currentRoot == null)
						{ break; }

						if (currentRoot.Count() == 0)
						{ break; }

						var nspRef = nsp.GetRef();
						var newRoot = new List<IDialogItemWrapper>();

						// Every wrapper matching the namespace contributes its children, so
						// duplicate wrappers of one namespace are searched as one level.
						foreach (var namespaceWrapper in currentRoot.OfType<NamespaceWrapper>())
						{
							if (nspRef.Equals(namespaceWrapper.NamespaceReference))
							{
								lastPositive = namespaceWrapper;

								newRoot.AddRange(namespaceWrapper.Children);
							}
						}

						currentRoot = newRoot;
					}
				}
			}

			foreach (var vm in toFind)
			{
				if (currentRoot == null)
				{ break; }

				var vmRef = vm.GetRef();

				// Each model on the chain must be found by reference among the current level's
				// items. The first miss ends the search and keeps the deepest item found so far.
				var child = currentRoot.OfType<IDialogItemWrapperWithVariableModel>()
					.FirstOrDefault(ch => Equals(vmRef, ch.ModelReference));

				if (child == null)
				{ break; }

				if (child is IDialogItemWrapperWithChildren)
				{ currentRoot = (child as IDialogItemWrapperWithChildren).Children; }
				else
				{ currentRoot = null; }

				lastPositive = child;
			}

			return lastPositive;
		}

		/// <summary>
		/// Searches below a single item. Returns null when that item cannot have children.
		/// </summary>
		private static IDialogItemWrapper FindVariableModel(IDialogItemWrapper start, VariableModel target, int skipCount = 0)
		{
			if (start is IDialogItemWrapperWithChildren)
			{
				return FindVariableModel((start as IDialogItemWrapperWithChildren).Children, target, skipCount);
			}

			return null;
		}



	}
}
