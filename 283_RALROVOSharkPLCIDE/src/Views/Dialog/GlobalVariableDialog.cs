/*
 * Backs a dialog that either creates a new global variable or edits an existing one, and exposes
 * the outcome as a RefactorChunk. The name comes from a child ValueDialog with validators, the
 * type from a selector matched by its text, and the target project from a second selector. Their
 * change handlers, and the property setters, all lead into UpdateResult. UpdateResult uses
 * m_SkipUpdateResult to ignore the nested calls its own assignments set off. In edit mode it
 * writes into the supplied chunk. Otherwise it builds a new project-level chunk tree and stores
 * the last name, type text and project in static fields. A solution-load event clears those
 * fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using RALROVO.ApplicationModel;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public class GlobalVariableDialog : CompoundDialogLogic<RefactorChunk>, ILocallyCommandable, ICommandable
	{
		/// <summary>
		/// Enabled by default, and only the editing Create overload sets it.
		/// </summary>
		private bool									m_EnableNameEdit = true;

		public bool										EnableNameEdit
		{
			get { return m_EnableNameEdit; }
			set { DoPropertyChange(ref m_EnableNameEdit, "EnableNameEdit", value); }
		}

		private GlobalVariableDialog()
		{
			m_TypeSelector = SelectorViewFactory.TypeViewSelector;
			// Prefills the type text with the type used in the last successful creation.
			m_TypeSelector.Text = m_LastTextType;

			ProjectSelector = SelectorViewFactory.ProjectSelector.ToViewSelector().Value;
			ProjectSelector.SelectedItem = m_LastSelectedProject;
			if (ProjectSelector.SelectedItem == null)
				ProjectSelector.SelectedItem = ProjectSelector.FilteredItems.FirstOrDefault();

			// A new variable is always checked for uniqueness in the base library's default
			// namespace. In edit mode the check runs only when the canonical form of the dialog's
			// current value differs from the original name, so keeping the old name passes.
			Func<string, bool> isGlobalVariableNameUnique = name => !EditMode ||
				!CanonicalCompoundIdentifier.Create(RALROVO.SharkPLC.Compiler.Compiler.ParseName(m_OriginalName), false).Equals(CanonicalCompoundIdentifier.Create(RALROVO.SharkPLC.Compiler.Compiler.ParseName(NameDialog.Value), false))
					? VariableHelpers.IsVariableNameUnique(name, new Namespace[] { Library.BaseLibrary.DefaultNamespace })
					: true;

			// Four validators run on the name: not empty, a valid ST name, parseable as an
			// identifier, and unique as a global variable.
			NameDialog = ValueDialog<string>.Create(
				GT._("Name:"),
				name => SolutionRules.ValidateNameNotEmpty(name),
				name => SolutionRules.ValidateStName(name),
				name => IdentifierAble(name)	,
				name => Tuple.Create(isGlobalVariableNameUnique(name), GT._("Global variable with the same name already exists."))
				);
			NameDialog.Value = m_LastEnteredName;
			NameSelectedAll = true;

			// Matches the remembered type text to a type first, because UpdateInitialValueEditor
			// builds nothing while SelectedType is null.
			UpdateResult(fixSelection: true);
			UpdateInitialValueEditor();

			// A change of type selection recomputes the result and raises SelectedType, which in
			// turn rebuilds the initial-value editor in OnPropertyChanged. A text change only
			// forwards the TextType notification.
			m_Subscription = CompoundDisposable.Create(m_TypeSelector.AddPropertyChangedHandler(v =>
					{
						UpdateResult();
						RaisePropertyChanged("SelectedType");
					}
				, "SelectedItem"),
				m_TypeSelector.AddPropertyChangedHandler(v =>{
					RaisePropertyChanged("TextType");
				},
				"Text"),
				ProjectSelector.AddPropertyChangedHandler(v => UpdateResult(), "SelectedItem"));

			InitializeCommands();
			// The name dialog becomes a child, and the OnChildHasResultChanged override recomputes
			// the result when a child's HasResult changes.
			AttachToChild(NameDialog);
		}

		protected RALROVO.SharkPLC.IDE.Definitions.RefactorModel.VariableRefactorChunk
														VariableRefactorChunk
		{
			set
			{
				m_VariableRefactorChunk = value;
				m_OriginalName = value.FullName;

				// Suppresses recomputation while the name, type, project, value and retain flag
				// are set one by one, so no result is built from a half-loaded state.
				m_SkipUpdateResult = true;
				NameDialog.Value = m_VariableRefactorChunk.FullName;
				var libraryElementReference = m_VariableRefactorChunk.Type as LibraryElementReference;
				if (libraryElementReference != null)
				{
					TextType = libraryElementReference.GetFullNameNoVersion();
				}
				// The project is found among the global "solution_items" as the project item whose
				// name equals the library name of the original element.
				var projectItem = RALROVO.ApplicationModel.Infrastructure.GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<RALROVO.ApplicationModel.Infrastructure.Document.Item>().Where(item => item.IsItem("project") && item.GetName() == m_VariableRefactorChunk.Original.Element.Library.Name).FirstOrDefault();
				if (projectItem != null)
					ProjectSelector.SelectedItem = new ItemView(projectItem.GetRef());

				var initVal = (string)m_VariableRefactorChunk.InitVal;
				InitialValue = initVal;
				// A missing persistency gives the enum's default, and only an explicit Retain sets
				// the flag.
				Retain = m_VariableRefactorChunk.Persistency.GetValueOrDefault() == Variable.Persistency.Retain;
				m_SkipUpdateResult = false;
				UpdateResult(fixSelection: true);
				// Rebuilding the type selection inside UpdateResult can rebuild the editor with
				// init false, which clears InitialValue, so the stored value is assigned again.
				// The editor is then built with init true so that it keeps the value.
				InitialValue = initVal;
				UpdateInitialValueEditor(init: true);
			}
		}

		/// <summary>
		/// Edit mode depends only on whether a chunk was supplied through the VariableRefactorChunk
		/// setter.
		/// </summary>
		public bool										EditMode		{get {return m_VariableRefactorChunk != null;}}
		public ValueDialog<string>						NameDialog		{get;private set;}
		public bool										NameSelectedAll
		{
			get { return m_NameSelectedAll; }
			set { DoPropertyChange(ref m_NameSelectedAll, "NameSelectedAll", value); }
		}

		public LibraryElementView						SelectedType
		{
			// Yields null when the selector's item is not a LibraryElementView.
			get { return m_TypeSelector.SelectedItem as LibraryElementView; }
			set
			{
				// Assignments after disposal are ignored, so a late binding update cannot touch a
				// released selector.
				if (IsDisposed)
					return;

				m_TypeSelector.SelectedItem = value;
			}
		}
		
		public string									TextType
		{
			get { return m_TypeSelector.Text; }
			set
			{
				if (IsDisposed)
					return;

				m_TypeSelector.Text = value;
				// Typing a type name selects the matching type, or clears the selection when
				// nothing matches.
				UpdateResult(fixSelection: true);
			}
		}
		
		public IEnumerable<LibraryElementView>			FilteredTypes	{get {return m_TypeSelector.FilteredItems;}}
		public ISelectorView<ItemView>					ProjectSelector	{get;private set;}
		public bool										Retain
		{
			get {  return m_Retain; }
			set
			{
				DoPropertyChange( ref m_Retain, "Retain", value ); 
				UpdateResult();
			}
		}
		public string									InitialValue
		{
			get { return m_InitialValue; }
			set
			{
				DoPropertyChange( ref m_InitialValue, "InitialValue", value ); 
				UpdateResult();
			}
		}

		public IViewModel								InitialValueEditor
		{
			get { return m_InitialValueEditor; }
			set { DoPropertyChange(ref m_InitialValueEditor, "InitialValueEditor", value); }
		}
		
		/// <summary>
		/// Always null here, because errors are reported per field through ProjectErrorMessage,
		/// TypeErrorMessage and the name dialog.
		/// </summary>
		public string									ErrorMessage	{ get { return null; } }
		public string									ProjectErrorMessage
		{
			get { return m_ProjectErrorMessage; }
			set { DoPropertyChange( ref m_ProjectErrorMessage, "ProjectErrorMessage", value); }
		}
		public string									TypeErrorMessage
		{
			get { return m_TypeErrorMessage; }
			set { DoPropertyChange( ref m_TypeErrorMessage, "TypeErrorMessage", value); }
		}

		/// <summary>
		/// The static fields are shared by all instances and carry the last successful creation
		/// into the next dialog. That includes m_Retain, so the retain flag also carries over.
		/// </summary>
		private	static object								m_LastSelectedProject;
		private static string								m_LastTextType;
		private static string								m_LastEnteredName;
		private string										m_InitialValue;
		private IDisposable									m_Subscription;
		private static bool									m_Retain;
		private string										m_TypeErrorMessage;
		private string										m_ProjectErrorMessage;
		private VariableRefactorChunk						m_VariableRefactorChunk;
		private string										m_OriginalName;
		private bool										m_NameSelectedAll;
		private ISelectorView<LibraryElementView>			m_TypeSelector;
		private IViewModel									m_InitialValueEditor;
		/// <summary>
		/// Acts as a re-entrancy guard for UpdateResult, which is set during its run and during
		/// chunk loading.
		/// </summary>
		private volatile bool								m_SkipUpdateResult;

		private Tuple<bool, string> IdentifierAble(string name)
		{
			IIdentifier id;
			var errormessage = GT._("ST name is not valid");
			// Only the success of the parse matters, and the parsed identifier is discarded.
			var ret= Tuple.Create(IdentifierHelpers.TryParse(name, out id), errormessage);
			return ret;
		}

		/// <summary>
		/// Resets the remembered values on the UI thread whenever a solution is loaded, so defaults
		/// never leak into another solution.
		/// </summary>
		[EventSubscription]
		static readonly IDisposable m_SolutionLoaded = SolutionEvents.SolutionLoadedEvent.Subscribe(item =>
		{
			m_LastSelectedProject = null;
			m_LastTextType = null;
			m_LastEnteredName = null;
			m_Retain = false;
		}, ThreadOption.UIThread);

		private void InitializeCommands()
		{
			// Cancel can always run, and it drops any result.
			CommandList.AddRange((ICommand)
				new RoutedCommandModel<object>(
					BaseCommands.Cancel,
					x =>
					{ 
						Result = null; 
						HasResult = false;
					},
					x => true
				)
			);
		}

		private void UpdateInitialValueEditor(bool init = false)
		{

			if (SelectedType == null)
			{
				InitialValueEditor = null;
				return;
			}

			if (!init)
				InitialValue = null;

			// Builds a property bound to InitialValue for the selected type. The as cast gives
			// null when the element is not an STLib Type.
			var prop = PropertyGridHelpers.GetCreateSTValueProperty<GlobalVariableDialog>("GlobalVariableDialog.InitialValue", SelectedType.WrappedItem.Element as RALROVO.SharkPLC.Compiler.STLib.Type, x => x.InitialValue, (x, value) => x.InitialValue = value);

			InitialValueEditor = SimplePropertyGrid.GenerateSingle(this, prop, PropertyGridHelpers.DialogValueRulesGenerator, PropertyGridRules.CommonWrappingRulesGen);
		}

		public static GlobalVariableDialog Create()	{return new GlobalVariableDialog();}
		/// <summary>
		/// The object initializer runs after the constructor, so the chunk's values overwrite the
		/// remembered defaults the constructor applied.
		/// </summary>
		public static GlobalVariableDialog Create(VariableRefactorChunk variableRefactorChunk, bool enableNameEdit) {return new GlobalVariableDialog{VariableRefactorChunk = variableRefactorChunk, EnableNameEdit = enableNameEdit};}

		protected override void OnChildHasResultChanged(IDialogLogic child, bool currentval)
		{
			UpdateResult();
		}

		private void UpdateResult(bool fixSelection = false)
		{
			if (m_SkipUpdateResult)
				return;

			m_SkipUpdateResult = true;
			// HasResult stays false unless one of the branches below completes, so any failed
			// check leaves no result.
			HasResult = false;

			if (fixSelection)
			{
				var name = TextType;
				var found = false;
				foreach (var at in FilteredTypes)
				{
					// The comparison ignores case and the first match wins. For example, the text
					// "int" selects a type whose FullNameNoVersion is "INT".
					if (string.Equals(at.FullNameNoVersion, name, StringComparison.InvariantCultureIgnoreCase))
					{
						SelectedType = at;
						found = true;
						break;
					}
				}
				if (!found)
				{
					SelectedType = null;
				}
			}

			if (EditMode)
			{
				// Edit mode writes into the supplied chunk and returns that same object, and it
				// does not require a project.
				if (NameDialog.HasResult && SelectedType != null)
				{
					m_VariableRefactorChunk.FullName = NameDialog.Result;
					m_VariableRefactorChunk.Type = SelectedType.WrappedItem;
					m_VariableRefactorChunk.Persistency = Retain ? Variable.Persistency.Retain : Variable.Persistency.Auto;
					m_VariableRefactorChunk.InitVal = InitialValue;
					Result = m_VariableRefactorChunk; HasResult = true;
				}
			}
			else
			{
				if (NameDialog.HasResult && SelectedType != null && ProjectSelector.SelectedItem is ItemView)
				{
					// The new tree is a project chunk for the selected project. It holds one code
					// unit with id "create.global", named "Globals/generated", of Mixed kind and
					// in ST, which holds the single variable.
					Result = new ProjectRefactorChunk
					{
						Original = (ProjectSelector.SelectedItem as ItemView).WrappedItem,
						Children =
						{
							new CodeUnitRefactorChunk
							{
								Id = "create.global",
								FullName = "Globals/generated",
								Kind = CodeUnitKind.Mixed,
								ImplementationLanguage = "st",
								Children =
								{
									new VariableRefactorChunk
									{
										Persistency = Retain ? RALROVO.SharkPLC.Compiler.STLib.Variable.Persistency.Retain : RALROVO.SharkPLC.Compiler.STLib.Variable.Persistency.Auto,
										FullName = NameDialog.Result,
										Type = SelectedType.WrappedItem,
										InitVal = InitialValue
									}
								}
							}
						}
					};

					HasResult = true;
					// The remembered values change only after a successful creation, never in edit
					// mode.
					m_LastEnteredName = NameDialog.Result;
					m_LastTextType = SelectedType.FullNameNoVersion;
					m_LastSelectedProject = ProjectSelector.SelectedItem;
				}
			}

			// Field errors are computed whether or not a result was produced, so they also show
			// while the name is invalid.
			TypeErrorMessage = SelectedType == null ? GT._( "Variable's type must be specified" ) : null;
			ProjectErrorMessage = null;
			// A project counts as missing when nothing is selected, or when the selected view
			// wraps no item or an item without an element.
			if (ProjectSelector.SelectedItem == null || (ProjectSelector.SelectedItem != null && (((ItemView)ProjectSelector.SelectedItem).WrappedItem == null || ((ItemView)ProjectSelector.SelectedItem).WrappedItem.Element == null)))
			{
				ProjectErrorMessage = GT._("Target project must be specified");
			}

			m_SkipUpdateResult = false;
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == "SelectedType")
			{
				// Each type change rebuilds the editor and clears the initial value.
				UpdateInitialValueEditor();
			}
		}
		protected override void OnDisposed()
		{
			base.OnDisposed();
			// Releases the selector subscriptions, and clears the field so a second call does
			// nothing.
			if (m_Subscription != null)
			{
				m_Subscription.Dispose();
				m_Subscription = null;
			}

			if ( ProjectSelector is IDisposable )
				( ProjectSelector as IDisposable ).Dispose();


		}


	}
}
