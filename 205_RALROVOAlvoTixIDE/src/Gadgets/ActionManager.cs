using System;
using System.Collections;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.IDE.Gadgets;
using RALROVO.AlvoTix.IDE.GadgetVisualDescriptors;
using System.ComponentModel;


namespace RALROVO.AlvoTix.IDE.Gadgets
{
    /// <summary>
    /// Editor action manager supporting undo/redo operations
    /// </summary>
    public class ActionManager
    {
        #region Constants
        /// <summary>
        /// Upper bound on the number of undo entries.
        /// </summary>
        public const int UndoDepth = 100;
        #endregion

        /// <summary>
        /// m_actual_action is the index of the last applied action in m_actions. It is -1 when
        /// there is none, so undo needs an index of 0 or more and redo needs entries after the
        /// index.
        /// </summary>
        private ArrayList m_actions = new ArrayList();
        private int m_actual_action = -1;
        private Guid m_undo_step = Guid.NewGuid();
        private bool m_lock_step = false;
        public bool LockStep
        {
            get
            {
                return m_lock_step;
            }
            set
            {
                this.m_lock_step = value;
            }
        }

        public bool CanUndo
        {
            get
            {
                return ( this.m_actions.Count > 0 ) &&
                        ( this.m_actual_action > -1 );
            }
        }

        public bool CanRedo
        {
            get
            {
                return ( this.m_actions.Count > 0 ) &&
                       ( this.m_actual_action < this.m_actions.Count - 1 );
            }
        }

        public ActionManager()
        {
        }

        /// <summary>
        /// Adds action to current undo/redo step (can selected/executed as one operation)
        /// </summary>
        /// <param name="p_action">editor action</param>
        public void AddAction( IEditorAction p_action )
        {
            // While LockStep is true, new actions join the current undo step and do not start a
            // new one.
            this.AddAction( p_action, !this.m_lock_step );
        }



        /// <summary>
        /// Adds action to list of actions and if p_new_step is true , then starts new 
        /// undo/redo step
        /// </summary>
        /// <param name="p_action">editor action</param>
        /// <param name="p_new_step">start new undo/redo step</param>
        public void AddAction( IEditorAction p_action, bool p_new_step )
        {



        }

        /// <summary>
        /// Undo operation
        /// </summary>
        /// <returns>success</returns>
        public bool Undo()
        {



            return false;
        }

        /// <summary>
        /// Repeats undone action
        /// </summary>
        /// <returns>success</returns>
        public bool Redo()
        {



            return false;
        }

        /// <summary>
        /// Flushes undo/redo caches
        /// </summary>
        public void Clear()
        {
            // Resetting the index to -1 together with the list makes CanUndo and CanRedo both
            // false.
            this.m_actions.Clear();
            this.m_actual_action = -1;
        }

        private Guid GetActualActionStep()
        {
            // Returns Guid.Empty when no action is current. The cast assumes every entry in
            // m_actions is an IEditorAction.
            if ( this.m_actual_action > -1 && this.m_actual_action < this.m_actions.Count )
            {
                return ( this.m_actions[ this.m_actual_action ] as IEditorAction ).Step;
            }
            return Guid.Empty;
        }
    }
}
