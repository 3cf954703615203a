/*
 * Turns the date/time indicator into a setter. The linked variable is marked for writing, and each
 * time HMI data is requested a left-button-down action that writes to that variable is rebuilt on
 * the panel. The kind of action depends on the variable's link: a device RTC link or a device link
 * that is not a chain link gets a DateTimeSetValueAction, and anything else gets an input action
 * chosen from the variable's elementary type.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    public class DateTimeSetterGadgetView : DateTimeIndicatorGadgetView
    {
        #region definitions
        /// <summary>
        /// Rebuilt by UpdateSetAction; stays null when no action could be created.
        /// </summary>
        protected IOnEventVariableAction m_Part_SetValueAction;
        #endregion definitions

        public DateTimeSetterGadgetView(object parent)
            : this(new GadgetBase("dateTimeSetter"), parent)
        { }

        public DateTimeSetterGadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
        }

        /// <summary>
        /// Runs from the base constructor. It renames the gadget and flags any linked variable for
        /// writing.
        /// </summary>
        protected override void InitializeView()
        {
            base.InitializeView();
            m_Part_LayoutPanel.GadgetName = "dateTimeSetter";
            if (m_SourceVariable != null)
            {
                m_SourceVariable.IsWrite = true;
            }
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // The base class creates a new variable object on this change, so the write flag is
            // set again on the new object.
            if (propertyName.Equals(GadgetProperties.VariableProperty.Name) && m_SourceVariable != null)
            {
                m_SourceVariable.IsWrite = true;
            }
        }
        protected virtual void UpdateSetAction()
        {
            // Removes the previous action, so repeated calls leave at most one set action on the
            // panel.
            if (m_Part_SetValueAction != null)
            {
                m_Part_LayoutPanel.WrappedItem.Actions.Remove(m_Part_SetValueAction);
                m_Part_SetValueAction = null;
            }

            HmiLinkBase hmiLinkBase = null;
            var sourceVariable = m_SourceVariable;
            if (sourceVariable != null)
            {
                hmiLinkBase = sourceVariable.HmiLinkBase;
            }

            if (hmiLinkBase is DeviceRTCLink || (hmiLinkBase is DeviceLink && !(hmiLinkBase is IHmiChainLink)))
            {
                m_Part_SetValueAction = new DateTimeSetValueAction();
            }
            else
            {
                // When no variable is linked, the null-conditional chain passes a null type
                // section; the null check below covers the case where no action results.
                TryCreateDateOrTimeInputAction(GetElementaryTypeForTypeSection(m_SourceVariable?.OffsetData?.TypeSection), out m_Part_SetValueAction);
            }
            if (m_Part_SetValueAction != null)
            {
                if (m_Part_SetValueAction is IInputSetValueAction setValueAction)
                {
                    setValueAction.Title = Name;
                }
                
                m_Part_SetValueAction.VariableReference = m_SourceVariable != null ? m_SourceVariable.Uri : null;
                m_Part_SetValueAction.Event = "onLeftDown";
                m_Part_LayoutPanel.WrappedItem.Actions.Add(m_Part_SetValueAction);
            }
            // The time zone is copied only to actions that implement ITimeZone.
            if (m_Part_SetValueAction is ITimeZone timeZone)
            {
                timeZone.TimeZone = TimeZone;
            }
        }

        /// <summary>
        /// Rebuilds the action before the base fills in the evaluator's variable reference and
        /// returns the panel's item.
        /// </summary>
        public override HmiElement GetHmiData()
        {
            UpdateSetAction();
            return base.GetHmiData();
        }
    }
}
