using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// A controller of a history download and whether its history is downloaded (never
    /// came; written from its callers: the download command lists one per controller of the log's
    /// probes, the download task skips those not enabled).
    /// </summary>
    public class DownloadHistoryControllerItem : PropertyChangedNotifierBase
    {
        private bool m_Enabled;

        public DownloadHistoryControllerItem(Item controller, bool enabled)
        {
            Controller = controller;
            m_Enabled = enabled;
        }

        public Item Controller { get; private set; }

        public bool Enabled
        {
            get => m_Enabled;
            set => DoPropertyChange(ref m_Enabled, nameof(Enabled), value);
        }
    }
}
