/*
 * Pairs a TouchEditProject with a description string. The constructor stores both as given, and
 * the properties read or replace them without checks.
 */
namespace RALROVO.JalmeDor.SCADA.Application.Shared.Projects.AccessoryClasses
{
    public class TouchEditAction
    {
        private TouchEditProject m_projectState;
        private string m_ActionDestcription;

        public TouchEditProject ProjectState
        {
            get
            {
                return m_projectState;
            }
            set
            {
                m_projectState = value;
            }
        }
        public string ActionDestcription
        {
            get
            {
                return m_ActionDestcription;
            }
            set
            {
                m_ActionDestcription = value;
            }
        }

        /// <summary>
        /// Either argument may be null, because the constructor does no checking.
        /// </summary>
        public TouchEditAction(TouchEditProject project, string actionDescription)
        {
            m_projectState = project;
            m_ActionDestcription = actionDescription;
            
        }
    }
}
