/*
 * Keeps undo actions newest first, capped at ten. Each undone action moves to the redo list, and
 * Undo returns the project state that action stored. Callers can replace both lists through their
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using System.Windows.Forms;


namespace RALROVO.JalmeDor.SCADA.Application.Shared.Projects.AccessoryClasses
{
	public class UndoRedoManager
	{
		private const byte MAX_UNDO_STEPS_COUNT = 10;

		private List<TouchEditAction> m_undoActionList;

		private List<TouchEditAction> m_redoActionList;
		private bool m_multipleAction;

		public bool MultipleAction
		{
			get { return m_multipleAction;}
			set {m_multipleAction = value;}
		}


		public List<TouchEditAction> UndoActionList
		{
			get { return m_undoActionList; }
			set { m_undoActionList = value; }
		}

		public List<TouchEditAction> RedoActionList
		{
			get { return m_redoActionList; }
			set { m_redoActionList = value; }
		}

		public void AddAction(TouchEditAction action)
		{
			// When ten actions are held, the oldest one at index 9 is dropped and the call
			// repeats, which then inserts the new action and keeps the count at ten.
			if (m_undoActionList.Count < MAX_UNDO_STEPS_COUNT)
			{
				m_undoActionList.Insert(0, action);
			}
			else
			{
				m_undoActionList.RemoveAt(MAX_UNDO_STEPS_COUNT - 1);
				AddAction(action);
			}
		}
		
		public UndoRedoManager()
		{
			m_undoActionList = new List<TouchEditAction>();
			m_redoActionList = new List<TouchEditAction>();
		}

		public TouchEditProject Undo()
		{
			// Returns null on an empty list or a null front entry. Otherwise the newest action is
			// appended to the end of the redo list.
			if (m_undoActionList.Count > 0 && m_undoActionList[0] != null)
			{

			m_redoActionList.Add(m_undoActionList[0]);
			TouchEditProject redoProject = m_undoActionList[0].ProjectState;
			m_undoActionList.RemoveAt(0);
			return redoProject;

			}
			else
				return null;
		}
	}
}
