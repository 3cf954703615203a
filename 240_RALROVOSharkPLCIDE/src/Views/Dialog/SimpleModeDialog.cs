/*
 * Dialog logic for choosing whether a solution opens in simple or full mode. One stored flag backs
 * two complementary properties, so two radio-style bindings stay in sync. It starts with simple
 * mode selected and a result already present, so it can be confirmed unchanged.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;


namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class SimpleModeDialog : DialogLogicBase<bool>
    {
        bool m_SimpleMode;

        /// <summary>
        /// Either setter raises change notices for both properties and copies the flag into Result,
        /// so a Result of true means simple mode.
        /// </summary>
        public bool SimpleMode
        {
            get => m_SimpleMode; set
            {
                DoPropertyChange(ref m_SimpleMode, nameof(SimpleMode), value);
                RaisePropertyChanged(nameof(FullMode));
                Result = m_SimpleMode;
            }
        }

        public bool FullMode
        {
            get => !m_SimpleMode;
            set
            {
                // Stores the inverse: setting FullMode to true makes m_SimpleMode false.
                DoPropertyChange(ref m_SimpleMode, nameof(SimpleMode), !value);
                RaisePropertyChanged(nameof(FullMode));
                Result = m_SimpleMode;
            }
        }

        string m_Hint;
        public string Hint
        {
            get => m_Hint;
            set => DoPropertyChange(ref m_Hint, nameof(Hint), value);
        }

        public SimpleModeDialog()
        {
            SimpleMode = true;
            HasResult = true;
            Hint = GT._("Solution in Simple Mode (limited functionality, programming\n"+
                        "only in FBD, easier engineering) can be anytime switched\n"+
                        "irreversibly to Full Mode (both FBD and ST programming,\n"+
                        "all functions, more flexible configuration).\n\n"+
                        "If you are not sure now, select Simple Mode.");
        }
    }

}
