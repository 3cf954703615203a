using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Written from its caller (IdeVersionValidator, when a solution is opened and several
    /// IDE versions are installed): the hint, the installed IDEs to pick from (as the launcher lists
    /// them), or this instance instead, and whether this instance closes when another opens the
    /// solution. Its result is the picked installation; it has one once an installation is picked or
    /// this instance chosen.
    /// </summary>
    public class SelectIdeVersionDialog : DialogLogicBase<ProductInstallation>
    {
        private string m_HintMessage;
        private ProductInstallationView m_SelectedInstallation;
        private bool m_OpenInCurrentInstance;
        private bool m_CloseCurrentInstance;

        public SelectIdeVersionDialog()
        {
            InstalledIDE = IdeVersion.GetInstalledIDE().Select(x => new ProductInstallationView(x)).ToArray();
        }

        public string HintMessage
        {
            get { return m_HintMessage; }
            set { DoPropertyChange(ref m_HintMessage, () => HintMessage, value); }
        }

        public ProductInstallationView[] InstalledIDE { get; private set; }

        public ProductInstallationView SelectedInstallation
        {
            get { return m_SelectedInstallation; }
            set
            {
                DoPropertyChange(ref m_SelectedInstallation, () => SelectedInstallation, value);
                Result = value?.WrappedItem;
                HasResult = value != null || OpenInCurrentInstance;
            }
        }

        public bool OpenInCurrentInstance
        {
            get { return m_OpenInCurrentInstance; }
            set
            {
                DoPropertyChange(ref m_OpenInCurrentInstance, () => OpenInCurrentInstance, value);
                HasResult = value || SelectedInstallation != null;
            }
        }

        public bool CloseCurrentInstance
        {
            get { return m_CloseCurrentInstance; }
            set { DoPropertyChange(ref m_CloseCurrentInstance, () => CloseCurrentInstance, value); }
        }
    }
}
