/*
 * Controller editor used for simple mode. While simple mode is the current GUI mode, the task list
 * is rebuilt from every task in AllTasks rather than by the base logic. Committing local tasks
 * does nothing in any mode. The add-task entries are hidden in both the context menu and the
 * ribbon while this editor is among the active contexts.
 */
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;


namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{
    /// <summary>
    /// This class is dynamically loaded at SimpleMode add-in startup.
    /// </summary>
    public class ControllerEditorSimpleMode : SharkPLC.IDE.Views.ControllerEditor.ControllerEditor
    {
        public ControllerEditorSimpleMode(Item item) : base(item)
        {

        }

        protected override void UpdateTasks()
        {
            // The mode is checked on each call, so the same editor falls back to base behaviour
            // whenever simple mode is not current.
            if (!GuiModesSimpleMode.SimpleMode.IsCurrent())
            {
                base.UpdateTasks();

                return;
            }

            // Rebuilds from scratch: clear, add one ControllerTaskView per task, then
            // CommitChanges to publish the new list.
            m_LocalTasksView.Children.Clear();

            m_LocalTasksView.Children.AddRange(AllTasks.Select(x => new ControllerTaskView(x, true)));

            m_LocalTasksView.CommitChanges();
        }

        /// <summary>
        /// Empty in both modes, so this editor commits no local tasks.
        /// </summary>
        protected override void CommitLocalTasks()
        {
        }

        /// <summary>
        /// Predicate over the active contexts built from
        /// Extends&lt;ControllerEditorSimpleMode&gt;.All; both hide rules below use it.
        /// </summary>
        static MenuEnumerablePredicate m_ControllerEditorSimpleMode = PredicateSources
            .Contexts.Any(Extends<ControllerEditorSimpleMode>.All);

        /// <summary>
        /// This menu part hides the add task command
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_AddTask_HideMenuItem =
            MenuPart.ModifyHide(@CM_AddTask,
                m_ControllerEditorSimpleMode);

        /// <summary>
        /// This menu part hides the add task command
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        static readonly MenuPartDefinition m_Ribbon_CtrlEditor_MenuItem =
            MenuPart.ModifyHide(@RM_AddTask, @RM_ControllerEditor,
                m_ControllerEditorSimpleMode);
    }
}
