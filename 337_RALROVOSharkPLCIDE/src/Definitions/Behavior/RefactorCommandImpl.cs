/*
 * Implements the RemoveGlobal command, which locates where the given global variables are used in
 * ST code before they are removed. For each resolved reference it asks TextEditorRefactorTask for
 * the change locations in every ST code unit. It then adds a GlobalSearchResult for each hit to
 * RemoveGlobalCommandContract.SearchResults, and these results are built the same way as in the
 * global search. The action runs after the OperationChecked and DataChecked contract steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Filters;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.UserMessageModel;
using RALROVO.SharkPLC.IDE.Definitions.ValidationModel;
using RALROVO.SharkPLC.IDE.Controls.AddIn;
using RALROVO.SharkPLC.IDE.Definitions.Communication.CodesysOpcUa;
using RALROVO.SharkPLC.IDE.Definitions.Communication.OpcUa;
using RALROVO.SharkPLC.IDE.Definitions.DeviceIoMapping;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.ApplicationModel.Infrastructure.Design;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions.ExceptionModel;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
	internal static class RefactorCommandImpl
	{
		[CommandImplementation]
		static ICommand m_RemoveGlobalCommandImplementation =
			CommandFactory.CreateCompound(
				RefactorCommands.RemoveGlobal,
				new CommandPartColl<IEnumerable<DeferredReference>>
				{
					RC.When(RemoveGlobalCommandContract.OperationChecked),
					RemoveGlobalCommandContract.DataChecked,
					new Action<IEnumerable<DeferredReference>>(references =>
						{
							// Collects the ST code units, including nested ones, once, so the same
							// set is reused for every reference.
							var codeUnits =
								GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<Item>()
									.WhereIsItem("codeunit")
									.SelectMany(x => x.DescendantsAndSelf())
									.OfType<Item>().Where(x => x.IsItem("codeunit") && x.Get(CodeUnitProperties.CodeUnitLanguageTypeProperty) == "st")
									.ToArray();

							foreach (var reference in references)
							{
								// References that are not resolved are skipped and produce no
								// results.
								if (reference.IsResolved)
								{
									var varChunk = new VariableRefactorChunk();
									varChunk.Original = reference;
									// Each returned change has a document and a segment, and the
									// segment's start is where the search below begins.
									var changesColl = TextEditorRefactorTask.GetReflectChanges(varChunk, codeUnits, true);
									var varName = reference.GetNamePlain();
									// Uses case-insensitive, not whole-word, regex matching on the
									// variable's plain name.
									var wholeSearch = ICSharpCode.AvalonEdit.Search.SearchStrategyFactory.Create(varName, true, false, ICSharpCode.AvalonEdit.Search.SearchMode.RegEx);
									foreach (var changes in changesColl)
									{
										var doc = changes.Document;
										// Only a short window is searched: the name length plus
										// five characters from the segment start. For the name
										// Speed that is 10 characters, so each hit lies at or just
										// after the change location.
										foreach (var result in wholeSearch.FindAll(doc.Document, changes.Segment.StartOffset, varName.Length + 5))
										{
											var line = doc.Document.GetLineByOffset(result.Offset);
											RemoveGlobalCommandContract.SearchResults.Add(new GlobalSearchResult
											{
												ScopeTypeText = GT._("ST Code"),
												SourceObjectName = doc.Document.GetText(line.Offset, line.Length).Trim(),
												SourceObject = result,
												SourceItem = doc.Parent,
												SourceObjectType = GT._("ST Code"),
												Path = string.Format("{0} ({1})", BaseCommandsImplGlobalSearch.GetItemPath(doc.Parent), line.LineNumber)
											});
										}
									}
								}
							}
						})
				}, x => true);
	}
}
