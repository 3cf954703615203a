/*
 * Represents one selectable group row with a name and ID, and reports whether its selection
 * differs from the state it was created with.
 */
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    public class UserRigthsEditorGroupsParametersView : PropertyChangedNotifierBase 
    {
        private string m_Name;

        public string Name
        {
            get { return m_Name; }
            set { DoPropertyChange(ref m_Name, nameof(Name), value); }
        }

        private int m_Id;

        public int ID
        {
            get { return m_Id; }
            set { DoPropertyChange(ref m_Id, nameof(ID), value); }
        }

        private bool m_Selected;

        public bool Selected
        {
            get { return m_Selected; }
            set
            {
                var oldState = IsChanged;
                DoPropertyChange(ref m_Selected, nameof(Selected), value);
                // IsChanged is computed rather than stored, so its notification is raised here
                // only when the comparison actually flips.
                if (oldState != IsChanged) RaisePropertyChanged(nameof(IsChanged));
            }
        }

        // nonpersistent members
        private bool m_InitialState;
        public bool IsChanged => !(m_InitialState == m_Selected);

        public UserRigthsEditorGroupsParametersView(string name, int id, bool isSelected = false)
		{
            m_Name = name;
            m_Id = id;
            // The initial state is captured once. Selecting and then deselecting a row that
            // started unselected returns IsChanged to false.
            m_Selected = m_InitialState = isSelected;
        }
    }
}
