/*
 * Serializable container for a list of VariableDescriptor objects, created empty and carried as
 * the payload of drag-and-drop operations.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.AlvoTix.VariablesManager
{
	[Serializable()]
	public class DragDropVariablesList
	{
        private List<VariableDescriptor> mSelectedVariables;
        public List<VariableDescriptor> SelectedVariables
        {
            get { return mSelectedVariables; }
            set { mSelectedVariables = value; }
        }

		public DragDropVariablesList()
		{
			mSelectedVariables = new List<VariableDescriptor>();
		}
	}
}
