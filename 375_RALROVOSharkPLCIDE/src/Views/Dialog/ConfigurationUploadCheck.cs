/*
 * Dialog logic that fetches a controller's configuration in the background and lists, field by
 * field, how the controller object's configuration differs from it. The constructor starts the
 * retrieval task with a cancellation token, and UpdateResult runs when the task finishes.
 * UpdateResult calls CompareConfiguration, which turns each compared field into a ChangeNode row
 * in the collection behind the grouped ViewSource and may set ErrorMessage and WarningMessage. If
 * no row reaches Warning, the dialog sets HasResult and invokes the Next command on its own.
 * Otherwise HasResult waits for a 10-second countdown unless SkipSafetyDelay is set. OnDisposing
 * may cancel the token, then disposes it and clears the field, which UpdateResult checks before it
 * does anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Views.Dialog {
public class ConfigurationUploadCheck : DialogLogicBase<ControllerOperationResultBase> {

  /// <summary>
  /// Created in the constructor and set to null in OnDisposing; UpdateResult treats null or
  /// cancelled as a sign to stop.
  /// </summary>
  private CancellationTokenSource m_CancellationTokenSource;

  /// <summary>
  /// Holds the parameters returned by the retrieval task; CompareConfiguration overwrites it on
  /// each comparison.
  /// </summary>
  private ControllerConfigurationParameters m_ConfigurationParameters;

  /// <summary>
  /// Grouped view over m_ConfigurationItems that the dialog binds to; rows are grouped by
  /// ChangeNode.Group.
  /// </summary>
  public CollectionViewSource ViewSource {
    get;
  }

  private string m_Header;

  public string Header {
    get { return m_Header; }
    set { ChangeProperty(ref m_Header, value); }
  }

  private string m_HintMessage;

  public string HintMessage {
    get { return m_HintMessage; }
    set { ChangeProperty(ref m_HintMessage, value); }
  }

  private string m_WarningMessage;

  public string WarningMessage {
    get { return m_WarningMessage; }
    set { ChangeProperty(ref m_WarningMessage, value); }
  }

  private string m_ErrorMessage;

  public string ErrorMessage {
    get { return m_ErrorMessage; }
    set { ChangeProperty(ref m_ErrorMessage, value); }
  }

  /// <summary>
  /// Backed by the current solution settings rather than by a field, so the value outlives this
  /// dialog. PropertyChanged is raised by hand because no ChangeProperty call is made. The
  /// countdown loop in UpdateResult re-reads it each second, so ticking it mid-countdown ends the
  /// wait early.
  /// </summary>
  public bool SkipSafetyDelay {
    get { return SolutionSettingsProperties.SkipConfigurationCheckDelayProperty.Get(SettingsService.Current.Settings); }
    set {
      SolutionSettingsProperties.SkipConfigurationCheckDelayProperty.Set(SettingsService.Current.Settings, value);
      RaisePropertyChanged(nameof(SkipSafetyDelay));
    }
  }

  private bool m_IsDownloading;

  public bool IsDownloading {
    get { return m_IsDownloading; }
    set { ChangeProperty(ref m_IsDownloading, value); }
  }

  private ObservableCollectionEx<ChangeNode> m_ConfigurationItems;

  /// <summary>
  /// One display row: the retrieved value, the new value, how risky the change is, and the
  /// slash-separated group it is listed under. Each Create overload turns its values into display
  /// strings before storing them.
  /// </summary>
  public class ChangeNode {

    public string Name { get; private set; }

    public string OriginalValue { get; private set; }

    public string NewValue { get; private set; }

    public ConfigurationChangeLevel Level { get; private set; }

    public string Group { get; private set; }

    private static string BoolString(bool value) {
      return value ? GT._("Yes") : GT._("No");
    }

    /// <summary>
    /// Booleans become localized "Yes"/"No", so a true-to-false change reads "Yes" to "No".
    /// </summary>
    public static ChangeNode Create(string name, bool originalValue, bool newValue, ConfigurationChangeLevel level, string group) {
      var node = new ChangeNode {
        Name = name,
        OriginalValue = BoolString(originalValue),
        NewValue = BoolString(newValue),
        Level = level,
        Group = group
      };
      return node;
    }

    public static ChangeNode Create(string name, int originalValue, int newValue, ConfigurationChangeLevel level, string group) {
      var node = new ChangeNode {
        Name = name,
        OriginalValue = originalValue.ToString(),
        NewValue = newValue.ToString(),
        Level = level,
        Group = group
      };
      return node;
    }

    /// <summary>
    /// Strings are stored as given, so null or empty values show as blank cells.
    /// </summary>
    public static ChangeNode Create(string name, string originalValue, string newValue, ConfigurationChangeLevel level, string group) {
      var node = new ChangeNode {
        Name = name,
        OriginalValue = originalValue,
        NewValue = newValue,
        Level = level,
        Group = group
      };
      return node;
    }

    /// <summary>
    /// Enum values are shown through their localized names rather than their raw numbers.
    /// </summary>
    public static ChangeNode Create<T>(string name, T originalValue, T newValue, ConfigurationChangeLevel level, string group) where T : struct, Enum {
      var node = new ChangeNode {
        Name = name,
        OriginalValue = originalValue.GetLocalized(),
        NewValue = newValue.GetLocalized(),
        Level = level,
        Group = group
      };
      return node;
    }

  }

  public IObservableList<ChangeNode> ConfigurationItems {
    get { return m_ConfigurationItems; }
  }

  public TaskBundle<GetParametersTaskParams, ErrorCodes> DownloadBundle {
    get;
  }

  /// <summary>
  /// Setup happens in this order: build the grouped view, reset the result, then start the
  /// retrieval and attach UpdateResult as its continuation. Because the task begins here, creating
  /// the dialog already talks to the PLC.
  /// </summary>
  public ConfigurationUploadCheck(ControllerOperationResultBase result) {
    m_ConfigurationItems = new ObservableCollectionEx<ChangeNode>();
    ViewSource = new CollectionViewSource();
    ((System.ComponentModel.ISupportInitialize)ViewSource).BeginInit();
    ViewSource.Source = m_ConfigurationItems;
    ViewSource.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
    ((System.ComponentModel.ISupportInitialize)ViewSource).EndInit();
    Result = result;
    // Starts false; it is set to true only by UpdateResult or its countdown, depending on the
    // comparison outcome.
    HasResult = false;
    Header = GT._("Retrieving configuration...");
    this.m_CancellationTokenSource = new CancellationTokenSource();
    this.IsDownloading = true;
    // The token passed here is the one OnDisposing may cancel; the probe method also decides which
    // connection-specific checks apply later.
    DownloadBundle = GetControllerParametersTask.Bundle.Invoke(GetParametersTaskParams.CreateForRetrieve(m_CancellationTokenSource.Token, result.Controller, result.ProbeMethod));
    DownloadBundle.AsActivity().ContinueInContextPost(UpdateResult);
  }

  /// <summary>
  /// Continuation of the retrieval task. It moves onto the UI context first because every property
  /// it sets is bound to the view.
  /// </summary>
  private async void UpdateResult(TaskBundleContext<GetParametersTaskParams, ErrorCodes> bundleContext) {
    await GlobalContext.UIContext.MoveInto();
    IsDownloading = false;
    // A null source means the dialog was already disposed; in that case, or if the token was
    // cancelled, no rows or messages are produced.
    if (this.m_CancellationTokenSource?.IsCancellationRequested ?? true)
      return;
    Header = GT._("New configuration may limit access to the PLC. Please verify that these changes and their potential effect are desired.");
    var bundle = bundleContext.TaskBundle;
    // On a failed retrieval no comparison runs; the localized error code is shown and the dialog
    // can proceed with no rows listed.
    if (bundle.Result != ErrorCodes.NoError) {
      ErrorMessage = SH.Format(GT._("Verification of PLC configuration failed: {0}"), bundle.Result.GetLocalized());
      HasResult = true;
      return;
    }
    var items = CompareConfiguration(bundle);
    string hintMessage = GT._("Please verify the new configuration.");
    // The comparison uses the enum's ordering, so any row at Warning level or above stops the
    // automatic step forward.
    if (items.Any(item => item.Level >= ConfigurationChangeLevel.Warning)) {
      if (!SkipSafetyDelay) {
        // Countdown shown in HintMessage: with counter starting at 10 it displays 10, 9, …, 1, one
        // second apart, and exits when counter reaches 0 or SkipSafetyDelay turns true. The first
        // hint update runs on the thread-pool thread that Task.Run uses; later ones run after
        // moving back to the UI context.
        async System.Threading.Tasks.Task HasResultAfterWait() {
          int counter = 10;
          while (!SkipSafetyDelay && counter > 0) {
            HintMessage = SH.Format("{0}\nYou can continue in {1}s", hintMessage, counter);
            counter--;
            await System.Threading.Tasks.Task.Delay(1000);
            await GlobalContext.UIContext.MoveInto();
          }
          // If SkipSafetyDelay was already true when the pool thread started, the loop body never
          // ran and the code is still off the dispatcher thread, so it moves back to the UI
          // context before setting bound properties.
          if (!Application.Current.Dispatcher.Thread.Equals(Thread.CurrentThread))
            await GlobalContext.UIContext.MoveInto();
          HintMessage = hintMessage;
          HasResult = true;
        }
        // Started with Task.Run and not awaited, so UpdateResult returns at once while the
        // countdown keeps running on its own.
        _ = System.Threading.Tasks.Task.Run(HasResultAfterWait);
        return;
      }
      else {
        // The safety delay was skipped, so the hint is shown and HasResult is set at once, but the
        // user still has to move on manually.
        HintMessage = hintMessage;
        HasResult = true;
      }
      return;
    }
    // Nothing reached Warning, so the dialog advances without user input.
    HasResult = true;
    MoveToNextStep();
  }

  /// <summary>
  /// If an activity is already registered under the Next command key, it is awaited first so that
  /// Next is not invoked twice at once. InvokeIfCan then runs Next only if it is allowed at that
  /// point.
  /// </summary>
  private async void MoveToNextStep() {
    if (KeyedSingletonActivityContext.TryGet(BaseCommands.Next, out var nextCommand))
      await nextCommand.ConfigureAwait().NoContext();
    await BaseCommands.Next.InvokeIfCan();
  }

  /// <summary>
  /// Compares the retrieved configuration (original column) with the controller object's
  /// configuration (new column) and returns one row per field. The same rows are also appended to
  /// the bound collection. ErrorMessage is assigned by several independent checks, and each
  /// assignment replaces the last, so the latest matching check decides the text shown.
  /// </summary>
  private List<ChangeNode> CompareConfiguration(TaskBundle<GetParametersTaskParams, ErrorCodes> bundle) {
    var plc = Result.Controller;
    var connectionParams = plc.Get(ControllerProperties.ConnectionParamsGroup);
    var connectionType = connectionParams.Get(ConnectionParametersGroup.ConnectionTypeProperty);
    IConnectionParameters connection = null;
    // Reading the connection parameters may throw; the failure is swallowed and connection stays
    // null, so the checks below that need a TcpConnectionParameters simply do not match.
    try {
      connection = connectionParams.Get(ConnectionParametersGroup.ConnectionParameters);
    }
    catch {
      // ignored
    }

    WarningMessage = null;
    m_ConfigurationParameters = bundle.Parameters.ConfigurationParameters;
    var lastConfiguration = bundle.Parameters.ConfigurationParameters;
    var remoteConfiguration = plc.Get(ControllerProperties_Configuration.Configuration);
    var lastConfigurationRuntime = lastConfiguration.Get(ControllerConfigurationProperties.RuntimeProperty);
    var remoteConfigurationRuntime = remoteConfiguration.Get(ControllerConfigurationProperties.RuntimeProperty);
    var lastConfigurationRuntimeSscp = lastConfigurationRuntime.Get(RuntimePartParameters.SscpProperty);
    var remoteConfigurationRuntimeSscp = remoteConfigurationRuntime.Get(RuntimePartParameters.SscpProperty);
    var lastConfigurationRuntimeProxy = lastConfigurationRuntime.Get(RuntimePartParameters.ProxyProperty);
    var remoteConfigurationRuntimeProxy = remoteConfigurationRuntime.Get(RuntimePartParameters.ProxyProperty);

    var changes = new List<ChangeNode>();

    string connectionMethodName;
#pragma warning disable CS0618 // Type or member is obsolete
    // Picks a display name for the connection that is in use. For example, DeployParams with "Tcp"
    // and SslEnabled gives "TCPS". A "Tcp" connection whose parameters could not be read falls to
    // "Unsupported".
    switch (Result.ProbeMethod) {
      case PlcProbingMethod.DeployParams when connectionType == "Tcp" && connection is TcpConnectionParameters tcpConnection:
        connectionMethodName = tcpConnection.SslEnabled ? GT._("TCPS") : GT._("TCP");
        break;
      case PlcProbingMethod.DeployParams when connectionType == "Proxy":
        connectionMethodName = GT._("Proxy");
        break;
      case PlcProbingMethod.UdpBroadcast:
        connectionMethodName = GT._("UDP");
        break;
      default:
        connectionMethodName = GT._("Unsupported");
        break;
    }
#pragma warning restore CS0618 // Type or member is obsolete
    var connectionInUseMessage = SH.Format(GT._("{0} is currently being used to update configuration."), connectionMethodName);
    var disableHint = SH.Format(GT._("{0} Disabling it will prevent you from using it."), connectionInUseMessage);
    var shouldWarnAboutLosingConnection = false;
    // The DHCP and Static blocks are not exclusive. When exactly one side uses DHCP, both run, so
    // both groups appear and both Enabled rows are marked Warning.
    if (remoteConfigurationRuntime.UseDhcp || lastConfigurationRuntime.UseDhcp) {
      var UseDhcpChangelevel = ConfigurationChangeLevel.Ok;
      if (remoteConfigurationRuntime.UseDhcp != lastConfigurationRuntime.UseDhcp) {
        UseDhcpChangelevel = ConfigurationChangeLevel.Warning;
        shouldWarnAboutLosingConnection = true;
      }
      changes.Add(ChangeNode.Create(GT._("Enabled"), lastConfigurationRuntime.UseDhcp, remoteConfigurationRuntime.UseDhcp, UseDhcpChangelevel, GT._("Networking/DHCP")));
    }
    // Runs when either side uses a static address, so every static field is listed. For example,
    // switching from DHCP to static shows the IP row without a change warning, because the
    // retrieved side had no static address to compare with. An unparsable new address still makes
    // it Error.
    if (!remoteConfigurationRuntime.UseDhcp || !lastConfigurationRuntime.UseDhcp) {
      var useDhcpChangeLevel = ConfigurationChangeLevel.Ok;
      if (remoteConfigurationRuntime.UseDhcp != lastConfigurationRuntime.UseDhcp) {
        useDhcpChangeLevel = ConfigurationChangeLevel.Warning;
        shouldWarnAboutLosingConnection = true;
      }
      changes.Add(ChangeNode.Create(GT._("Enabled"), !lastConfigurationRuntime.UseDhcp, !remoteConfigurationRuntime.UseDhcp, useDhcpChangeLevel, GT._("Networking/Static")));
      var ipAddressChangeLevel = ConfigurationChangeLevel.Ok;
      // The change check needs both sides to be static. The parse check needs only the new side to
      // be static, and Error overrides Warning because it is assigned last.
      if (!remoteConfigurationRuntime.UseDhcp) {
        if (!lastConfigurationRuntime.UseDhcp && remoteConfigurationRuntime.IpAddress != lastConfigurationRuntime.IpAddress) {
          ipAddressChangeLevel = ConfigurationChangeLevel.Warning;
          shouldWarnAboutLosingConnection = true;
        }
        if (!IPAddressValue.TryParseIPAddress(remoteConfigurationRuntime.IpAddress, false, out _))
          ipAddressChangeLevel = ConfigurationChangeLevel.Error;
      }
      changes.Add(ChangeNode.Create(GT._("IP Address"), lastConfigurationRuntime.IpAddress, remoteConfigurationRuntime.IpAddress, ipAddressChangeLevel, GT._("Networking/Static")));
      var netMaskChangelevel = ConfigurationChangeLevel.Ok;
      if (!remoteConfigurationRuntime.UseDhcp) {
        if (!lastConfigurationRuntime.UseDhcp && remoteConfigurationRuntime.NetMask != lastConfigurationRuntime.NetMask) {
          netMaskChangelevel = ConfigurationChangeLevel.Warning;
          shouldWarnAboutLosingConnection = true;
        }
        if (!IPAddressValue.TryParseIPAddress(remoteConfigurationRuntime.NetMask, false, out _))
          netMaskChangelevel = ConfigurationChangeLevel.Error;
      }
      changes.Add(ChangeNode.Create(GT._("Network Mask"), lastConfigurationRuntime.NetMask, remoteConfigurationRuntime.NetMask, netMaskChangelevel, GT._("Networking/Static")));
      var gatewayChangeLevel = ConfigurationChangeLevel.Ok;
      if (!remoteConfigurationRuntime.UseDhcp) {
        if (!lastConfigurationRuntime.UseDhcp && remoteConfigurationRuntime.Gateway != lastConfigurationRuntime.Gateway) {
          gatewayChangeLevel = ConfigurationChangeLevel.Warning;
          shouldWarnAboutLosingConnection = true;
        }
        if (!IPAddressValue.TryParseIPAddress(remoteConfigurationRuntime.Gateway, false, out _))
          gatewayChangeLevel = ConfigurationChangeLevel.Error;
      }
      changes.Add(ChangeNode.Create(GT._("Gateway"), lastConfigurationRuntime.Gateway, remoteConfigurationRuntime.Gateway, gatewayChangeLevel, GT._("Networking/Static")));
      var DNSChangeLevel = ConfigurationChangeLevel.Ok;
      if (!remoteConfigurationRuntime.UseDhcp) {
        if (!lastConfigurationRuntime.UseDhcp && remoteConfigurationRuntime.Dns != lastConfigurationRuntime.Dns) {
          DNSChangeLevel = ConfigurationChangeLevel.Warning;
          shouldWarnAboutLosingConnection = true;
        }
        if (!IPAddressValue.TryParseIPAddress(remoteConfigurationRuntime.Dns, false, out _))
          DNSChangeLevel = ConfigurationChangeLevel.Error;
      }
      changes.Add(ChangeNode.Create(GT._("DNS"), lastConfigurationRuntime.Dns, remoteConfigurationRuntime.Dns, DNSChangeLevel, GT._("Networking/Static")));
      // The network warning is raised only when the dialog was reached through deployment
      // parameters over a "Tcp" or "Proxy" connection; the flag is ignored for UDP probing.
      if (shouldWarnAboutLosingConnection && Result.ProbeMethod == PlcProbingMethod.DeployParams) {
        if (connectionType == "Tcp" || connectionType == "Proxy") {
          ErrorMessage = SH.Format(GT._("{0} Changes to network configuration may prevent you from using this option."), connectionInUseMessage);
        }
      }
    }
    var sscpConfigurationEnableChangeLevel = ConfigurationChangeLevel.Ok;
    // Turning the UDP configuration service off is a Warning, and it becomes an Error when this
    // dialog was reached by UDP broadcast probing.
    if (lastConfigurationRuntime.ConfigServiceEnable && !remoteConfigurationRuntime.ConfigServiceEnable) {
      sscpConfigurationEnableChangeLevel = ConfigurationChangeLevel.Warning;
      if (Result.ProbeMethod == PlcProbingMethod.UdpBroadcast) {
        ErrorMessage = disableHint;
        sscpConfigurationEnableChangeLevel = ConfigurationChangeLevel.Error;
      }
    }
    changes.Add(ChangeNode.Create(GT._("Enabled"), lastConfigurationRuntime.ConfigServiceEnable, remoteConfigurationRuntime.ConfigServiceEnable, sscpConfigurationEnableChangeLevel, GT._("SSCP/UDP")));
    var configPortChangeLevel = ConfigurationChangeLevel.Ok;
    // Only a change to a non-default port is flagged; changing back to the default port, or
    // keeping the same one, stays Ok.
    if (lastConfigurationRuntime.ConfigServicePort != remoteConfigurationRuntime.ConfigServicePort &&
        remoteConfigurationRuntime.ConfigServicePort != RuntimePartParameters.ConfigServerPortProperty.DefaultValue) {
      configPortChangeLevel = ConfigurationChangeLevel.Error;
      ErrorMessage = GT._("Changing to nonstandard UDP port may break detection and configuration over UDP.");
    }
    changes.Add(ChangeNode.Create(GT._("Port"), lastConfigurationRuntime.ConfigServicePort, remoteConfigurationRuntime.ConfigServicePort, configPortChangeLevel, GT._("SSCP/UDP")));
    var sscpTcpEnableChangeLevel = ConfigurationChangeLevel.Ok;
    if (lastConfigurationRuntimeSscp.TcpEnable && !remoteConfigurationRuntimeSscp.TcpEnable) {
      sscpTcpEnableChangeLevel = ConfigurationChangeLevel.Warning;
      // Disabling SSCP over TCP is an Error only when the connection in use is plain TCP; with SSL
      // enabled the separate TCPS check below applies instead.
      if (Result.ProbeMethod == PlcProbingMethod.DeployParams && connectionType == "Tcp" && connection is TcpConnectionParameters tcpConnectionParameters) {
        if (!tcpConnectionParameters.SslEnabled) {
          ErrorMessage = disableHint;
          sscpTcpEnableChangeLevel = ConfigurationChangeLevel.Error;
        }
      }
    }
    changes.Add(ChangeNode.Create(GT._("Enabled"), lastConfigurationRuntimeSscp.TcpEnable, remoteConfigurationRuntimeSscp.TcpEnable, sscpTcpEnableChangeLevel, GT._("SSCP/TCP")));
    var sscpTcpPortChangeLevel = ConfigurationChangeLevel.Ok;
    if (lastConfigurationRuntimeSscp.TcpPort != remoteConfigurationRuntimeSscp.TcpPort) {
      sscpTcpPortChangeLevel = ConfigurationChangeLevel.Warning;
    }
    changes.Add(ChangeNode.Create(GT._("Port"), lastConfigurationRuntimeSscp.TcpPort, remoteConfigurationRuntimeSscp.TcpPort, sscpTcpPortChangeLevel, GT._("SSCP/TCP")));
    var sscpTcpsEnableChangeLevel = ConfigurationChangeLevel.Ok;
    if (lastConfigurationRuntimeSscp.SslEnable && !remoteConfigurationRuntimeSscp.SslEnable) {
      sscpTcpsEnableChangeLevel = ConfigurationChangeLevel.Warning;
      // The mirror of the TCP check: disabling TCPS is an Error only when the connection in use
      // has SSL enabled.
      if (Result.ProbeMethod == PlcProbingMethod.DeployParams && connectionType == "Tcp" && connection is TcpConnectionParameters tcpConnectionParameters) {
        if (tcpConnectionParameters.SslEnabled) {
          ErrorMessage = disableHint;
          sscpTcpsEnableChangeLevel = ConfigurationChangeLevel.Error;
        }
      }
    }
    changes.Add(ChangeNode.Create(GT._("Enabled"), lastConfigurationRuntimeSscp.SslEnable, remoteConfigurationRuntimeSscp.SslEnable, sscpTcpsEnableChangeLevel, GT._("SSCP/TCPS")));
    var sscpTcpsPortChangeLevel = ConfigurationChangeLevel.Ok;
    if (lastConfigurationRuntimeSscp.SslPort != remoteConfigurationRuntimeSscp.SslPort) {
      sscpTcpsPortChangeLevel = ConfigurationChangeLevel.Warning;
    }
    changes.Add(ChangeNode.Create(GT._("Port"), lastConfigurationRuntimeSscp.SslPort, remoteConfigurationRuntimeSscp.SslPort, sscpTcpsPortChangeLevel, GT._("SSCP/TCPS")));
    var sscpSerialEnableChangeLevel = ConfigurationChangeLevel.Ok;
    if (lastConfigurationRuntimeSscp.SerialEnable && !remoteConfigurationRuntimeSscp.SerialEnable) {
      sscpSerialEnableChangeLevel = ConfigurationChangeLevel.Warning;
      // Serial has no parameter type check; matching the connection type string is enough to make
      // disabling it an Error.
      if (Result.ProbeMethod == PlcProbingMethod.DeployParams && connectionType == "Serial") {
        ErrorMessage = disableHint;
        sscpSerialEnableChangeLevel = ConfigurationChangeLevel.Error;
      }
    }
    changes.Add(ChangeNode.Create(GT._("Enabled"), lastConfigurationRuntimeSscp.SerialEnable, remoteConfigurationRuntimeSscp.SerialEnable, sscpSerialEnableChangeLevel, GT._("SSCP/Serial")));
    var sscpSerialPortChangeLevel = ConfigurationChangeLevel.Ok;
    if (lastConfigurationRuntimeSscp.SerialPort != remoteConfigurationRuntimeSscp.SerialPort) {
      sscpSerialPortChangeLevel = ConfigurationChangeLevel.Warning;
    }
    changes.Add(ChangeNode.Create(GT._("Port"), lastConfigurationRuntimeSscp.SerialPort, remoteConfigurationRuntimeSscp.SerialPort, sscpSerialPortChangeLevel, GT._("SSCP/Serial")));
    var sscpSerialBaudrateChangeLevel = ConfigurationChangeLevel.Ok;
    if (lastConfigurationRuntimeSscp.SerialBaudrate != remoteConfigurationRuntimeSscp.SerialBaudrate) {
      sscpSerialBaudrateChangeLevel = ConfigurationChangeLevel.Warning;
    }
    changes.Add(ChangeNode.Create(GT._("Baudrate"), lastConfigurationRuntimeSscp.SerialBaudrate, remoteConfigurationRuntimeSscp.SerialBaudrate, sscpSerialBaudrateChangeLevel, GT._("SSCP/Serial")));
    var sscpSerialModeChangeLevel = ConfigurationChangeLevel.Ok;
    if (lastConfigurationRuntimeSscp.SerialMode != remoteConfigurationRuntimeSscp.SerialMode) {
      sscpSerialModeChangeLevel = ConfigurationChangeLevel.Warning;
    }
    changes.Add(ChangeNode.Create(GT._("Mode"), lastConfigurationRuntimeSscp.SerialMode, remoteConfigurationRuntimeSscp.SerialMode, sscpSerialModeChangeLevel, GT._("SSCP/Serial")));
    var proxyEnableChangeLevel = ConfigurationChangeLevel.Ok;
    if (lastConfigurationRuntimeProxy.Enable && !remoteConfigurationRuntimeProxy.Enable) {
      proxyEnableChangeLevel = ConfigurationChangeLevel.Warning;
      if (Result.ProbeMethod == PlcProbingMethod.DeployParams && connectionType == "Proxy") {
        ErrorMessage = disableHint;
        proxyEnableChangeLevel = ConfigurationChangeLevel.Error;
      }
    }
    changes.Add(ChangeNode.Create(GT._("Enabled"), lastConfigurationRuntimeProxy.Enable, remoteConfigurationRuntimeProxy.Enable, proxyEnableChangeLevel, GT._("Proxy")));
    var proxyHostChangeLevel = ConfigurationChangeLevel.Ok;
    if (lastConfigurationRuntimeProxy.Host != remoteConfigurationRuntimeProxy.Host) {
      proxyHostChangeLevel = ConfigurationChangeLevel.Warning;
    }
    // An empty new host is an Error only when the proxy is enabled. A non-empty host is an Error
    // when any comma-separated entry fails ValidateHostUri, whether or not the proxy is enabled.
    if (string.IsNullOrEmpty(remoteConfigurationRuntimeProxy.Host) ? remoteConfigurationRuntimeProxy.Enable : !ValidateHostUri(remoteConfigurationRuntimeProxy.Host)) {
      proxyHostChangeLevel = ConfigurationChangeLevel.Error;
    }

    changes.Add(ChangeNode.Create(GT._("Host"), lastConfigurationRuntimeProxy.Host, remoteConfigurationRuntimeProxy.Host, proxyHostChangeLevel, GT._("Proxy")));
    var proxyCertificateValidationChangeLevel = ConfigurationChangeLevel.Ok;
    if (lastConfigurationRuntimeProxy.CertificateValidation && !remoteConfigurationRuntimeProxy.CertificateValidation) {
      proxyCertificateValidationChangeLevel = ConfigurationChangeLevel.Warning;
    }
    changes.Add(ChangeNode.Create(GT._("CertificateValidation"), lastConfigurationRuntimeProxy.CertificateValidation, remoteConfigurationRuntimeProxy.CertificateValidation, proxyCertificateValidationChangeLevel, GT._("Proxy")));
    var proxyProxyIdChangeLevel = ConfigurationChangeLevel.Ok;
    if (lastConfigurationRuntimeProxy.ProxyId != remoteConfigurationRuntimeProxy.ProxyId) {
      proxyProxyIdChangeLevel = ConfigurationChangeLevel.Warning;
    }
    // A null ProxyId counts as length 0. Lengths 10 and 16 are accepted, length 0 only while the
    // proxy is disabled, and any other length is an Error that overrides a Warning. For example,
    // an enabled proxy with an empty id is an Error.
    switch (remoteConfigurationRuntimeProxy.ProxyId?.Length ?? 0) {
      case 0 when !remoteConfigurationRuntimeProxy.Enable:
      case 10:
      case 16:
        break;
      default:
        proxyProxyIdChangeLevel = ConfigurationChangeLevel.Error;
        break;
    }
    changes.Add(ChangeNode.Create(GT._("ProxyId"), lastConfigurationRuntimeProxy.ProxyId, remoteConfigurationRuntimeProxy.ProxyId, proxyProxyIdChangeLevel, GT._("Proxy")));
    var proxyKeepAliveChangeLevel = ConfigurationChangeLevel.Ok;
    // KeepAlive is compared and shown in whole seconds, truncated, so 30.4s against 30.9s both
    // become 30 and the row stays Ok.
    if ((int)lastConfigurationRuntimeProxy.KeepAlive.TotalSeconds != (int)remoteConfigurationRuntimeProxy.KeepAlive.TotalSeconds) {
      proxyKeepAliveChangeLevel = ConfigurationChangeLevel.Warning;
    }
    changes.Add(ChangeNode.Create(GT._("KeepAlive"), (int)lastConfigurationRuntimeProxy.KeepAlive.TotalSeconds, (int)remoteConfigurationRuntimeProxy.KeepAlive.TotalSeconds, proxyKeepAliveChangeLevel, GT._("Proxy")));
    // Adding the rows to the bound collection makes them appear in ViewSource; the returned list
    // is what UpdateResult scans for levels.
    m_ConfigurationItems.AddRange(changes);
    return changes;
  }

  static bool ValidateHostUri(string host) {
    var hosts = (host ?? string.Empty).Split(',');
    for (var i = 0; i < hosts.Length; i++) {
      if (!Uri.TryCreate(hosts[i].StartsWith("http") ? hosts[i] : "http://" + hosts[i], UriKind.Absolute, out _))
        return false;
    }
    return true;
  }

  protected override void OnDisposing() {
    base.OnDisposing();
    // The source is copied to a local before the field is cleared, so the cancel and dispose calls
    // act on the same instance.
    var cancellationTokenSource = m_CancellationTokenSource;
    // Cancels only when the bundle reports an operation result and the token has not yet been
    // cancelled.
    if (DownloadBundle.OperationResult.HasValue) {
      if (!cancellationTokenSource?.IsCancellationRequested ?? false)
        cancellationTokenSource.Cancel();
    }
    cancellationTokenSource?.Dispose();
    // Clearing the field makes a later UpdateResult call return at its first check instead of
    // touching a disposed dialog.
    m_CancellationTokenSource = null;
  }

  }

}
