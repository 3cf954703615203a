using System;
using System.Linq;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// The history download dialog (never came; written from its caller, the download
    /// command): edits the download's controllers, time range, file, separator and time zone, and
    /// gives the download as its result once a file is named and a controller chosen.
    /// </summary>
    class DownloadHistory : DialogLogicBase<DownloadHistoryResult>
    {
        private readonly DownloadHistoryResult m_Download;

        public DownloadHistory(DownloadHistoryResult download)
        {
            m_Download = download;
            foreach (var controller in download.Controllers)
                controller.PropertyChanged += (s, e) => UpdateResult();
            UpdateResult();
        }

        public DownloadHistoryControllerItem[] Controllers => m_Download.Controllers;

        public string FileName
        {
            get => m_Download.FileName;
            set { m_Download.FileName = value; RaisePropertyChanged(nameof(FileName)); UpdateResult(); }
        }

        public DateTime FromTime
        {
            get => m_Download.FromTime;
            set { m_Download.FromTime = value; RaisePropertyChanged(nameof(FromTime)); }
        }

        public DateTime ToTime
        {
            get => m_Download.ToTime;
            set { m_Download.ToTime = value; RaisePropertyChanged(nameof(ToTime)); }
        }

        public char Separator
        {
            get => m_Download.Separator;
            set { m_Download.Separator = value; RaisePropertyChanged(nameof(Separator)); }
        }

        public bool UseUtcTime
        {
            get => m_Download.UseUtcTime;
            set { m_Download.UseUtcTime = value; RaisePropertyChanged(nameof(UseUtcTime)); }
        }

        private void UpdateResult()
        {
            HasResult = !string.IsNullOrWhiteSpace(m_Download.FileName) && m_Download.Controllers.Any(c => c.Enabled);
            Result = HasResult ? m_Download : null;
        }
    }
}
