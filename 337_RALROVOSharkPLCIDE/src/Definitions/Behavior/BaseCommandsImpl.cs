/*
 * Adds ST-specific behaviour to the IDE's compound commands: a global text search over ST code
 * units, a handler that opens an editor on a chosen search hit, and two stages of code unit
 * renaming. Each compound lists an RC.When entry and a contract step before its own action. The
 * actions read state that those contract steps hold in static contracts, such as the search text
 * and scope in GlobalSearchCommandContract, and the validity flag and old name in
 * RenameCommandContract. Renaming runs in two stages: the first chooses between a plain rename and
 * a refactor of the ST declaration, and the second runs after the rebuild and repoints data point
 * transformations from the old block name to the new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Refactor;
using RALROVO.ApplicationModel.Infrastructure;
using WpfControls = RALROVO.Controls.Wpf;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ConfigurationFile;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Definitions.VariableImporter;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Filters;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;
using RALROVO.SharkPLC.IDE.Definitions.ExceptionModel;

using RALROVO.Core.Gettext;

using RALROVO.ApplicationModel.Infrastructure.Design;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Controls.AddIn;
using RALROVO.SharkPLC.IDE.Definitions.SimulationConfiguration;
using RALROVO.SharkPLC.IDE.Views.StCodeEditor;
using ICSharpCode.AvalonEdit.Search;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
	internal static class BaseCommandsImpl
	{
		/// <summary>
		/// Selects which text patterns StDocContains builds: the declaration kind needs the name in
		/// a declaration-like context, while any other value matches the bare name anywhere.
		/// </summary>
		private enum SearchedType
		{
			Declaration_FunctionBlock_Function,
			Aplication_FunctionBlock_Function
		}


		/// <summary>
		/// Reports whether the document text holds name, compared case-insensitively; for a
		/// declaration search it only counts name preceded by a space and followed by a line break,
		/// a space or a colon, so a bare substring inside a longer identifier does not match.
		/// </summary>
		private static bool StDocContains(StDocument doc, SearchedType type, string name)
		{
			var structureTxt = new List<string>();
			switch (type)
			{
				case SearchedType.Declaration_FunctionBlock_Function:
					// For a name Foo this gives three patterns: " Foo" followed by
					// Environment.NewLine, " Foo " and " Foo:".
					var baseTxt = " {0}{1}";

					structureTxt.Add(string.Format(baseTxt,name, Environment.NewLine));
					structureTxt.Add(string.Format(baseTxt,name, " "));
					structureTxt.Add(string.Format(baseTxt,name, ":"));
					break;
				default:
					structureTxt.Add(name);
					break;
			}

			foreach (string stType in structureTxt)
			{
				// The whole document text is lower-cased again for every pattern, and the loop
				// returns on the first match, so the order of the patterns does not change the
				// result.
				if(doc.Document.Text.ToLowerInvariant().Contains(stType.ToLowerInvariant())) return true;
			}
			return false;
		}

		#region GlobalSearch

		/// <summary>
		/// Searches every ST code unit in the search scope and appends one GlobalSearchResult per
		/// match to GlobalSearchCommandContract.Results.
		/// </summary>
		[CommandImplementation]
		private static ICommand m_GlobalSearchCommandImplementation =
			CommandFactory.CreateCompound<object>(
				BaseCommands.GlobalSearch,
				new CommandPartColl<object>
				{
					RC.When(GlobalSearchCommandContract.ScopeCheck_2),
					GlobalSearchCommandContract.Search_3,
					new Action<object>(param =>
					{
						// The search runs only while a cancellation source exists and has not been
						// cancelled, so a command invoked without one adds no results.
						if (CommandContext.Current.CancelationSource == null ||
							CommandContext.Current.CancelationSource.IsCancellationRequested) return;
						// The scope items are expanded to all their descendants and filtered to ST
						// code units, and ToArray takes a snapshot of their documents before
						// searching starts.
						foreach (var stDoc in GlobalSearchCommandContract.SearchScope
							.SelectMany(x => x.DescendantsAndSelf())
							.OfType<Item>().Where(x => x.IsItem("codeunit") && x.Get(CodeUnitProperties.CodeUnitLanguageTypeProperty) == "st")
							.Select(x => (StDocument)x.GetDocument()).ToArray())
						{
							// MatchCase is negated because the factory takes an ignore-case flag.
							// SearchMode.RegEx treats the user's text as a regular expression, and
							// each document is searched from offset 0 across its full length.
							foreach (var result in SearchStrategyFactory.Create(GlobalSearchCommandContract.SearchInfo.Text, !GlobalSearchCommandContract.SearchInfo.MatchCase,
								GlobalSearchCommandContract.SearchInfo.WholeWord, SearchMode.RegEx).FindAll(stDoc.Document, 0, stDoc.Document.TextLength))
							{
								// Checked for each hit, so a cancelled search returns with the
								// results found so far left in Results.
								if (CommandContext.Current.IsCanceled())
								{
									return;
								}

								// The hit's whole line, trimmed, becomes the result name, and the
								// path shows its line number, for example "<item path> (12)".
								var line = stDoc.Document.GetLineByOffset(result.Offset);
								GlobalSearchCommandContract.Results.Add(new GlobalSearchResult
								{
									ScopeTypeText = GT._("ST Code"),
									SourceObjectName = stDoc.Document.GetText(line.Offset, line.Length).Trim(),
									SourceObject = result,
									SourceItem = stDoc.Parent,
									SourceObjectType = GT._("ST Code"),
									Path = string.Format("{0} ({1})", BaseCommandsImplGlobalSearch.GetItemPath(stDoc.Parent), line.LineNumber)
								});
							}
						}
					}),
				}, x => true);
		/// <summary>
		/// Opens the editor for the result's item and then highlights the hit, but only when the
		/// item's document is an StDocument and the stored object is an ISearchResult.
		/// </summary>
		[CommandImplementation]
		private static ICommand m_ShowGlobalSearchResultCommandImplementation =
			new RoutedCommandModel<GlobalSearchResult>(BaseCommands.ShowGlobalSearchResult, async result =>
			{
				if (result.SourceItem.GetDocument() is StDocument)
				{
					await result.SourceItem.Invoke(SolutionItemCommands.OpenEditor, null);
					if (result.SourceObject != null && result.SourceObject is ISearchResult)
					{
						// If the open editor is not a CodeEditorView, the editor stays open and
						// nothing is highlighted. Otherwise the highlight is queued at Input
						// priority, so it runs after the editor has finished opening.
						var editor = OpenEditorCommandContract.TryGetEditor(result.SourceItem) as CodeEditorView;
						if (editor != null)
							await
								Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Input,
									new Action(() => editor.CurrentGlobalSearchResults = new ISearchResult[] { (ISearchResult)result.SourceObject }));
					}
				}
			}, SolutionRules.GlobalSolutionCommandCanExecutePredicate);
		#endregion GlobalSearch

		#region RenameItem
		/// <summary>
		/// First rename stage for code units, run after the input check and refactor contract
		/// steps.
		/// </summary>
		[ItemDefinition]
		[Definition("codeunit")]
		private static IDefinitionChunk m_RenameItemCommandImplementation =
			ItemCommandDefinition.CreateCompound<Item, string>(
				BaseCommands.RenameItem,
				new ItemCommandPartColl<Item, string>
				{
					RC.When(RenameCommandContract.Rename_1_CheckInput),
					RenameCommandContract.Rename_2_Refactor,
					new Action<Item, string>((x, par) =>
					{
						// Acts only on a rename the contract has marked valid, and only on ST code
						// units.
						if (RenameCommandContract.IsRenameValid && x.Get(CodeUnitProperties.CodeUnitLanguageTypeProperty) == "st")
						{
							var renameAll = true;
							// The user is asked only when the document appears to declare the unit
							// under its current name.
							if (StDocContains((StDocument) x.GetDocument(), SearchedType.Declaration_FunctionBlock_Function, x.GetName()))
							{
								var mbResult = MessageBox.Show(SH.Format(GT._("Do you also want to rename the declaration of {0} in ST code unit?"),
											x.Get(CodeUnitProperties.CodeUnitKindProperty)), GT._("Rename ST code unit"), WpfControls.MessageBoxButton.YesNo);
								// A Yes answer clears renameAll and takes the refactor branch. No,
								// or a null result from the dialog, keeps the plain rename.
								if (mbResult != null && ((bool)mbResult)) renameAll = false;
							}

							if (renameAll)
							{
								// The plain rename runs only when that command can execute for the
								// new name; otherwise nothing is renamed here.
								if (x.CanInvoke(BaseCommands.RenameItemWithoutRefactor, par))
								{
									x.Invoke(BaseCommands.RenameItemWithoutRefactor, par);
								}
							}
							else
							{
								// The refactor gets the item's reference as the original and the
								// new name as its full name.
								var input = new CodeUnitRefactorChunk();
								input.Original = x.GetRef();
								input.FullName = par;
								RefactorCommands.Refactor.InvokeIfCan(input);
							}
						}
					})
				}, SolutionRules.ItemCommandCanExecutePredicate);
		/// <summary>
		/// Second rename stage, run after the rebuild contract steps, which updates device data
		/// points bound to the renamed block.
		/// </summary>
		[ItemDefinition]
		[Definition("codeunit")]
		private static IDefinitionChunk m_RenameItemCommandImplementation_projPhase3 =
			ItemCommandDefinition.CreateCompound<Item, string>(
				BaseCommands.RenameItem,
				new ItemCommandPartColl<Item, string>
				{
					RC.When(RenameCommandContract.Rename_5_Rebuild),
					RenameCommandContract.Rename_6_AfterRebuild,
					new Action<Item, string>((x, par) =>
					{
						if (RenameCommandContract.IsRenameValid && x.Get(CodeUnitProperties.CodeUnitLanguageTypeProperty) == "st")
						{
							var doc = (StDocument) x.GetDocument();
							// Every controller in the solution is scanned, not only the controller
							// that holds this code unit.
							var exec =
								GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<Item>()
									.WhereIsItem("controller")
									.ToArray();
							// A null result means no executable block FQN was found for the new
							// name, and no data points are changed.
							var newFqn = TextEditorRefactorTask.GetPerformChanges_GetExecutableBlockFQN(doc, x.GetName().AsIdentifier(true));
							if (newFqn != null)
							{
								foreach (var po in exec)
								{
									foreach (var node in po.Descendants().WhereIsItem("device").OfType<Item>())
									{
										foreach (var dp in node.Children)
										{
											var param = DataPointProperties.TransformParametersProperty.Get(dp);
											if (param != null && param.Transformation != null)
											{
												// The last segment is set to the old name, which
												// gives the FQN the data point was bound to before
												// the rename; for example, Lib.NewFb becomes
												// Lib.OldFb.
												var p = newFqn.Value;
												p[p.Length - 1] = RenameCommandContract.OldName;
												if (param.Transformation.FullNameIdentifier.Equals(p.AsIdentifier(false)))
												{
													// The new transformation is posted to the UI
													// context, so it is set asynchronously after this
													// loop, with the module name taken from the code
													// unit.
													GlobalContext.UIContext.Post(state =>
													{
														DataPointProperties.TransformParametersProperty.Set(dp,
															new TransformParameters(LibraryElementReference.Create(newFqn.AsIdentifier().EscapedValue,
																CompilationProperties.ModuleNameProperty.Get(x))));
													}, null);
												}
											}
										}
									}
								}
							}
						}
					})
				}, SolutionRules.ItemCommandCanExecutePredicate);
		#endregion RenameItem
	}
}
