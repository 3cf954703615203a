/*
 * Carries the per-controller deploy parameter sets for one multi-controller deploy, together with
 * a cancellation token and an error flag.
 */
using System.Threading;
using RALROVO.ApplicationModel.Infrastructure;
namespace RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy
{
    public class DeployControllersParameters : TaskBundleParameters
    {
        public bool ContainsError
        {
            get
            {
                return m_ContainsError;
            }

            // The flag latches: assigning true sets it and assigning false is ignored, so once an
            // error is reported it stays reported for this instance.
            set
            {
                if (value == true)
                {
                    m_ContainsError = true;
                }
            }
        }

        public DeployTaskParameters[] DeployParams
        {
            get
            {
                return m_DeployParameters;
            }

            set
            {
                m_DeployParameters = value;
            }
        }

        private bool m_ContainsError;
        private DeployTaskParameters[] m_DeployParameters;
        public DeployControllersParameters(DeployTaskParameters[] deployParams, CancellationToken token) : base(token)
        {
            m_ContainsError = false;
            m_DeployParameters = deployParams;
        }
    }
}
