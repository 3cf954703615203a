/*
 * Records one connect or disconnect between two IGadgetIOPort objects so an editor can reverse it
 * and reapply it. Redo repeats the recorded operation on the first port, passing the second port
 * as the peer. Undo performs the opposite operation with the same flags. Both methods do nothing
 * when the first port is null, and both pass false as the last argument.
 */
using System;
using RALROVO.AlvoTix.HW.Interface;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    public class GadgetIOPortAction : IEditorAction
    {
        private bool m_connect;
        private IGadgetIOPort m_port1; 
        private IGadgetIOPort m_port2;
        private bool m_visual; 
        private bool m_force;
        private Guid m_step;

        public GadgetIOPortAction(bool p_connect, IGadgetIOPort p_port1, IGadgetIOPort p_port2, bool p_visual, bool p_force)
        {
            m_connect = p_connect;
            m_port1 = p_port1;
            m_port2 = p_port2;
            m_visual = true;
            m_force = p_force;
        }

        /// <summary>
        /// An identifier held for the editor; this class only stores it and returns it.
        /// </summary>
        public Guid Step
        {
            get
            {
                return m_step;
            }
            set
            {
            	m_step = value;
            }
        }

        public void Undo()
        {
            if (m_port1 != null)
            {
                if (m_connect)
                {
                    m_port1.Disconnect(m_port2, m_force, m_visual, false);
                }
                else
                {
                    m_port1.Connect(m_port2, m_force, m_visual, false);
                }
            }
        }
        
        public void Redo()
        {
            if(m_port1 != null)
            {
               if (m_connect)
               {
                   m_port1.Connect(m_port2, m_force, m_visual, false);
               }
               else
               { 
                   m_port1.Disconnect(m_port2, m_force, m_visual, false);
               }
            }
        }
    }
}
