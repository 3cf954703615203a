/*
 * A mutable list of selected variable wrappers with an extra InsertIn flag. Every IList member
 * forwards to a private List, so order, duplicates, null entries and index exceptions behave as in
 * List<T>. InsertIn starts false and is not read in this class; callers set and read it.
 */
using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog
{
	public class SelectHmiVariableResult: IList<IDialogItemWrapper>
	{
		private List<IDialogItemWrapper> m_Results;
		private bool m_InsertIn;

		public SelectHmiVariableResult()
		{
			m_Results=new List<IDialogItemWrapper>();
			m_InsertIn=false;
		}

		public bool InsertIn
		{
			get => m_InsertIn;
			set => m_InsertIn=value;
		}

		public IDialogItemWrapper this[int index]
		{
			get => m_Results[index];
			set => m_Results[index]=value;
		}

		public int Count => m_Results.Count;

		/// <summary>
		/// Always writable; Add, Insert and Remove change the wrapped list directly.
		/// </summary>
		public bool IsReadOnly => false;

		public void Add(IDialogItemWrapper item)
		{
			m_Results.Add(item);
		}

		public void Clear()
		{
			m_Results.Clear();
		}

		public bool Contains(IDialogItemWrapper item)
		{
			return m_Results.Contains(item);
		}

		public void CopyTo(IDialogItemWrapper[] array,int arrayIndex)
		{
			m_Results.CopyTo(array,arrayIndex);
		}

		public IEnumerator<IDialogItemWrapper> GetEnumerator()
		{
			return m_Results.GetEnumerator();
		}

		public int IndexOf(IDialogItemWrapper item)
		{
			return m_Results.IndexOf(item);
		}

		public void Insert(int index,IDialogItemWrapper item)
		{
			m_Results.Insert(index,item);
		}

		public bool Remove(IDialogItemWrapper item)
		{
			return m_Results.Remove(item);
		}

		public void RemoveAt(int index)
		{
			m_Results.RemoveAt(index);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return m_Results.GetEnumerator();
		}
	}
}
