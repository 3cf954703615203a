using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
  /// <summary>Class defining properties of the interface configuration</summary>
  static class InterfacePropertiesMetadata
  {
    #region Definitions of the interface sub-configurations storage structures

    /// <summary>Storage parameters properties definition</summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    static readonly MetadataDefinition storageMeta =
      MetadataDefinition.Create
      (
         typeof(StorageParameters),
         MetadataProperties.PropertyGridGroupName, GT._("Storage")
      );


    /// <summary>Metadata defining PG group and Date/Time settings</summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    static readonly MetadataDefinition datetimeMeta =
      MetadataDefinition.Create
      (
         typeof(DateTimeParameters),
         MetadataProperties.PropertyGridGroupName, GT._("Date/Time Settings")
      );

    /// <summary>Metadata defining PG group and Network settings</summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    static readonly MetadataDefinition runtimeMeta =
      MetadataDefinition.Create
      (
         typeof(RuntimePartParameters),
         MetadataProperties.PropertyGridGroupName, GT._("Networking")
      );

    /// <summary>Metadata defining PG group of the SSCP Server Settings</summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    static readonly MetadataDefinition runtimeSscpMeta =
      MetadataDefinition.Create
      (
         typeof(SscpParameters),
         MetadataProperties.PropertyGridGroupName, GT._("SSCP Parameters")
      );

    /// <summary>Metadata defining PG group for CaldelioDB Settings</summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    static readonly MetadataDefinition runtimeTorsaRixMeta =
      MetadataDefinition.Create
      (
         typeof(TorsaRixParameters),
         MetadataProperties.PropertyGridGroupName, GT._("CaldelioDB Parameters")
      );

    /// <summary>Metadata defining PG group for Proxy Settings</summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    static readonly MetadataDefinition runtimeProxyMeta =
      MetadataDefinition.Create
      (
         typeof(ProxyParameters),
         MetadataProperties.PropertyGridGroupName, GT._("Proxy Parameters")
      );

    /// <summary>Metadata for PG Group of Engineering, Full Access and ReadOnly Users</summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    static readonly MetadataDefinition interfaceSscpUsersMeta =
      MetadataDefinition.Create
      (
        typeof(InterfaceUsersParameters),
        MetadataProperties.PropertyGridGroupName, GT._("Users Definition")
      );

    #endregion Definitions of the interface sub-configurations storage structures

    #region Definition of the similar properties metadata

    #region ControllerConfiguration Interface level

    /// <summary>Categorize RuntimeConfigurationProperty in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition contConfIntf =
      MetadataDefinition.Create
      (
        ControllerConfigurationProperties.RuntimeProperty,
        MetadataProperties.HideInPropertyGrid, true
      );

    /// <summary>Categorize StorageConfigurationProperty in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition contConfStorage =
      MetadataDefinition.Create
      (
        ControllerConfigurationProperties.StorageProperty,
        MetadataProperties.HideInPropertyGrid, true
      );

    /// <summary>Categorize DateTimeConfigurationProperty in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition contConfDateTime =
      MetadataDefinition.Create
      (
        ControllerConfigurationProperties.DateTimeProperty,
        MetadataProperties.HideInPropertyGrid, true,
        MetadataProperties.PropertyGridGroupInitiallyCollapsed, true
      );

    /// <summary>Categorize AdvancedNetworkConfigurationProperty in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition contConfAdvancedNetwork =
      MetadataDefinition.Create
      (
        ControllerConfigurationProperties.AdvancedNetworkProperty,
        MetadataProperties.HideInPropertyGrid, true,
        MetadataProperties.PropertyGridGroupInitiallyCollapsed, true
      );

    #endregion ControllerConfiguration Interface level

    #region RuntimePartParameters level

    /// <summary>Enable Config Service in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfConfSrvEnaMeta =
      MetadataDefinition.Create
      (
        RuntimePartParameters.ConfigServerEnableProperty,
        MetadataProperties.DisplayName, GT._("Enable Configuration over UDP"),
        MetadataProperties.PropertyGridOrder, 20
      );

    /// <summary>Config Service Port in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfConfSrvPortMeta =
      MetadataDefinition.Create
      (
        RuntimePartParameters.ConfigServerPortProperty,
        MetadataProperties.EditableInPropertyGrid, false,
        MetadataProperties.DisplayName, GT._("UDP config service port"),
        MetadataProperties.PropertyGridOrder, 21
      );

    /// <summary>Localize RuntimeWebServiceState enumeration in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    static readonly MetadataDefinition m_WebServiceStateLocalizationMetadata =
      MetadataDefinition.Create
      (
        typeof(WebServiceState),
        MetadataBaseProperties.LocalizationDictionary,
        new Dictionary<object, string> 
        {
          { WebServiceState.Disabled, GT._("Disabled") },
          { WebServiceState.Http, GT._("HTTP") },
          { WebServiceState.Https, GT._("HTTPS") },
          { WebServiceState.Http_Https, GT._("HTTP + HTTPS") },
          { WebServiceState.Https_WithRedirect, GT._("HTTPS + HTTP redirect") },
        }
      );

    /// <summary>Allow enable of web service in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfWebServiceEnaMeta =
      MetadataDefinition.Create
      (
        RuntimePartParameters.WebServiceStateProperty,
        MetadataProperties.DisplayName, GT._("Web Service"),
        MetadataProperties.PropertyGridOrder, 22
      );

    /// <summary>Enable Http Service in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfHttpSrvEnaMeta =
      MetadataDefinition.Create
      (
        RuntimePartParameters.HttpServerEnableProperty,
        MetadataProperties.DisplayName, GT._("Enable HTTP"),
        MetadataProperties.HideInPropertyGrid, true,
        MetadataProperties.PropertyGridOrder, 22
      );

    /// <summary>HTTP port in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfHttpSrvPortMeta =
      MetadataDefinition.Create
      (
        RuntimePartParameters.HttpServerPortProperty,
        MetadataProperties.DisplayName, GT._("HTTP Port"),
        MetadataProperties.PropertyGridOrder, 23
      );

    /// <summary>Enable Https Service in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfHttpsSrvEnaMeta =
      MetadataDefinition.Create
      (
        RuntimePartParameters.HttpsServerEnableProperty,
        MetadataProperties.DisplayName, GT._("Enable HTTPS"),
        MetadataProperties.HideInPropertyGrid, true,
        MetadataProperties.PropertyGridOrder, 24
      );

    /// <summary>HTTPS port in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfHttpsSrvPortMeta =
      MetadataDefinition.Create
      (
        RuntimePartParameters.HttpsServerPortProperty,
        MetadataProperties.DisplayName, GT._("HTTPS Port"),
        MetadataProperties.PropertyGridOrder, 25
      );

    /// <summary>Enable HTTP->HTTPS trigger in case of WebServiceState is HTTPS_with_Redirect in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfHttpSrvHttpsRedirectMeta =
      MetadataDefinition.Create
      (
        RuntimePartParameters.HttpRedirectToHttpsProperty,
        MetadataProperties.DisplayName, GT._("Redirect HTTP to HTTPS"),
        MetadataProperties.HideInPropertyGrid, true,
        MetadataProperties.PropertyGridOrder, 26
      );

    /// <summary>Enable Syslog service in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSyslogEnableMeta =
      MetadataDefinition.Create
      (
        RuntimePartParameters.SyslogServiceEnableProperty,
        MetadataProperties.DisplayName, GT._("Enable Syslog"),
        MetadataProperties.PropertyGridOrder, 27
      );

    /// <summary>Syslog mode in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSyslogServiceMeta =
      MetadataDefinition.Create
      (
        RuntimePartParameters.SyslogServiceModeProperty,
        MetadataProperties.DisplayName, GT._("Syslog mode"),
        MetadataProperties.PropertyGridOrder, 28
      );

    /// <summary>Syslog endpoint in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSyslogEndpointMeta =
      MetadataDefinition.Create
      (
        RuntimePartParameters.SyslogServiceEndpointProperty,
        MetadataProperties.DisplayName, GT._("Syslog endpoint"),
        MetadataProperties.PropertyGridOrder, 29
      );

    /// <summary>Syslog certificate custom validation in PropertyEditor</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSyslogCertificateValidationMeta =
      MetadataDefinition.Create
      (
        RuntimePartParameters.SyslogServiceCertificateValidationProperty,
        MetadataProperties.DisplayName, GT._("Syslog validate certificate"),
        MetadataProperties.PropertyGridOrder, 30
      );

    /// <summary>Categorize TorsaRixParameters Setting</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfTorsaRixParams =
      MetadataDefinition.Create
      (
        RuntimePartParameters.TorsaRixProperty,
      MetadataProperties.HideInPropertyGrid, true,
      MetadataProperties.PropertyGridGroupInitiallyCollapsed, true
      );

    /// <summary>Categorize Proxy Setting</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfProxyParams =
      MetadataDefinition.Create
      (
        RuntimePartParameters.ProxyProperty,
      MetadataProperties.HideInPropertyGrid, true,
      MetadataProperties.PropertyGridGroupInitiallyCollapsed, true
      );

    /// <summary>Categorize SSCP Server Settings</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpParams =
      MetadataDefinition.Create
      (
        RuntimePartParameters.SscpProperty,
      MetadataProperties.HideInPropertyGrid, true
      );

    /// <summary>PropertyGrid for the SSCP Server Slave Address</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpSlaveAddr =
      MetadataDefinition.Create
      (
        SscpParameters.SlaveAddressProperty,
        MetadataProperties.DisplayName, GT._("SSCP Address"),
        MetadataProperties.PropertyGridOrder, 1
      );

    /// <summary>PropertyGrid for the SSCP Server Groups Count</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpGroupsCount =
      MetadataDefinition.Create
      (
        SscpParameters.GroupsCountProperty,
        MetadataProperties.DisplayName, GT._("Number of Registrable Groups"),
        MetadataProperties.PropertyGridOrder, 2
      );

    /// <summary>PropertyGrid for the SSCP Server Group Variable Count</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpGroupVarCount =
      MetadataDefinition.Create
      (
        SscpParameters.GroupVariableCountProperty,
        MetadataProperties.DisplayName, GT._("Number of Variables in Group"),
        MetadataProperties.PropertyGridOrder, 3
      );

    /// <summary>PropertyGrid for SSCP TCP Server Enable</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpTcpEna =
      MetadataDefinition.Create
      (
        SscpParameters.TcpEnableProperty,
        MetadataProperties.DisplayName, GT._("Enable TCP Server"),
        MetadataProperties.PropertyGridOrder, 4
      );

    /// <summary>PropertyGrid for SSCP TCP Server Port</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpTcpPort =
      MetadataDefinition.Create
      (
        SscpParameters.TcpPortProperty,
        MetadataProperties.DisplayName, GT._("TCP Server Port"),
        MetadataProperties.PropertyGridOrder, 5
      );

    /// <summary>PropertyGrid for enable SSCP Serial Port</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpSerEna =
      MetadataDefinition.Create
      (
        SscpParameters.SerialEnableProperty,
        MetadataProperties.DisplayName, GT._("Enable Serial Server"),
        MetadataProperties.PropertyGridOrder, 6
      );

    /// <summary>PropertyGrid for select SSCP Serial Port</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpSerPort =
      MetadataDefinition.Create
      (
        SscpParameters.SerialPortProperty,
        MetadataProperties.DisplayName, GT._("Serial Server Port"),
        MetadataProperties.PropertyGridOrder, 7
      );

    /// <summary>PropertyGrid for SSCP Serial port baudrate</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpSerBaud =
      MetadataDefinition.Create
      (
        SscpParameters.SerialBaudrateProperty,
        MetadataProperties.DisplayName, GT._("Serial Server Port Baudrate"),
        MetadataProperties.PropertyGridOrder, 8
      );

    /// <summary>PropertyGrid for SSCP Serial port mode</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpSerMode =
      MetadataDefinition.Create
      (
        SscpParameters.SerialModeProperty,
        MetadataProperties.DisplayName, GT._("Serial Server Port Mode"),
        MetadataProperties.PropertyGridOrder, 9
      );

    /// <summary>PropertyGrid for SSCP Serial Router Enable</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpRouterEna =
      MetadataDefinition.Create
      (
        SscpParameters.RouterEnableProperty,
        MetadataProperties.DisplayName, GT._("Enable Serial Router"),
        MetadataProperties.PropertyGridOrder, 10
      );

    /// <summary>PropertyGrid for SSCP Serial Router port</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpRouterPort =
      MetadataDefinition.Create
      (
        SscpParameters.RouterPortProperty,
        MetadataProperties.DisplayName, GT._("Serial Router Port"),
        MetadataProperties.PropertyGridOrder, 11
      );

    /// <summary>PropertyGrid for SSCP Serial Routerport baudrate</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpRouterBaud =
      MetadataDefinition.Create
      (
        SscpParameters.RouterBaudrateProperty,
        MetadataProperties.DisplayName, GT._("Serial Router Port Baudrate"),
        MetadataProperties.PropertyGridOrder, 12
      );

    /// <summary>PropertyGrid for SSCP Serial RouterPort mode</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpRouterSerMode =
      MetadataDefinition.Create
      (
        SscpParameters.RouterSerialModeProperty,
        MetadataProperties.DisplayName, GT._("Serial Router Port Mode"),
        MetadataProperties.PropertyGridOrder, 13
      );

    /// <summary>PropertyGrid for SSCP SSL Server Enable</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpSslEna =
      MetadataDefinition.Create
      (
        SscpParameters.SslEnableProperty,
        MetadataProperties.DisplayName, GT._("Enable SSL Server"),
        MetadataProperties.PropertyGridOrder, 14
      );

    /// <summary>PropertyGrid for SSCP SSL Server Port</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpSslPort =
      MetadataDefinition.Create
      (
        SscpParameters.SslPortProperty,
        MetadataProperties.DisplayName, GT._("SSL Server Port"),
        MetadataProperties.PropertyGridOrder, 15
      );

    /// <summary>PropertyGrid for SSCP Server Users</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfSscpUsers =
      MetadataDefinition.Create
      (
        SscpParameters.UsersProperty,
        MetadataProperties.HideInPropertyGrid, true
      );

    /// <summary>PropertyGrid for SSCP Server Engineering Username</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfUserEngName =
      MetadataDefinition.Create
      (
      InterfaceUsersParameters.EngineeringUserProperty,
        MetadataProperties.DisplayName, GT._("Username (Engineering)"),
        MetadataProperties.PropertyGridOrder, 16
      );

    /// <summary>PropertyGrid for SSCP Server Engineering User Level</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfUserEngLevel =
      MetadataDefinition.Create
      (
        InterfaceUsersParameters.EngineeringLevelProperty,
        MetadataProperties.DisplayName, GT._("Engineering Access Level"),
        MetadataProperties.IsWritableWhenPrototyped, false,
        MetadataProperties.HideInPropertyGrid, true,
        MetadataProperties.PropertyGridOrder, 17
      );

    /// <summary>PropertyGrid for SSCP Server Engineering Password</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfUserEngPass =
      MetadataDefinition.Create
      (
        InterfaceUsersParameters.EngineeringPassProperty,
        MetadataProperties.DisplayName, GT._("Password (Engineering)"),
        MetadataProperties.PropertyGridOrder, 18
      );

    /// <summary>PropertyGrid for SSCP Server Full Control Username</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfUserFullName =
      MetadataDefinition.Create
      (
        InterfaceUsersParameters.FullControlUserProperty,
        MetadataProperties.DisplayName, GT._("Username (Full Control)"),
        MetadataProperties.PropertyGridOrder, 20
      );

    /// <summary>PropertyGrid for SSCP Server Full Control User Level</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfUserFullLevel =
      MetadataDefinition.Create
      (
        InterfaceUsersParameters.FullControlLevelProperty,
        MetadataProperties.DisplayName, GT._("Full Control Access Level"),
        MetadataProperties.IsWritableWhenPrototyped, false,
        MetadataProperties.HideInPropertyGrid, true,
        MetadataProperties.PropertyGridOrder, 21
      );

    /// <summary>PropertyGrid for SSCP Server Full Control Password</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfUserFullPass =
      MetadataDefinition.Create
      (
        InterfaceUsersParameters.FullControlPassProperty,
        MetadataProperties.DisplayName, GT._("Password (Full Control)"),
        MetadataProperties.PropertyGridOrder, 22
      );

    /// <summary>PropertyGrid for SSCP Server Visitor Username</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfUserROName =
      MetadataDefinition.Create
      (
        InterfaceUsersParameters.ReadOnlyUserProperty,
        MetadataProperties.DisplayName, GT._("Username (Read Only)"),
        MetadataProperties.PropertyGridOrder, 30
      );

    /// <summary>PropertyGrid for SSCP Server Visitor User Level</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfUserROLevel =
      MetadataDefinition.Create
      (
        InterfaceUsersParameters.ReadOnlyLevelProperty,
        MetadataProperties.DisplayName, GT._("Read Only Access Level"),
        MetadataProperties.IsWritableWhenPrototyped, false,
        MetadataProperties.HideInPropertyGrid, true,
        MetadataProperties.PropertyGridOrder, 31
      );

    /// <summary>PropertyGrid for SSCP Server Visitor Password</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfUserROPass =
      MetadataDefinition.Create
      (
        InterfaceUsersParameters.ReadOnlyPassProperty,
        MetadataProperties.DisplayName, GT._("Password (Read Only)"),
        MetadataProperties.PropertyGridOrder, 32
      );

    /// <summary>PropertyGrid for Enabled</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfTorsaRixEnabled =
      MetadataDefinition.Create
      (
        TorsaRixParameters.EnableProperty,
        MetadataProperties.DisplayName, GT._("Enabled"),
        MetadataProperties.PropertyGridOrder, 1
      );

    /// <summary>PropertyGrid for Url</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfTorsaRixUrl =
      MetadataDefinition.Create
      (
        TorsaRixParameters.UrlProperty,
        MetadataProperties.DisplayName, GT._("URL"),
        MetadataProperties.PropertyGridOrder, 10,
        MetadataProperties.Hint, GT._("Write DB server address in format http(s)://host:port/path")
      );

    /// <summary>PropertyGrid for Update Period</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfTorsaRixUdpdatePeriod =
      MetadataDefinition.Create
      (
        TorsaRixParameters.UpdatePeriodMinuteProperty,
        MetadataProperties.DisplayName, GT._("Communication Period [min]"),
        MetadataProperties.PropertyGridOrder, 20
      );

    /// <summary>PropertyGrid for Certificate Validation</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfTorsaRixCertificateValidation =
      MetadataDefinition.Create
      (
        TorsaRixParameters.CertificateValidationProperty,
        MetadataProperties.DisplayName, GT._("Certificate Validation"),
        MetadataProperties.Hint, GT._("Enables remote certificate validation if connected over HTTPS(SSL)"),
        MetadataProperties.PropertyGridOrder, 25
      );

    /// <summary>PropertyGrid for Username</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfTorsaRixUsername =
      MetadataDefinition.Create
      (
        TorsaRixParameters.UsernameProperty,
        MetadataProperties.DisplayName, GT._("User Name"),
        MetadataProperties.PropertyGridOrder, 30
      );

    /// <summary>PropertyGrid for Password</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfTorsaRixPassword =
      MetadataDefinition.Create
      (
        TorsaRixParameters.PasswordProperty,
        MetadataProperties.DisplayName, GT._("Password"),
        MetadataProperties.PropertyGridOrder, 40
      );

    /// <summary>PropertyGrid for Enabled</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfProxyEnabled =
      MetadataDefinition.Create
      (
        ProxyParameters.EnableProperty,
        MetadataProperties.DisplayName, GT._("Enabled"),
        MetadataProperties.PropertyGridOrder, 1
      );

    /// <summary>PropertyGrid for Proxy Id</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfProxyId =
      MetadataDefinition.Create
      (
        ProxyParameters.ProxyIdProperty,
        MetadataProperties.DisplayName, GT._("Proxy ID"),
        MetadataProperties.PropertyGridOrder, 10
      );

    /// <summary>PropertyGrid for Url</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfProxyHost =
      MetadataDefinition.Create
      (
        ProxyParameters.HostProperty,
        MetadataProperties.DisplayName, GT._("URL"),
        MetadataProperties.PropertyGridOrder, 20,
        MetadataProperties.Hint, GT._("Write proxy server address in format http(s)://host:port/path")
      );

    /// <summary>PropertyGrid for Certificate Validation</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfProxyCertificateValidation =
      MetadataDefinition.Create
      (
        ProxyParameters.CertificateValidationProperty,
        MetadataProperties.DisplayName, GT._("Certificate Validation"),
        MetadataProperties.Hint, GT._("Enables remote certificate validation if connected over HTTPS(SSL)"),
        MetadataProperties.PropertyGridOrder, 25
      );

    /// <summary>PropertyGrid for Keep Alive Message Timeout</summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition intfProxyKeepAlive =
      MetadataDefinition.Create
      (
        ProxyParameters.KeepAliveProperty,
        MetadataProperties.DisplayName, GT._("Keep-alive Period"),
        MetadataProperties.PropertyGridOrder, 30
      );

    #endregion RuntimePartParameters level

    #endregion Definition of the similar properties metadata
  }
} // END OF File PropertySettingsMetadata.cs
