using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Radio-button model for choosing the boot project target. Exactly one BootProjectType is
    /// held, and HasResult stays true because a default is always given.
    /// </summary>
    public class CreateBootProject : DialogLogicBase<BootProjectType>
    {
      
        #region Fields

        private BootProjectType[] m_AvailableOptions;

        private BootProjectType m_Result;

        #endregion

        #region Properties

        public bool SelectedNone
        {
            get => m_Result == BootProjectType.DontSave;
            set => SetValue(BootProjectType.DontSave, value);
        }

        /// <summary>
        /// Despite its name, this option reflects and selects BootProjectType.Area1. SelectedArea1
        /// in turn maps to Area2.
        /// </summary>
        public bool SelectedArea0
        {
            get => m_Result == BootProjectType.Area1;
            set => SetValue(BootProjectType.Area1, value);
        }

        public bool SelectedArea1
        {
            get => m_Result == BootProjectType.Area2;
            set => SetValue(BootProjectType.Area2, value);
        }

        public bool SelectedArea1And2
        {
            get => m_Result == BootProjectType.Area1And2;
            set => SetValue(BootProjectType.Area1And2, value);
        }

        /// <summary>
        /// Options not listed in availableOptions are collapsed, not just disabled.
        /// </summary>
        public Visibility VisibleNone => OptionVisibility(BootProjectType.DontSave);

        public Visibility VisibleArea1 => OptionVisibility(BootProjectType.Area1);

        public Visibility VisibleArea2 => OptionVisibility(BootProjectType.Area2);

        public Visibility VisibleArea1And2 => OptionVisibility(BootProjectType.Area1And2);

        #endregion

        #region Constructors

        

        public CreateBootProject(BootProjectType defaultValue, BootProjectType[] availableOptions)
        {
            m_AvailableOptions = availableOptions;

            m_Result = defaultValue;
            // The default counts as a valid choice at once, so the dialog can be confirmed without
            // any click.
            UpdateResult();
        }
        #endregion

        #region Methods

        private void UpdateResult()
        {
            HasResult = true;
            Result = m_Result;
        }

        private Visibility OptionVisibility(BootProjectType type)
        {
            return m_AvailableOptions.Contains(type) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Only a true value changes the choice. The false that a radio group sends to the button
        /// being cleared is ignored, so it cannot undo the new selection.
        /// </summary>
        private void SetValue(BootProjectType type, bool value)
        {
            if (value)
            {
                m_Result = type;
            }
            UpdateResult();
        }

        #endregion
    }
}
