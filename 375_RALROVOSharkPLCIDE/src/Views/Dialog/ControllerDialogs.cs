using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.HwTerminalPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

// The dialog logic of the HW tools' controller operations, written from their callers (HwToolCommandImpl's
// attach, configuration, runtime, terminal, log and time commands; the status view). Their views never came; the
// members are those the commands read, each page writing its choice into the wizard's shared result.
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>The configuration upload wizard's result (the probing method and the reboot choice of the first page).</summary>
    public class SetParametersDialogResult : ControllerOperationResultBase
    {
        public SetParametersDialogResult(Item controller) : base(controller) { }
    }

    /// <summary>Base of the attach wizard's pages: they fill the shared AttachControllerDialogResult.</summary>
    public abstract class AttachDialogPage : DialogLogicBase<ControllerOperationResultBase>
    {
        private string m_ErrorMessage;

        protected AttachDialogPage(ControllerOperationResultBase result)
        {
            Result = result;
        }

        protected AttachControllerDialogResult Attach => (AttachControllerDialogResult)Result;

        public string ErrorMessage
        {
            get => m_ErrorMessage;
            protected set => ChangeProperty(ref m_ErrorMessage, value);
        }
    }

    /// <summary>Manual attach: the controller's address, port, serial number and platform as the user gives them.</summary>
    public class DialogAttachManual : AttachDialogPage
    {
        public DialogAttachManual(ControllerOperationResultBase result) : base(result)
        {
            if (Attach.Port == 0)
                Attach.Port = 12346;
            Attach.Platform = Attach.Platform ?? PlatformsManager.Current.Get(result.Controller);
            Update();
        }

        public IEnumerable<IControllerPlatform> Platforms =>
            PlatformsManager.Current.Platforms.Where(p => p.Visibility != PlatformVisibility.HideFromList && p.Visibility != PlatformVisibility.HideFromListAndDetection);

        public string Host { get => Attach.Host; set { Attach.Host = value; Update(); } }
        public int Port { get => Attach.Port; set { Attach.Port = value; Update(); } }
        public long SerialNumber { get => Attach.SerialNumber; set { Attach.SerialNumber = value; Update(); } }
        public IControllerPlatform SelectedPlatform { get => Attach.Platform; set { Attach.Platform = value; Update(); } }

        void Update()
        {
            RaisePropertyChanged(string.Empty);
            HasResult = !string.IsNullOrWhiteSpace(Attach.Host) && Attach.Port > 0 && Attach.Platform != null;
        }
    }

    /// <summary>
    /// Detection: each slave address of the range (the controller's own one without Broadcast) is asked for its
    /// identification over the controller's connection parameters; the user picks one of those found. UDP broadcast
    /// detection needs an SSCP broadcast transport that no part gives: it is reported, not run.
    /// </summary>
    public class DialogAttachDetecting : AttachDialogPage
    {
        private readonly CancellationTokenSource m_Cancellation = new CancellationTokenSource();
        private PlcBasicInfo[] m_Found = new PlcBasicInfo[0];
        private bool m_IsDetecting;

        public DialogAttachDetecting(ControllerOperationResultBase result) : base(result)
        {
            if (result.ProbeMethod == PlcProbingMethod.UdpBroadcast)
            {
                ErrorMessage = GT._("Detection by UDP broadcast is not available");
                return;
            }
            IsDetecting = true;
            System.Threading.Tasks.Task.Run(() => Detect(m_Cancellation.Token));
        }

        public IEnumerable<PlcBasicInfo> FoundControllers => m_Found;

        public bool IsDetecting { get => m_IsDetecting; private set => ChangeProperty(ref m_IsDetecting, value); }

        public PlcBasicInfo SelectedController
        {
            get => Attach.SelectedController;
            set
            {
                Attach.SelectedController = value;
                Attach.Platform = value != null ? PlatformsManager.Current.Get(value) : null;
                RaisePropertyChanged(nameof(SelectedController));
                HasResult = value != null;
            }
        }

        void Detect(CancellationToken token)
        {
            var found = new List<PlcBasicInfo>();
            var addresses = Attach.Broadcast
                ? Enumerable.Range(Attach.StartAddress, Math.Max(0, Attach.EndAddress - Attach.StartAddress + 1)).Select(a => (byte)a)
                : new[] { ConnectionParametersGroup.GetSlaveAddress(Attach.Controller) };
            try
            {
                var (client, _) = ClientHelpers.CreateClientAndLogin(Attach.Controller, token);
                using (client)
                {
                    foreach (var address in addresses)
                    {
                        token.ThrowIfCancellationRequested();
                        try
                        {
                            var info = client.GetBasicInfoSimple(address, -1, Attach.Username, Attach.Password);
                            if (info != null)
                                found.Add(info);
                        }
                        catch (SscpErrorException) { }
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (SscpErrorException ex) { ErrorMessage = SH.Format(GT._("Detection failed - {0}"), ex.ErrorCode); }
            GlobalContext.UIContext.Post(_ =>
            {
                m_Found = found.ToArray();
                Attach.FoundControllers = m_Found;
                IsDetecting = false;
                RaisePropertyChanged(nameof(FoundControllers));
                if (m_Found.Length == 1)
                    SelectedController = m_Found[0];
            });
        }

        protected override void OnDisposing()
        {
            m_Cancellation.Cancel();
            base.OnDisposing();
        }
    }

    /// <summary>The chosen controller's capabilities downloaded (ProcessCapabilitiesTask.BundleDownload) into the result.</summary>
    public class DialogAttachDownloadHwCaps : AttachDialogPage
    {
        public DialogAttachDownloadHwCaps(ControllerOperationResultBase result) : base(result)
        {
            Download();
        }

        async void Download()
        {
            var parameters = new ProcessCapabilitiesParams(CommandContext.CurrentToken, Attach.Controller);
            var context = await ProcessCapabilitiesTask.BundleDownload.InvokeAsync(parameters);
            Attach.DownloadHwCapsStatus = context.TaskBundle.Result;
            Attach.RawHwCapabilities = parameters.RawData;
            if (Attach.DownloadHwCapsStatus != ErrorCodes.NoError)
                ErrorMessage = SH.Format(GT._("Capabilities download failed - {0}"), Attach.DownloadHwCapsStatus);
            HasResult = true;
        }
    }

    /// <summary>The capabilities' outcome: without them the user may go on with limited functions (the manual page).</summary>
    public class DialogAttachHwCapabilities : AttachDialogPage
    {
        private bool m_ContinueWithLimitedFunc;

        public DialogAttachHwCapabilities(ControllerOperationResultBase result) : base(result)
        {
            ContinueWithLimitedFunc = Attach.RawHwCapabilities == null;
            HasResult = true;
        }

        public bool CapabilitiesLoaded => Attach.RawHwCapabilities != null;

        public bool ContinueWithLimitedFunc
        {
            get => m_ContinueWithLimitedFunc;
            set => ChangeProperty(ref m_ContinueWithLimitedFunc, value);
        }
    }

    /// <summary>The attach wizard's last page: whether the controller's configuration is downloaded after attaching.</summary>
    public class DownloadConfigDialog : AttachDialogPage
    {
        public DownloadConfigDialog(ControllerOperationResultBase result) : base(result)
        {
            Attach.DownloadConfig = true;
            HasResult = true;
        }

        public bool DownloadConfig
        {
            get => Attach.DownloadConfig;
            set { Attach.DownloadConfig = value; RaisePropertyChanged(nameof(DownloadConfig)); }
        }
    }

    /// <summary>The configuration upload (SetControllerParametersTask) with the wizard's choices; its messages shown.</summary>
    public class DialogSetParameters : DialogLogicBase<ControllerOperationResultBase>
    {
        private string m_Messages;

        public DialogSetParameters(ControllerOperationResultBase result)
        {
            Result = result;
            Upload();
        }

        public string Messages { get => m_Messages; private set => ChangeProperty(ref m_Messages, value); }

        async void Upload()
        {
            var parameters = new SetParametersTaskParams(CommandContext.CurrentToken, Result.Controller, Result.ProbeMethod)
            {
                RebootControllerAfterFinish = Result.RebootControllerAfterFinish
            };
            await SetControllerParametersTask.Bundle.InvokeAsync(parameters);
            parameters.ProcessMessages(out var warnings, out var errors, out var info);
            Messages = string.Join(Environment.NewLine, new[] { errors, warnings, info }.Where(m => m != null));
            HasResult = true;
        }
    }

    /// <summary>The terminal's platform.</summary>
    public class AttachTerminalDialogResult
    {
        public ITerminalPlatform Platform { get; set; }
    }

    /// <summary>A terminal platform chosen among the defined ones (the current device id preselected).</summary>
    public class AttachTerminalDialog : DialogLogicBase<AttachTerminalDialogResult>
    {
        private AttachTerminalDialog(string deviceId)
        {
            Result = new AttachTerminalDialogResult { Platform = Platforms.FirstOrDefault(p => p.DeviceId == deviceId) };
            HasResult = Result.Platform != null;
        }

        public static AttachTerminalDialog Create(string deviceId) => new AttachTerminalDialog(deviceId);

        public IEnumerable<ITerminalPlatform> Platforms => TerminalPlatformsManager.Current.TerminalPlatforms;

        public ITerminalPlatform SelectedPlatform
        {
            get => Result.Platform;
            set { Result.Platform = value; RaisePropertyChanged(nameof(SelectedPlatform)); HasResult = value != null; }
        }
    }

    /// <summary>The platform whose runtime is uploaded, among the compatible ones, with the upload's warning.</summary>
    public class UploadRtSelectPlatformDialog : DialogLogicBase<IControllerPlatform>
    {
        public UploadRtSelectPlatformDialog(IControllerPlatform[] platforms)
        {
            Platforms = platforms;
            SelectedPlatform = platforms.FirstOrDefault();
        }

        public IControllerPlatform[] Platforms { get; }

        public string ErrorMessage { get; set; }

        public IControllerPlatform SelectedPlatform
        {
            get => Result;
            set { Result = value; RaisePropertyChanged(nameof(SelectedPlatform)); HasResult = value != null; }
        }
    }

    /// <summary>A downloaded text shown (the compiled-in platforms, a system log).</summary>
    public class ShowCompiledRtVersions : DialogLogicBase<bool>
    {
        private string m_LogContent;

        public ShowCompiledRtVersions()
        {
            Result = true;
            HasResult = true;
        }

        public string LogContent { get => m_LogContent; set => ChangeProperty(ref m_LogContent, value); }
    }

    /// <summary>The controller's system log from a level up, with the controller's time of the download.</summary>
    public class SystemLogDialog : ShowCompiledRtVersions
    {
        public SystemLogDialog(Item controller, DateTime downloadedAt, LogLevel level)
        {
            Controller = controller;
            DownloadedAt = downloadedAt;
            Level = level;
        }

        public Item Controller { get; }
        public DateTime DownloadedAt { get; }
        public LogLevel Level { get; }
    }

    /// <summary>The time the controller's clock is set to and whether it is local time (else UTC); now, local, at first.</summary>
    public class TimeSetup : DialogLogicBase<Tuple<DateTime, bool>>
    {
        private DateTime m_Time = DateTime.Now;
        private bool m_LocalTime = true;

        public TimeSetup()
        {
            Update();
        }

        public DateTime Time { get => m_Time; set { ChangeProperty(ref m_Time, value); Update(); } }
        public bool LocalTime { get => m_LocalTime; set { ChangeProperty(ref m_LocalTime, value); Update(); } }

        void Update()
        {
            Result = Tuple.Create(m_Time, m_LocalTime);
            HasResult = true;
        }
    }

    /// <summary>Flashes a window's taskbar button (Win32 FlashWindowEx) until it is stopped or the window gets the focus.</summary>
    internal static class FlashingWindow
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        private const uint FLASHW_STOP = 0, FLASHW_ALL = 3, FLASHW_TIMERNOFG = 12;

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO info);

        public static void FlashWindow(Window window, uint count) => Flash(window, FLASHW_ALL | FLASHW_TIMERNOFG, count);

        public static void StopFlashingWindow(Window window) => Flash(window, FLASHW_STOP, 0);

        private static void Flash(Window window, uint flags, uint count)
        {
            if (window == null)
                return;
            var info = new FLASHWINFO { hwnd = new WindowInteropHelper(window).Handle, dwFlags = flags, uCount = count };
            info.cbSize = (uint)Marshal.SizeOf(info);
            FlashWindowEx(ref info);
        }
    }
}
