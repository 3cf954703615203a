/*
 * Builds one AlarmPointStatus menu gadget from a text menu entry. The constructor reads every
 * property it needs from the base class's Gadget once and stores the values in fields. GetHmiData
 * later copies those fields into a new gadget, together with the processed display text.
 * LinkedVariables reports which of the two variable links were actually set. Because each
 * GetHmiData call creates a new gadget, repeated calls give separate objects with equal values.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport 
{
    //-----------------------------------------------------------------------------------
    public class AlarmPointGadgetExporter : TextGadgetExporterBase, ILinkedVariables 
    {
        /// <summary>
        /// Null when the entry has no Link value. GetHmiData and LinkedVariables both test for that
        /// before using it.
        /// </summary>
        private LinkedVariable m_AlarmPointVariable;
        /// <summary>
        /// Null when the entry has no AlarmPointStateVariable value. It is handled the same way as
        /// the alarm-point link.
        /// </summary>
        private LinkedVariable m_AlarmPointStateVariable;
        private string         m_DisplayName;
        private string         m_ActionAlarmAcknowledge;
        private string         m_ActionAlarmMemoryReset;
        private bool           m_AutomatedSpaces;

        //-------------------------------------------------------------------------------
        public AlarmPointGadgetExporter(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler) : base(entry, exportHandler)
        {
            var gadget = Gadget;
            var alarmPointVariable = HmiTextGadgetProperties.Link.Get(gadget);
            var alarmPointStateVariable = HmiTextGadgetProperties.AlarmPointStateVariable.Get(gadget);
            
            // A LinkedVariable is built only for a link that is present, so an unset property
            // leaves the field null instead of wrapping a null reference.
            if(alarmPointVariable != null)
            {
                m_AlarmPointVariable = new LinkedVariable(HmiTextGadgetProperties.Link, alarmPointVariable);
            }

            if(alarmPointStateVariable != null)
            {
                m_AlarmPointStateVariable = new LinkedVariable(HmiTextGadgetProperties.AlarmPointStateVariable, alarmPointStateVariable);
            }

            m_DisplayName = HmiTextGadgetProperties.DisplayNameLcd.Get(gadget);
            m_ActionAlarmAcknowledge = HmiTextGadgetProperties.ActionAlarmAcknowledge.Get(gadget);
            m_ActionAlarmMemoryReset = HmiTextGadgetProperties.ActionAlarmMemoryReset.Get(gadget);
            m_AutomatedSpaces = HmiTextGadgetProperties.AutomatedSpaces.Get(gadget);
        }

        //-------------------------------------------------------------------------------------------
        public override LcdMenuGadget GetHmiData()
        {
            // ?.Uri writes null into a reference whose link is absent, so the gadget is still
            // produced. StringFormat is always empty for this gadget type.
            return new AlarmPointStatus()
            {
                AlarmStatusVariableReference = m_AlarmPointVariable?.Uri,
                AlarmPointStateVariableReference = m_AlarmPointStateVariable?.Uri,
                Text = ProcessSingleText(m_DisplayName, m_AutomatedSpaces),
                StringFormat = string.Empty,
                ActionAlarmAcknowledge = m_ActionAlarmAcknowledge,
                ActionAlarmMemoryReset = m_ActionAlarmMemoryReset,
            };
        }

        //-------------------------------------------------------------------------------------------
        public IEnumerable<LinkedVariable> LinkedVariables
        { 
            // Yields the alarm-point link, then the state link, skipping any that are null, so the
            // result has zero, one or two items. The fields are read when the sequence is
            // enumerated, not when the property is fetched.
            get
            {
                if(m_AlarmPointVariable != null)
                {
                    yield return m_AlarmPointVariable;
                }

                if(m_AlarmPointStateVariable != null)
                {
                    yield return m_AlarmPointStateVariable;
                }
            }
        }
    }
}
