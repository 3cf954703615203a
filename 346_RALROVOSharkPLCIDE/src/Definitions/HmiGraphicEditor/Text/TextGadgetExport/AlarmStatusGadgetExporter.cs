/*
 * Builds one AlarmStatus menu gadget from a text menu entry that can link up to four variables:
 * alarm, alarm status, acknowledge and reset. The constructor wraps each link that is present in a
 * LinkedVariable and stores the remaining text and action properties. GetHmiData copies the stored
 * values into a new AlarmStatus. A reference whose link is missing is written as null.
 * LinkedVariables yields only the links that were set, in a fixed order.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport 
{
    //-----------------------------------------------------------------------------------
    public class AlarmStatusGadgetExporter : TextGadgetExporterBase, ILinkedVariables 
    {
        /// <summary>
        /// Each of the four links stays null when its property is unset on the gadget.
        /// </summary>
        private LinkedVariable m_AlarmVariable;
        private LinkedVariable m_AlarmStatusVariable;
        /// <summary>
        /// The acknowledge and reset links are built with true as the third LinkedVariable
        /// argument, while the alarm and status links use the two-argument form.
        /// </summary>
        private LinkedVariable m_AcknowledgeVariable;
        private LinkedVariable m_ResetVariable;
        private string         m_DisplayName;
        private string         m_ActionAlarmAcknowledge;
        private string         m_ActionAlarmMemoryReset;
        private bool           m_AutomatedSpaces;

        public AlarmStatusGadgetExporter(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler) : base(entry, exportHandler)
        {
            var gadget = Gadget;
            var alarmVariable = HmiTextGadgetProperties.Link.Get(gadget);
            var alarmStatusVariable = HmiTextGadgetProperties.AlarmStatusVariable.Get(gadget);
            var acknowledgeVariable = HmiTextGadgetProperties.AcknowledgeVariable.Get(gadget);
            var resetVariable = HmiTextGadgetProperties.ResetVariable.Get(gadget);
            // Each link is checked on its own, so any mix of set and unset links is accepted. For
            // example, an entry with only Link and ResetVariable set produces two non-null fields.
            if(alarmVariable != null)
            {
                m_AlarmVariable = new LinkedVariable(HmiTextGadgetProperties.Link, alarmVariable);
            }

            if (alarmStatusVariable != null)
            {
                m_AlarmStatusVariable = new LinkedVariable(HmiTextGadgetProperties.AlarmStatusVariable, alarmStatusVariable);
            }

            if (acknowledgeVariable != null)
            {
                // The extra true argument is the only difference between how these two links and
                // the first two are wrapped.
                m_AcknowledgeVariable = new LinkedVariable(HmiTextGadgetProperties.AcknowledgeVariable, acknowledgeVariable, true);
            }

            if (resetVariable != null)
            {
                m_ResetVariable = new LinkedVariable(HmiTextGadgetProperties.ResetVariable, resetVariable, true);
            }


            m_DisplayName = HmiTextGadgetProperties.DisplayNameLcd.Get(gadget);
            m_ActionAlarmAcknowledge = HmiTextGadgetProperties.ActionAlarmAcknowledge.Get(gadget);
            m_ActionAlarmMemoryReset = HmiTextGadgetProperties.ActionAlarmMemoryReset.Get(gadget);
            m_AutomatedSpaces = HmiTextGadgetProperties.AutomatedSpaces.Get(gadget);
        }

        //-------------------------------------------------------------------------------------------
        public override LcdMenuGadget GetHmiData()
        {
            // A new gadget is created on every call, so the result never shares an instance with
            // an earlier export.
            var gadget = new AlarmStatus();

            // Each if/else writes the link's Uri when the link exists and null otherwise. The same
            // pattern repeats for the status, acknowledge and reset references.
            if (m_AlarmVariable != null)
            {
                gadget.AlarmVariableReference = m_AlarmVariable.Uri;
            }
            else
            {
                gadget.AlarmVariableReference = null;
            }

            if (m_AlarmStatusVariable != null)
            {
                gadget.AlarmStatusVariableReference = m_AlarmStatusVariable.Uri;
            }
            else
            {
                gadget.AlarmStatusVariableReference = null;
            }

            if (m_AcknowledgeVariable != null)
            {
                gadget.AcknowledgeVariableReference = m_AcknowledgeVariable.Uri;
            }
            else
            {
                gadget.AcknowledgeVariableReference = null;
            }

            if (m_ResetVariable != null)
            {
                gadget.ResetVariableReference = m_ResetVariable.Uri;
            }
            else
            {
                gadget.ResetVariableReference = null;
            }

            // The display text and the automated-spaces flag are handed to the base class's
            // ProcessSingleText. StringFormat is always empty for this gadget.
            gadget.Text = ProcessSingleText(m_DisplayName, m_AutomatedSpaces);
            gadget.StringFormat = string.Empty;
            // The two action strings are copied as read from the gadget, with no check for null or
            // empty.
            gadget.ActionAlarmAcknowledge = m_ActionAlarmAcknowledge;
            gadget.ActionAlarmMemoryReset = m_ActionAlarmMemoryReset;

            return gadget;
        }

        //-------------------------------------------------------------------------------------------
        public IEnumerable<LinkedVariable> LinkedVariables
        {
            // Yields alarm, status, acknowledge and reset in that order, skipping null fields, so
            // between zero and four items come out. With only the alarm and reset links set, the
            // sequence is exactly those two, alarm first.
            get
            {
                if (m_AlarmVariable != null)
                {
                    yield return m_AlarmVariable;
                }

                if (m_AlarmStatusVariable != null)
                {
                    yield return m_AlarmStatusVariable;
                }

                if (m_AcknowledgeVariable != null)
                {
                    yield return m_AcknowledgeVariable;
                }

                if (m_ResetVariable != null)
                {
                    yield return m_ResetVariable;
                }
            }
        }
    }
}
