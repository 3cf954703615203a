/*
 * Wraps one controller task definition as an editable view model. The constructor copies category,
 * name, id, priority, program list and parameters into fields, and GetDefinition builds a new
 * definition from them for saving and for copy and paste. The setters, the program list callback
 * and the parameters subscription raise HasChange, which the parent ControllerTasksView watches
 * and which CommitChanges or DiscardChanges clear. The task type is not stored in the definition:
 * it is inferred from the parameters class, and switching it replaces the parameters view.
 * Selecting the task hooks its lookup under the parent list's lookup, and Dispose releases the
 * event subscriptions.
 */
namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Linq;
    
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Lookup;
    using RALROVO.ApplicationModel.View;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.SharkPLC.ExecutableImage;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.SharkPLC.IDE.Views.CodeModel;
    using RALROVO.SharkPLC.IDE.Controllers.AccessManager.Definitions;
    using RALROVO.ApplicationModel.Definitions.Events;
    using Microsoft.Practices.Composite.Events;
    using RALROVO.Core.Gettext;

    #region class ControllerTaskView
    public class ControllerTaskView : ViewModelBase, IChild<object>, ISelectable, IFocusable, IDeletable, IGuiContextProvider, ICommandable, ICopyPaste, IEditable
	{
		#region fields
		/// <summary>
		/// Lookup obtained for this instance in the constructor; OnSelected and OnDeselected attach
		/// and detach it under the parent list's lookup.
		/// </summary>
		LookupBase m_Lookup;
		RALROVO.SharkPLC.ExecutableImage.TaskCategory m_TaskCategory;
		private string m_Name = string.Empty;
		byte m_Id;
		byte m_Priority;
		StringListView<LibraryElementView, LibraryElementView> m_ProgramsToRun;
		TaskParametersView m_ParametersView;
		RALROVO.SharkPLC.ExecutableImage.TaskType m_TaskType;
		/// <summary>
		/// Set by edits through the setters, the program list or the parameters, and cleared only
		/// by CommitChanges or DiscardChanges.
		/// </summary>
		bool m_HasChange;
		/// <summary>
		/// Read-only flag from construction; the ReadOnly property also combines it with the
		/// current editing mode.
		/// </summary>
		bool m_ReadOnly;
		#endregion

		#region properties & events
		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				DoPropertyChange(ref m_Name, () => Name, value);
				// The flag is raised even when the new name equals the old one, unlike Id, which
				// compares first.
				HasChange = true;
			}
		}
		public StringListView<LibraryElementView, LibraryElementView> ProgramsToRun { get { return m_ProgramsToRun; } }
		public TaskParametersView ParametersView
		{
			get
			{
				return m_ParametersView;
			}
			private set
			{
				//Unsubscribe from the current event.
				DoPropertyChange(ref m_ParametersView, () => ParametersView, value);
				// The old parameters' subscription is released so a replaced parameters object no
				// longer marks this task changed; the new object's handler marks the task changed
				// when it reports a property change.
				if (m_ParamsSubscription != null) m_ParamsSubscription.Dispose();
				if (value != null)
                    m_ParamsSubscription = value.WrappedItem.AddPropertyChangedHandler(
                        par => { HasChange = true; },
                        string.Empty);
			}
		}
		/// <summary>
		/// Handle for the change handler on the current parameters object, swapped by the
		/// ParametersView setter.
		/// </summary>
		private IDisposable m_ParamsSubscription;

		public bool HasChange
		{
			get
			{
				return m_HasChange;
			}
			private set
			{
				DoPropertyChange(ref m_HasChange, () => HasChange, value);
			}
		}
		public RALROVO.SharkPLC.ExecutableImage.TaskType TaskType
		{
			get
			{
				return m_TaskType;
			}
			set
			{
				// Assigning the current type does nothing, so the existing parameters are kept.
				if (m_TaskType != value)
				{
					RALROVO.SharkPLC.IDE.Definitions.SolutionModel.TaskParameters parameters = null;
					// Each type gets a fresh default parameters object, and settings of the
					// previous type are not carried over. A value outside the three cases leaves
					// parameters null, and null is passed to the view lookup.
					switch (value)
					{
						case SharkPLC.ExecutableImage.TaskType.Freewheeling:
							parameters = new SharkPLC.IDE.Definitions.SolutionModel.TaskFreewheelingParameters();
							break;
						case SharkPLC.ExecutableImage.TaskType.Cyclic:
							parameters = new SharkPLC.IDE.Definitions.SolutionModel.TaskCyclicParameters();
							break;
						case SharkPLC.ExecutableImage.TaskType.Event:
							parameters = new SharkPLC.IDE.Definitions.SolutionModel.TaskEventParameters();
							break;
					}
					// Replacing the view also resubscribes HasChange to the new parameters object.
					ParametersView = ViewsManager.GetView<TaskParametersView>("mapping_editor",parameters);
					m_TaskType = value;
					HasChange = true;
				}
			}
		}
		
		public IEnumerable<RALROVO.SharkPLC.ExecutableImage.TaskType> TaskTypeList
		{
			// Every TaskType enum value, for binding a selector.
			get { return Enum.GetValues(typeof(RALROVO.SharkPLC.ExecutableImage.TaskType)).OfType<RALROVO.SharkPLC.ExecutableImage.TaskType>(); }
		}
		public RALROVO.SharkPLC.ExecutableImage.TaskCategory TaskCategory
		{
			get
			{
				return m_TaskCategory;
			}
			set
			{
				DoPropertyChange(ref m_TaskCategory, () => TaskCategory, value);
				HasChange = true;
			}
		}
		
		public byte Priority
		{
			get
			{
				return m_Priority;
			}
			set
			{
				DoPropertyChange(ref m_Priority, () => Priority, value);
				HasChange = true;
			}
		}
		public byte Id
		{
			get
			{
				return m_Id;
			}
			set
			{
				// Only a real change marks the task changed, so when the parent list's
				// CommitChanges reassigns ids, tasks whose id stays the same are not flagged.
				if (m_Id != value)
				{
					DoPropertyChange(ref m_Id, () => Id, value);
					HasChange = true;
				}
			}
		}
		public IEnumerable<RALROVO.SharkPLC.ExecutableImage.TaskCategory> TaskCategoryList
		{
			get { return Enum.GetValues(typeof(RALROVO.SharkPLC.ExecutableImage.TaskCategory)).OfType<RALROVO.SharkPLC.ExecutableImage.TaskCategory>(); }
		}

		public bool ReadOnly
		{
			// Also true whenever the default editing mode is not current, so a task built editable
			// becomes read-only in another mode.
			get { return m_ReadOnly || !EditingModes.Default.IsCurrent(); }
			private set { this.m_ReadOnly = value; }
		}

		public bool IsEditable
		{
			get { return !ReadOnly; }
		}

		private IDisposable m_Subscription;
		#endregion

		#region creation, copy, close
		/// <summary>
		/// A definition without parameters is opened as a cyclic task with default cyclic
		/// parameters.
		/// </summary>
		public ControllerTaskView(RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ControllerTaskDefinition def, bool read)
			: this(def.Category, def.Name, def.Id, def.Priority, def.ProgramsToRun, def.Parameters ?? new SharkPLC.IDE.Definitions.SolutionModel.TaskCyclicParameters(), read)
		{
		}

		public ControllerTaskView(RALROVO.SharkPLC.ExecutableImage.TaskCategory taskCategory, string name, byte id, byte priority, IEnumerable<RALROVO.SharkPLC.IDE.Definitions.CodeModel.LibraryElementReference> pous, RALROVO.SharkPLC.IDE.Definitions.SolutionModel.TaskParameters parameters, bool read)
        {
            m_Lookup = GlobalContext.LookupManager.GetLookup(this);
            ParentInfo = new ParentInfo();
            // The list view reads its items through the closure returning pous. On each list edit,
            // the first callback marks the task changed and rebinds the captured pous to the
            // references unwrapped from the current list, so later reads see the edited set.
            m_ProgramsToRun = StringListViewFactory.CreateLibraryStringListView(SelectorViewFactory.ProgramViewSelector,
                () =>
                {
                    HasChange = true;
                    pous = m_ProgramsToRun.Children.Select(x => x.WrappedItem.WrappedItem).ToArray();
                },
                () => pous);
            // Makes this task the parent of the program list.
            m_ProgramsToRun.ParentInfo.ParentSetter = this;
            ContextsList.Add(this);
            // Fields are assigned directly rather than through the setters, so a freshly built
            // task starts with HasChange false.
            m_TaskCategory = taskCategory;
            m_Name = name;
            m_Id = id;
            m_Priority = priority;
            // Task type is inferred from the parameters class: freewheeling, then cyclic, and
            // otherwise event, which also covers a null parameters argument.
            m_TaskType = parameters is RALROVO.SharkPLC.IDE.Definitions.SolutionModel.TaskFreewheelingParameters
                ? SharkPLC.ExecutableImage.TaskType.Freewheeling
                : parameters is RALROVO.SharkPLC.IDE.Definitions.SolutionModel.TaskCyclicParameters
                    ? SharkPLC.ExecutableImage.TaskType.Cyclic
                    : SharkPLC.ExecutableImage.TaskType.Event;
            ParametersView = ViewsManager.GetView<TaskParametersView>("mapping_editor", parameters);

            ReadOnly = read;

            // ReadOnly and IsEditable are computed from the editing mode, so a mode change must
            // announce them explicitly for bindings to refresh.
            m_Subscription = new IDisposable[] {
                ApplicationEvents.EditingModeChangedEvent.Subscribe(t => {
                    RaisePropertyChanged("ReadOnly");
                    RaisePropertyChanged("IsEditable");
                })
            }.ToDisposable();
        }
        #endregion

        #region methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnSelected()
        {
            // GetPredecessor finds the enclosing ControllerTasksView. While this task is selected,
            // that view's lookup holds this task's lookup as a child, and OnDeselected removes it
            // again.
            GlobalContext.LookupManager.GetLookup(this.GetPredecessor<ControllerTasksView>()).AddChild(m_Lookup);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnDeselected()
        {
            GlobalContext.LookupManager.GetLookup(this.GetPredecessor<ControllerTasksView>()).RemoveChild(m_Lookup);
        }

        protected override void OnFocused()
        {
            // Focusing a task also marks it selected.
            IsSelected = true;
        }

		public RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ControllerTaskDefinition GetDefinition()
		{
			// Builds a new definition from the current state, with the program references
			// unwrapped two levels from the list items into a new list. TaskType is not written;
			// it is carried by the class of Parameters.
			return new RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ControllerTaskDefinition()
			{
				Name = this.Name,
				Id = this.Id,
				ProgramsToRun = ProgramsToRun.Children.Select(pou => pou.WrappedItem.WrappedItem).ToList(),
				Parameters = ParametersView.WrappedItem,
				Category = this.TaskCategory,
				Priority = this.Priority,
			};
        }
        #endregion // methods

        #region IChild<object> Member

        public IParentInfo<object> ParentInfo { get; private set; }

        #endregion

        #region IDeletable Member

        public bool CanDelete()
        {
            return !ReadOnly;
        }

        public void Delete()
        {
            // Deleting requires the parent to be a ControllerTasksView. It removes this task from
            // that list's Children, whose change handler then drops the task's subscription and
            // lookup.
            if (ReadOnly) throw new InvalidOperationException();
            ((ControllerTasksView)ParentInfo.Parent).Children.Remove(this);
        }

        #endregion

        #region ICopyPaste Member

        public bool CanCopy() { return true; }

        public bool CanPaste(RALROVO.Core.Persistence.Serialization.IRalrovoSerializable o)
        {
            // Only task definitions are accepted, and only while this task is editable.
            return o is SharkPLC.IDE.Definitions.SolutionModel.ControllerTaskDefinition && !ReadOnly;
        }

        public RALROVO.Core.Persistence.Serialization.IRalrovoSerializable Copy()
        {
            return GetDefinition();
        }

        public void Paste(RALROVO.Core.Persistence.Serialization.IRalrovoSerializable o)
        {
            // The pasted definition becomes a new editable task appended to the enclosing list.
            // Its Id is kept until the list's CommitChanges renumbers the tasks.
            this.GetPredecessor<ControllerTasksView>().Children.Add(new ControllerTaskView((SharkPLC.IDE.Definitions.SolutionModel.ControllerTaskDefinition)o, false));
        }

        #endregion

        #region IEditable Member

        public void CommitChanges()
        {
            // Only clears the flag; field values stay as edited.
            HasChange = false;
        }

        public void DiscardChanges()
        {
            // Like CommitChanges, this only clears the flag.
            HasChange = false;
        }

        #endregion

        #region IDisposable Member
        public void Dispose()
        {
            if (m_Subscription!=null)
            {
                m_Subscription.Dispose();
                m_Subscription = null;
            }
            // Setting the view to null runs the setter, which disposes the parameters
            // subscription.
            ParametersView = null;
        }
        #endregion

	}
	#endregion // class ControllerTaskView
}
