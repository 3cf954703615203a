/*
 * The dialog's result is the cold-restart choice. The constructor sets it to false and HasResult
 * to true at once, and each ColdRestart change rewrites it.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    using RALROVO.ApplicationModel.View.Dialog;

    public class RebootPlc : DialogLogicBase<bool>
    {
        private bool m_ColdRestart;

        public bool ColdRestart
        {
            get => m_ColdRestart;
            set
            {
                m_ColdRestart = value;
                UpdateResult();
            }
        }

        public RebootPlc()
        {
            UpdateResult();
        }

        private void UpdateResult()
        {
            HasResult = true;
            Result = m_ColdRestart;
        }
    }
}
