/*
 * Dialog logic that renames a variable or a code unit (function, function block or program). The
 * constructor builds a validator chain, sets the hint and title, and seeds NewName with the
 * current name. It also registers the Rename command and starts a background solution-wide search
 * for the old name, whose results fill SearchResultsView. The Rename command builds a refactor
 * chunk, awaits the shared Refactor command, then sets HasResult. That disables the command and,
 * when closing is allowed, raises CanClose.
 */
using System;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.Core.Gettext;
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;
using RALROVO.SharkPLC.IDE.Views.GlobalSearch;
using Void = RALROVO.ApplicationModel.Infrastructure.Void;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public sealed class RenameElementDialog : DialogLogicBase<bool>, ILocallyCommandable, ICanClose
	{
		/// <summary>
		/// Set once from the constructor; when false, CanClose stays false and no close hint is
		/// shown.
		/// </summary>
		private readonly bool m_InternalCanClose;
		private readonly DeferredReference m_Reference;
		private readonly Predicate<string> m_Validator;

		private string m_NewName;
		private bool m_IsCodeUnit;
		private bool m_IsRenaming;

		private bool m_HasError;
		private string m_ErrorMessage;
		private string m_HintMessage;

		public string NewName
		{
			get { return m_NewName; }
			set
			{
				ChangeProperty(ref m_NewName, value);
				// The validator also sets ErrorMessage as a side effect, so HasError and
				// ErrorMessage always describe the latest name.
				HasError = !m_Validator(m_NewName);
			}
		}

		public bool IsCodeUnit
		{
			get { return m_IsCodeUnit; }
			set { ChangeProperty(ref m_IsCodeUnit, value); }
		}

		public bool HasError
		{
			get { return m_HasError; }
			set { ChangeProperty(ref m_HasError, value); }
		}

		public string ErrorMessage
		{
			get { return m_ErrorMessage; }
			set { ChangeProperty(ref m_ErrorMessage, value); }
		}

		public string HintMessage
		{
			get { return m_HintMessage; }
			set { ChangeProperty(ref m_HintMessage, value); }
		}

		public bool CanClose
		{
			// True only for dialogs created with canClose after a rename has finished.
			get { return m_InternalCanClose && HasResult;}
		}

		public SimpleSearchResultsView SearchResultsView { get; }

		public RenameElementDialog(DeferredReference reference, bool canClose = false)
		{
			m_Reference = reference;
			m_InternalCanClose = canClose;
			// Must run before NewName is first assigned below, because the NewName setter calls
			// m_Validator.
			m_Validator = BuildValidator(m_Reference);
			m_HintMessage = SH.Format(GetRenameHint(reference), reference.GetNamePlain());

			SearchResultsView = new SimpleSearchResultsView();

			NewName = reference.GetNamePlain();
			IsCodeUnit = IsReferencingCodeUnit(m_Reference);

			SetTitle();

			CommandList.AddRange(new ICommand[]
			{
				new RoutedCommandModel<Void>(RefactorCommands.Rename,
				async (none) =>
				{
					// Repeats the CanExecute test inside the async handler so a second invocation
					// cannot start a rename while one is pending or done.
					if(m_IsRenaming || HasResult)
						return;
					m_IsRenaming = true;
					try
					{
						HintMessage = GT._("Renaming...");
						var chunk = CreateRefactorChunk();
						// HasResult is set only after the refactor completes, so m_IsRenaming
						// blocks a second rename while this one is running.
						await RefactorCommands.Refactor.Invoke(chunk);

						if(m_InternalCanClose)
							HintMessage = GT._("You may now close the dialog.");

						HasResult = true;
					}
					finally
					{
						// Reset even when the refactor throws; HasResult then stays false, so the
						// command becomes available again for a retry.
						m_IsRenaming = false;
					}
				},
				none => !m_IsRenaming && !HasResult && !HasError)
			});

			BeginSearch();
		}


		private void BeginSearch()
		{
			// Exact, case-sensitive whole-word search for the element's name across the solution,
			// run in the background.
			GlobalSearchInfo info = new GlobalSearchInfo
			{
				Text = m_Reference.Element.NameIdentifier.Value,
				MatchCase = true,
				WholeWord = true,
				Scope = GlobalSearchInfo.ScopeType.Solution,
				RegularExpression = string.Empty,
				IsBackgroundSearch = true
			};

			// The results are shown once the search command has ended; the callback reads the shared
			// GlobalSearchCommandContract.Results, not a value passed to it.
			BaseCommands.GlobalSearch.Invoke(info)
				.ContinueInContextPost(_ =>
				{
					List<GlobalSearchResult> results = GlobalSearchCommandContract.Results;
					SearchResultsView.SetResults(results);
				});
		}

		private void SetTitle()
		{
			// Uses the first DialogRoot in the "IDialog" UI context; if none is found, the title
			// is left unchanged.
			var module = GlobalContext.LookupManager.UIContextLookup["IDialog"].OfType<DialogRoot>().FirstOrDefault();
			if (module != null)
				module.Title = SH.Format(GT._("Rename {0}"), m_Reference.GetFullNamePlain());
		}

		private RefactorChunk CreateRefactorChunk()
		{
			// Code-unit path: the chunk carries the code unit, its project and the new name
			// escaped through CasePreservingIdentifier.
			if(IsCodeUnit)
			{
				var project = RefactorTask.GetProjectFor(m_Reference);
				var codeUnit = RefactorTask.GetCodeUnitFor(project, m_Reference);

				return new CodeUnitRefactorChunk
				{
					Original = codeUnit,
					FullName = CasePreservingIdentifier.Create(NewName).OptEscapedValue,
					ProjectChunk = new ProjectRefactorChunk
					{
						Original = project
					}
				};
			}

			string newName = NewName;
			string[] splittedName = Compiler.Compiler.ParseName(newName);


			// A single-part name is qualified with the reference's namespace. For example, "Speed"
			// under namespace "Motors" becomes "Motors.$Speed$". Dotted names, or references
			// without a namespace, pass through as typed.
			if(splittedName.Length < 2)
			{
				string nspace = m_Reference.GetNamespaceNoVersion();
				if(!string.IsNullOrEmpty(nspace))
				{
					newName = $"{nspace}.${splittedName[0]}$";
				}
			}

			return new VariableRefactorChunk
			{
				Original = m_Reference,
				FullName = newName
			};
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			// Only HasResult is forwarded here, and only when closing is allowed, since CanClose
			// depends on it.
			if(propertyName == nameof(HasResult) && m_InternalCanClose)
				RaisePropertyChanged(nameof(CanClose));
		}

		private Predicate<string> BuildValidator(DeferredReference reference)
		{
			// Each validator returns a validity flag and a reason; they run in list order.
			List<Func<string, (bool isValid, string reason)>> validators = new List<Func<string, (bool isValid, string reason)>>
			{
				name =>
				{
					var tempResult = SolutionRules.ValidateNameNotEmpty(name);
					return (tempResult.Item1, tempResult.Item2);
				},
				name =>
				{
					var tempResult = SolutionRules.ValidateStName(name);
					return (tempResult.Item1, tempResult.Item2);
				}
			};

			if(IsReferencingCodeUnit(reference))
			{
				var project = RefactorTask.GetProjectFor(reference);
				var codeUnit = RefactorTask.GetCodeUnitFor(project, reference);

				// The new name is turned into the code unit's declaration full name before
				// checking uniqueness among elements under the code unit's parent.
				validators.Add(name =>
				{
					string initialCompilerName = ProjectModelRules.DetermineCodeUnitDeclarationFullName(codeUnit.Element, name);
					string[] compilerName = Compiler.Compiler.ParseName(initialCompilerName);
					IIdentifier identifier = CanonicalCompoundIdentifier.Create(compilerName);

					if(!SolutionRules.IsUnique(identifier, CodeUnitProperties.DeclarationFullNameProperty, codeUnit.Element, (Item)codeUnit.Element.Parent))
					{
						return (false, GT._("CodeUnit with the same name already exists."));
					}

					return (true, string.Empty);
				});

			}
			else
			{
				if(reference.Element is Variable v)
				{
					// Variables of Invalid kind are checked against the base library's default
					// namespace as well as their parent; others only against their parent.
					LibraryElement[] scopes = 
						v.VarKind == Variable.Kind.Invalid ? 
						new[] { Library.BaseLibrary.DefaultNamespace, v.ParentElement } : 
						new[] { v.ParentElement };

					validators.Add(name =>
					{
						if(VariableHelpers.IsVariableNameUnique(name, scopes))
						{
							return (true, string.Empty);
						}
						return (false, GT._("Variable with the same name already exists."));
					});
				}
			}

			// Stops at the first failing validator and stores its reason in ErrorMessage. For
			// example, an empty name fails the first check and the ST-name check never runs. A
			// valid name clears ErrorMessage.
			return name =>
			{
				for (int i = 0; i < validators.Count; i++)
				{
					var (isValid, reason) = validators[i](name);
					if(!isValid)
					{
						ErrorMessage = reason;
						return false;
					}
				}

				ErrorMessage = string.Empty;
				return true;
			};
		}

		private static bool IsReferencingCodeUnit(DeferredReference reference)
		{
			LibraryElement element = reference.Element;

			// Anything else takes the variable path in CreateRefactorChunk. An element that is not
			// a Variable then gets no uniqueness validator.
			return element is FunctionBlockType || element is Function || element is Program;
		}

		private static string GetRenameHint(DeferredReference reference)
		{
			LibraryElement element = reference.Element;

			switch (element)
			{
				case Variable _:
					return GT._("Please rename the variable.");
				case Function _:
					return GT._("Please rename the function.");
				case FunctionBlockType _:
					return GT._("Please rename the function block.");
				case Program _:
					return GT._("Please rename the program.");
				default:
					return GT._("Please rename the item.");
			}
		}
	}
}
