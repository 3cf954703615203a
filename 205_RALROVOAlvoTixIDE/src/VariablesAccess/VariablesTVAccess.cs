/*
 * Holds variable items placed on an in-memory clipboard. Each item is wrapped with a flag telling
 * whether a paste should clone it. The storage keeps the wrappers in insertion order and
 * enumerates them as untyped objects.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using RALROVO.AlvoTix.Engine;
using RALROVO.AlvoTix.ConfigTool.WinForms;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.IDE.VariablesAccess
{
	public class VariableClipboardItem
	{
		private VariableItem m_item;
		private bool m_clone_on_paste;

		public VariableItem Item{ get{ return this.m_item ; }}

		public VariableClipboardItem(VariableItem item, bool clone_on_paste)
		{ 
			this.m_item = item;
			this.m_clone_on_paste = clone_on_paste;
		}
	}

	public class VariablesClipboardStorage: IEnumerable
	{
		System.Collections.ArrayList m_items_to_copy;
		public int Count { get { return this.m_items_to_copy.Count; }}

		public VariablesClipboardStorage()
		{
			this.m_items_to_copy = new System.Collections.ArrayList();
		}

		public void Add(VariableClipboardItem clipboard_item)
		{
			this.m_items_to_copy.Add(clipboard_item);
		}
		
		public void Clear()
		{
			this.m_items_to_copy.Clear();
		}

		/// <summary>
		/// Elements come back as object, so callers cast them; Add accepts only
		/// VariableClipboardItem, so that cast holds.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return this.m_items_to_copy.GetEnumerator();
		}
	}
}
