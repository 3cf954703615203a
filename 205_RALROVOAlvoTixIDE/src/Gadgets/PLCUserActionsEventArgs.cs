/*
 * Carries one user action on a PLC diagram: its action type and the mouse and keyboard event data
 * given at construction. It can also carry the index, side and accessor of a clicked variable,
 * which are filled in afterwards through setters. Mouse and key data are read-only once the object
 * exists, while the action type can still be changed.
 */
using System;
using System.Windows.Forms;


namespace RALROVO.AlvoTix.IDE.Gadgets
{
    public class PLCUserActionsEventArgs : EventArgs
    {
        private MouseEventArgs m_MouseArgs;
        public MouseEventArgs MouseArgs
        {
            get
            {
                return m_MouseArgs;
            }
        }

        private KeyEventArgs m_KeyArgs;
        public KeyEventArgs KeyArgs
        {
            get
            {
                return m_KeyArgs;
            }
        }

        private int m_ClickedVar;
        public int ClickedVariableIndex
        {
            get
            {
                return m_ClickedVar;
            }
            set
            {
                m_ClickedVar = value; 
            }
        }

        private Side m_ClickedVariableSide;
        public Side ClickedVariableSide
        {
            get
            {
                return m_ClickedVariableSide;
            }
            set
            {
                m_ClickedVariableSide = value;
            }
        }

        private IVariableAccessor m_ClickedVariableAccessor;
        public IVariableAccessor ClickedVariableAccessor
        {
            get
            {
                return m_ClickedVariableAccessor;
            }
            set
            {
                m_ClickedVariableAccessor = value;
            }
        }

        private PLCUserActionType m_ActionType;
        public PLCUserActionType ActionType
        {
            get
            {
                return m_ActionType;
            }

            set
            {
                m_ActionType = value;
            }
        }

        /// <summary>
        /// Only the action type and the two event arguments are set here. The clicked-variable
        /// members keep their defaults (0, the default Side and null) until they are assigned.
        /// </summary>
        public PLCUserActionsEventArgs(PLCUserActionType actionType, MouseEventArgs me, KeyEventArgs ke)
        {
            m_ActionType = actionType;
            m_MouseArgs = me;
            m_KeyArgs = ke;
        }
    }
}
