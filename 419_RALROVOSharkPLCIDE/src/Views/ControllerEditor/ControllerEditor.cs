/*
 * Editor view model for a controller item. It gathers the tab sub-editors (tasks, mapping, alarm
 * channels and any imported ones), owns a lookup that publishes the solution and the current
 * selection, and offers Ok and Cancel commands. Ok writes the editable task views back as the
 * controller's local task definitions and commits every editable sub-editor, with model callbacks
 * suppressed meanwhile. Cancel rebuilds the task list from the model and discards sub-editor
 * edits. OnFocused attaches the lookup to the UI context lookup and Dispose detaches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

using static RALROVO.Core.Gettext.GT;
using RALROVO.ApplicationModel.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{
   public class ControllerEditor : ModelViewModel<Item>, ICommandable, IFocusable, IGuiContextProvider, IActivable, IDisposable
   {
      #region Fields

      /// <summary>
      /// Composite lookup owned by this editor, holding "ActiveDocument" and "ISelectable". It is
      /// added to the UI context lookup on focus, then removed and set to null on Dispose.
      /// </summary>
      private LookupBase m_Lookup;

      /// <summary>
      /// True only while the Ok command commits, so that the model changes the commit causes don't
      /// rebuild the task views partway through.
      /// </summary>
      private volatile bool m_SuppressUpdate;

      /// <summary>
      /// Subscription to "ISelectable" changes on m_Lookup, released in Dispose.
      /// </summary>
      private IDisposable m_LookupSubscription;

      #endregion

      #region Properties

      /// <summary>
      /// Always false; the editor reports no pending change here.
      /// </summary>
      public bool HasChange { get { return false; } }

      public string Name
      {
         get { return Definitions.ItemProperties.NameProperty.Get(this.WrappedItem); }
         set { Definitions.ItemProperties.NameProperty.Set(this.WrappedItem, value); }
      }

      /// <summary>
      /// Lazily filled icon: the first get loads the image from the pack URI through BitmapCache,
      /// and later gets return the stored bitmap.
      /// </summary>
      BitmapSource m_Icon = null;
      public BitmapSource Icon
      {
         get { return m_Icon = m_Icon ?? BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/plc_16_enabled.png"); }
      }

      /// <summary>
      /// Holds one ControllerTaskView per task: base tasks read-only, local tasks editable. It is
      /// also the first entry of EditorViews.
      /// </summary>
      protected ControllerTasksView m_LocalTasksView;

      /// <summary>
      /// This collection contains objects providing implementation for multiple tabs, used for editing
      /// controller values (mapping editor, alarm channel editor, etc.). 
      /// </summary>
      public IEnumerable<IControllerSubEditor> EditorViews { get; private set; }

      /// <summary>
      /// Local and base tasks are the two items of the pair from GetLastAndPredecessor (Item2 and
      /// Item1). The setter writes through TaskDefinition.Set, so a later read goes through that
      /// pair again.
      /// </summary>
      public IEnumerable<ControllerTaskDefinition> LocalTasks
      {
         get { return ControllerProperties.TaskDefinition.GetLastAndPredecessor(WrappedItem).Item2; }
         set { ControllerProperties.TaskDefinition.Set(WrappedItem, value); }
      }

      public IEnumerable<ControllerTaskDefinition> BaseTasks
      {
         get { return ControllerProperties.TaskDefinition.GetLastAndPredecessor(WrappedItem).Item1; }
      }

      public IEnumerable<ControllerTaskDefinition> AllTasks
      {
         // Full value of the task definition property, read without splitting it into base and
         // local parts.
         get { return ControllerProperties.TaskDefinition.Get(WrappedItem); }
      }

      #endregion

      #region Commands

      /// <summary>
      /// Context menu paths under CM_Specific, used by the definitions below.
      /// </summary>
      public static readonly MenuPath CM_AddTask = MenuPath.Create(Definitions.Menu.BaseMenuPaths.CM_Specific, "AddTask");
      public static readonly MenuPath CM_AddAlrChannel = MenuPath.Create(Definitions.Menu.BaseMenuPaths.CM_Specific, "AddAlrChannel");

      /// <summary>
      /// Add Task context entry bound to the AddItem command, gated by the tasks and task view
      /// predicates combined with |.
      /// </summary>
      [Menu(MenuType = MenuType.ContextMenu)]
      static readonly MenuPartDefinition m_Context_AddItemTaskMenuItem = MenuPart.Define(ControllerEditor.CM_AddTask,
         BaseCommands.AddItem, _("Add Task"), ControllerEditorMenuPredicates.ControllerTasksViewPresent | ControllerEditorMenuPredicates.ControllerTaskViewPresent);

      [Menu(MenuType = MenuType.ContextMenu)]
      static readonly MenuPartDefinition m_Context_AddItemAlrChannelMenuItem = MenuPart.Define(ControllerEditor.CM_AddAlrChannel,
         BaseCommands.AddItem, _("Add alarm channel"), ControllerEditorMenuPredicates.AlarmChannelsViewPresent | ControllerEditorMenuPredicates.AlarmChannelViewPresent);
      #endregion

      #region Menu dependencies

      /// <summary>
      /// Hides the listed generic context menu entries (add, build and deploy, search, properties,
      /// selection) under the controller editor predicates.
      /// </summary>
      [Menu(MenuType = MenuType.ContextMenu)]
      static readonly MenuPartDefinition m_Context_Search_Properties_Selection_HideMenuItem = MenuPart.ModifyHide(new object[] { RALROVO.SharkPLC.IDE.Definitions.Menu.SolutionMenuPaths.CM_Add, RALROVO.SharkPLC.IDE.Definitions.Menu.SolutionMenuPaths.CM_BuildDeploy,
                                                                                     RALROVO.SharkPLC.IDE.Definitions.Menu.BaseMenuPaths.CM_Search, RALROVO.SharkPLC.IDE.Definitions.Menu.BaseMenuPaths.CM_Search_Find, RALROVO.SharkPLC.IDE.Definitions.Menu.BaseMenuPaths.CM_Search_Search,
                                                                                     RALROVO.SharkPLC.IDE.Definitions.Menu.BaseMenuPaths.CM_Properties, RALROVO.SharkPLC.IDE.Definitions.Menu.BaseMenuPaths.CM_Properties_Properties,
                                                                                     RALROVO.SharkPLC.IDE.Definitions.Menu.BaseMenuPaths.CM_Selection, RALROVO.SharkPLC.IDE.Definitions.Menu.BaseMenuPaths.CM_Selection_SelectAll, ControllerEditorMenuPredicates.ControllerTasksViewPresent | ControllerEditorMenuPredicates.ControllerTaskViewPresent | ControllerEditorMenuPredicates.ControllerEditorPresent });
      #endregion

      #region Metadata

      /// <summary>
      /// Marks the editor as editable in the property grid and gives its help path.
      /// </summary>
      [ItemDefinition, Definition(typeof(Type))]
      static readonly MetadataDefinition propertymetadata = MetadataDefinition.Create(typeof(ControllerEditor), MetadataProperties.EditableInPropertyGrid, true, MetadataProperties.HelpPath, "caldelio_ide;plc_prog_map");

      #endregion

      #region Ribbon menu

      public static MenuPath RM_ControllerEditor = MenuPath.Create("8 Controller Editor");
      public static MenuPath RM_AddTask = MenuPath.Create(RM_ControllerEditor, "1 Add task");

      [Menu(MenuType = MenuType.RibbonMenu)]
      static readonly MenuPartDefinition m_Ribbon_CtrlEditor_MenuGroup = MenuPart.Define(RM_ControllerEditor, _("Controller"), string.Empty, null, false, false, ControllerEditorMenuPredicates.ControllerTasksViewPresent);

      [Menu(MenuType = MenuType.RibbonMenu)]
      static readonly MenuPartDefinition m_Ribbon_CtrlEditor_MenuItem = MenuPart.Define(RM_AddTask, null, BaseCommands.AddItem, _("Add task"), _("Add new task to controller."), "addTask");

      #endregion

      /// <summary>
      /// Runs once before first use of the type. It maps each task and alarm channel parameter type
      /// to its view under DefaultViewKey.
      /// </summary>
      static ControllerEditor()
      {
         ViewsManager.RegisterView<TaskParameters, TaskParametersView>(DefaultViewKey, null, false);
         ViewsManager.RegisterView<TaskEventParameters, TaskEventParametersView>(DefaultViewKey, null, false);
         ViewsManager.RegisterView<TaskCyclicParameters, TaskCyclicParametersView>(DefaultViewKey, null, false);
         ViewsManager.RegisterView<AlarmChannelSmtpParameters, AlarmChannelSmtpParametersView>(DefaultViewKey, null, false);
         ViewsManager.RegisterView<AlarmChannelGsmParameters, AlarmChannelGsmParametersView>(DefaultViewKey, null, false);
      }

      public ControllerEditor(Item controller)
         : base("editor", controller)
      {
         #region Lookup management

         // Creates this editor's own composite lookup and sets "ActiveDocument" to the
         // controller's ancestor returned by ParentsFirstOrDefault("solution").
         this.m_Lookup = GlobalContext.LookupManager.GetNewLookup(this,
                               x => new CompositeLookup(), true);
         this.m_Lookup.SetValue("ActiveDocument", controller.ParentsFirstOrDefault("solution"));

         // Adds the stack lookup obtained for this editor as a child of the composite lookup.
         this.m_Lookup.AddChild(GlobalContext.LookupManager.GetLookup(this,
                                                                               x => new StackLookup(), false));
         #endregion

         m_LocalTasksView = new ControllerTasksView();

         // The three fixed sub-editors come first, then one new instance per imported sub-editor.
         // An import is used only for its type, created with the controller as its constructor
         // argument, and Activator throws if that type has no matching constructor. Results that
         // aren't IControllerSubEditor are dropped, and ToArray fixes the instances so every later
         // enumeration sees the same objects.
         this.EditorViews = new List<IControllerSubEditor> {
            m_LocalTasksView,
            new MappingEditor(controller),
            new AlarmChannelsView(controller)
         }
         .Concat(ControllerEditorImports.Current.ImportedSubEditors.Select((editor) =>
            Activator.CreateInstance(editor.GetType(), controller) as IControllerSubEditor).
               Where(newEditorInstance => newEditorInstance != null)).ToArray();

         // set user contextual links to a commandable object Controller editor
         foreach (var editor in this.EditorViews)
         {
            editor.ParentInfo.ParentSetter = this;
         }

         // Adds the editor itself to its contexts list.
         this.ContextsList.Add(this);

         // Fills the task views from the model before any command can run.
         this.UpdateTasks();

         this.CommandList.AddRange(new ICommand[] {
               new RoutedCommandModel<string>(BaseCommands.Ok,
                  x =>
                  {
                     // The flag is set before the commit, so the TaskDefinition change raised by
                     // CommitLocalTasks returns early in OnWrappedItemPropertyChanged instead of
                     // clearing the views being read.
                     this.m_SuppressUpdate = true;
                     this.CommitLocalTasks();

                     if (this.EditorViews != null)
                        foreach (var editableView in this.EditorViews.OfType<IEditable>())
                           editableView.CommitChanges();

                     this.m_SuppressUpdate = false;
                  }, RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules.SolutionRules.GlobalCommandCanExecutePredicate),
               new RoutedCommandModel<string>(BaseCommands.Cancel,
                  x =>
                  {
                     // Rebuilds the task views from the model, which throws away unsaved task
                     // edits. Cancel can always execute.
                     this.UpdateTasks();

                     if (this.EditorViews != null)
                        foreach (var editableView in this.EditorViews.OfType<IEditable>())
                           editableView.DiscardChanges();
                  }, x => true)
            });

         // The controller itself is the initial selection.
         this.m_Lookup.SetValue("ISelectable", new object[] { this.WrappedItem });
         // Runs inside a global lookup transaction. If the lookup from GetLookup(this, true) has
         // no "ISelectable" entries, an empty local selection falls back to the controller.
         // Otherwise the local selection is cleared once it holds two or more items; for example,
         // three selected items become an empty array.
         this.m_LookupSubscription = this.m_Lookup.Subscribe<object>("ISelectable", (selected, args) =>
         {
            using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
            {
               if (GlobalContext.LookupManager.GetLookup(this, true)["ISelectable"].Count() == 0)
               {
                  if (m_Lookup["ISelectable"].Count() == 0)
                     m_Lookup.SetValue("ISelectable", new object[] { this.WrappedItem });
               }
               else
               {
                  //pocet prvku, ktere budou vybrany a ktere vyplni context lookup
                  int localSelectedCount = m_Lookup["ISelectable"].Count();
                  if (localSelectedCount >= 2)
                     m_Lookup.SetValue("ISelectable", new object[0]);
               }
            }
         });
      }

      protected virtual void CommitLocalTasks()
      {
         // Read-only (base) views are filtered out first, then each remaining view gets an Id
         // equal to its position in the filtered sequence. For example, children [base, local,
         // local] give the locals Ids 0 and 1. The Id assignment is a side effect that runs when
         // ToArray enumerates.
         this.LocalTasks = this.m_LocalTasksView.Children.Where(taskview => !taskview.ReadOnly).Select((taskview, i) =>
         {
            taskview.Id = (Byte) i;
            return taskview.GetDefinition();
         }).ToArray();
      }

      protected override void OnWrappedItemPropertyChanged(string propertyName)
      {
         // While suppressed, even PropertyChanged is not raised.
         if (this.m_SuppressUpdate)
            return;

         base.RaisePropertyChanged(propertyName);

         // Only a task definition change rebuilds the task views; other names are just forwarded
         // unchanged.
         if (propertyName == Definitions.SolutionModel.ControllerProperties.TaskDefinition.Name)
            this.UpdateTasks();
      }

      /// <summary>
      /// Clears the tasks view, then adds the base tasks as read-only views followed by the local
      /// tasks as editable ones, so base entries always come first. It then calls CommitChanges on
      /// the tasks view.
      /// </summary>
      protected virtual void UpdateTasks()
      {
         // update editor's list
         this.m_LocalTasksView.Children.Clear();

         this.m_LocalTasksView.Children.AddRange(this.BaseTasks.Select(x => new ControllerTaskView(x, true)));
         this.m_LocalTasksView.Children.AddRange(this.LocalTasks.Select(x => new ControllerTaskView(x, false)));

         this.m_LocalTasksView.CommitChanges();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      protected override void OnFocused()
      {
         // register your lookup to managers lookup
         var listView = this.m_Lookup;

         if (listView != null)
            GlobalContext.LookupManager.UIContextLookup.AddChild(listView);
      }

      public void Dispose()
      {
         // unsubscribe selection lookup (HAS TO BE BEFORE m_Lookup set to null)
         if (this.m_LookupSubscription != null)
         {
            this.m_LookupSubscription.Dispose();
            this.m_LookupSubscription = null;
         }

         // unregister your lookup from managers lookup
         var listView = Interlocked.CompareExchange(ref this.m_Lookup, null, this.m_Lookup);

         if (listView != null)
            GlobalContext.LookupManager.UIContextLookup.RemoveChild(listView);

         // Only sub-editors that implement IDisposable are disposed.
         if (this.EditorViews != null)
            foreach (var editor in this.EditorViews.OfType<IDisposable>())
               editor.Dispose();

      }

      /// <summary>
      /// View key under which the static constructor registers the parameter views.
      /// </summary>
      public const string DefaultViewKey = "mapping_editor";

   }
}
