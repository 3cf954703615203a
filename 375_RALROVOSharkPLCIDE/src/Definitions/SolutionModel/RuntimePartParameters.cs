/*
 * Describes the runtime's network services as properties of a RuntimePartParameters node: the
 * configuration service, HTTP and HTTPS servers, syslog output, and embedded Sscp, TorsaRix, proxy
 * and certificate parameter blocks. The constructor's three capability flags build a type id from
 * the base key plus Proxy, Db and Ssl suffixes. The Definition attributes keyed by these ids
 * decide which embedded blocks each variant carries. The embedded blocks choose SSL by checking
 * that type id for "ssl". A temporary WebServiceState property folds the three HTTP switches into
 * one flag value and splits it back, and plain instance properties forward to the static
 * definitions.
 */
using System;
using System.Linq;
using System.Text;
using SYSTEM = System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Text;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

#pragma warning disable 1591

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public sealed class RuntimePartParameters : NetworkServiceParameters
    {
        /// <summary>
        /// Type ids of the eight variants. Each equals the GetTypeIdForFlags output for one
        /// combination of proxy, database and SSL support; for example, all three flags give the
        /// ProxyDbSsl key.
        /// </summary>
        public const String RuntimePartKey = "config.param.runtimepart";
        public const String RuntimePartProxyDbSslKey = "config.param.runtimepartProxyDbSsl";
        public const String RuntimePartProxyDbKey = "config.param.runtimepartProxyDb";
        public const String RuntimePartProxySslKey = "config.param.runtimepartProxySsl";
        public const String RuntimePartProxyKey = "config.param.runtimepartProxy";
        public const String RuntimePartDbSslKey = "config.param.runtimepartDbSsl";
        public const String RuntimePartDbKey = "config.param.runtimepartDb";
        public const String RuntimePartSslKey = "config.param.runtimepartSsl";


        #region Properties
        //RuntimePart.CfgService
        [ItemDefinition, Definition(typeof(RuntimePartParameters))]
        public static readonly PropertyDefinitionBase<Boolean> ConfigServerEnableProperty = PropertyDefinitions.DefineSimple(
            "RuntimePart.ConfigService.CfgEnable",
            true,
            null,
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );
        /// <summary>
        /// The configuration service port is stored as an unsigned 16-bit value and defaults to
        /// 8010.
        /// </summary>
        [ItemDefinition, Definition(typeof(RuntimePartParameters))]
        public static readonly PropertyDefinitionBase<UInt16> ConfigServerPortProperty = PropertyDefinitions.DefineSimple(
            "RuntimePart.ConfigService.CfgPort",
            (UInt16)8010,
            null,
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );
        //RuntimePart.HttpService
        [ItemDefinition, Definition(typeof(RuntimePartParameters))]
        public static readonly TemporaryPropertyDefinition<WebServiceState, RuntimePartParameters> WebServiceStateProperty
            = new TemporaryPropertyDefinition<WebServiceState, RuntimePartParameters>(
                "Temporary.RuntimePart.HttpService.WebServiceState",
                (RuntimePartParameters target) =>
                {
                    // The value is computed from the three stored HTTP switches and is not stored
                    // itself. The lambdas read HttpServerEnableProperty and the other fields only
                    // when called, after static initialization, even though those fields are
                    // declared further down.
                    Boolean httpEnabled = HttpServerEnableProperty.Get(target);
                    Boolean httpsEnabled = HttpsServerEnableProperty.Get(target);
                    Boolean httpsRedirect = HttpRedirectToHttpsProperty.Get(target);
                    // Both servers enabled gives Http|Https, plus Redirect when the redirect
                    // switch is on. One server enabled gives just its flag and ignores the
                    // redirect switch. Neither enabled gives Disabled.
                    if (httpEnabled || httpsEnabled)
                        return (httpEnabled && httpsEnabled) ? ((httpsRedirect) ? (WebServiceState.Http | WebServiceState.Https | WebServiceState.Redirect) : (WebServiceState.Http | WebServiceState.Https)) : ((httpsEnabled) ? (WebServiceState.Https) : (WebServiceState.Http));
                    else
                        return WebServiceState.Disabled;
                },
                (RuntimePartParameters target, WebServiceState value) =>
                {
                    // Splits the flags back into switches, storing redirect as true only when both
                    // Http and Https are present. For example, Https|Redirect stores http false,
                    // https true and redirect false.
                    Boolean httpEnabled = true == value.HasFlag(WebServiceState.Http);
                    Boolean httpsEnabled = true == value.HasFlag(WebServiceState.Https);
                    HttpServerEnableProperty.Set(target, httpEnabled);
                    HttpsServerEnableProperty.Set(target, httpsEnabled);
                    HttpRedirectToHttpsProperty.Set(target, httpEnabled && httpsEnabled && value.HasFlag(WebServiceState.Redirect));
                }
            );
        [ItemDefinition, Definition(typeof(RuntimePartParameters))]
        public static readonly PropertyDefinitionBase<Boolean> HttpServerEnableProperty = PropertyDefinitions.DefineSimple(
            "RuntimePart.HttpService.HttpEnable",
            true,
            null,
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );
        /// <summary>
        /// HTTP port, defaulting to 80; the HTTPS port below defaults to 443.
        /// </summary>
        [ItemDefinition, Definition(typeof(RuntimePartParameters))]
        public static readonly PropertyDefinitionBase<Int16> HttpServerPortProperty = PropertyDefinitions.DefineSimple(
            "RuntimePart.HttpService.HttpPort",
            (Int16)80,
            null,
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );
        /// <summary>
        /// Reflected in WebServiceStateProperty only when both HTTP and HTTPS are on.
        /// </summary>
        [ItemDefinition, Definition(typeof(RuntimePartParameters))]
        public static readonly PropertyDefinitionBase<Boolean> HttpRedirectToHttpsProperty = PropertyDefinitions.DefineSimple(
            "RuntimePart.HttpService.HttpsRedirect",
            false,
            null,
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );
        /// <summary>
        /// HTTPS is off by default while HTTP is on, so a fresh node reports WebServiceState.Http.
        /// </summary>
        [ItemDefinition, Definition(typeof(RuntimePartParameters))]
        public static readonly PropertyDefinitionBase<Boolean> HttpsServerEnableProperty = PropertyDefinitions.DefineSimple(
            "RuntimePart.HttpsService.HttpsEnable",
            default(Boolean),
            null,
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );
        [ItemDefinition, Definition(typeof(RuntimePartParameters))]
        public static readonly PropertyDefinitionBase<Int16> HttpsServerPortProperty = PropertyDefinitions.DefineSimple(
            "RuntimePart.HttpsService.HttpsPort",
            (Int16)443,
            null,
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );
        //RuntimePart.SyslogService
        [ItemDefinition, Definition(typeof(RuntimePartParameters))]
        public static readonly PropertyDefinitionBase<Boolean> SyslogServiceEnableProperty = PropertyDefinitions.DefineSimple(
            "RuntimePart.SyslogService.Enable",
            default(Boolean),
            null,
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );
        /// <summary>
        /// The default endpoint is a TCP address. Syslog itself is disabled by default, and
        /// certificate validation is off.
        /// </summary>
        [ItemDefinition, Definition(typeof(RuntimePartParameters))]
        public static readonly PropertyDefinitionBase<String> SyslogServiceEndpointProperty = PropertyDefinitions.DefineSimple(
            "RuntimePart.SyslogService.Endpoint",
            "tcp://192.168.1.100:10514",
            null,
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );
        [ItemDefinition, Definition(typeof(RuntimePartParameters))]
        public static readonly PropertyDefinitionBase<Boolean> SyslogServiceCertificateValidationProperty = PropertyDefinitions.DefineSimple(
            "RuntimePart.SyslogService.CertificateValidation",
            default(Boolean),
            null,
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );
        /// <summary>
        /// Output format defaults to RFC3164.
        /// </summary>
        [ItemDefinition, Definition(typeof(RuntimePartParameters))]
        public static readonly PropertyDefinitionBase<SyslogOutputType> SyslogServiceModeProperty = PropertyDefinitions.DefineSimple(
            "RuntimePart.SyslogService.Mode",
            SyslogOutputType.RFC3164,
            null,
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );
        // embedded components
        [ItemDefinition, Definition(typeof(RuntimePartParameters))]
        [Definition(RuntimePartDbKey)]
        [Definition(RuntimePartDbSslKey)]
        [Definition(RuntimePartProxyDbKey)]
        [Definition(RuntimePartProxyDbSslKey)]
        [Definition(RuntimePartProxyKey)]
        [Definition(RuntimePartProxySslKey)]
        [Definition(RuntimePartKey)]
        [Definition(RuntimePartSslKey)]
        public static readonly PropertyDefinitionBase<SscpParameters> SscpProperty = PropertyDefinitions.DefineSimple(
            "RuntimePart.Sscp",
            default(SscpParameters),
            (x)=>new SscpParameters( (x as RuntimePartParameters)?.TypeId.ToLowerInvariant().Contains("ssl")!=false ),
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );
        /// <summary>
        /// Attached only to the four Db variants, whereas the Sscp block above carries all eight
        /// keys. The lambda passes true when the owner's lowercased TypeId contains "ssl". If the
        /// owner is not a RuntimePartParameters, the null from the as cast compares unequal to
        /// false, so SSL defaults to true.
        /// </summary>
        [ItemDefinition, Definition(typeof(RuntimePartParameters))]
        [Definition(RuntimePartDbKey)]
        [Definition(RuntimePartDbSslKey)]
        [Definition(RuntimePartProxyDbKey)]
        [Definition(RuntimePartProxyDbSslKey)]
        public static readonly PropertyDefinitionBase<TorsaRixParameters> TorsaRixProperty = PropertyDefinitions.DefineSimple(
            "RuntimePart.TorsaRix",
            default(TorsaRixParameters),
            (x) => new TorsaRixParameters((x as RuntimePartParameters)?.TypeId.ToLowerInvariant().Contains("ssl") != false),
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );
        /// <summary>
        /// Attached only to the four Proxy variants. SSL is chosen from the type id in the same way
        /// as for the Sscp and TorsaRix blocks.
        /// </summary>
        [ItemDefinition, Definition(typeof(RuntimePartParameters))]
        [Definition(RuntimePartProxyKey)]
        [Definition(RuntimePartProxyDbKey)]
        [Definition(RuntimePartProxyDbSslKey)]
        [Definition(RuntimePartProxySslKey)]
        public static readonly PropertyDefinitionBase<ProxyParameters> ProxyProperty = PropertyDefinitions.DefineSimple(
            "RuntimePart.Proxy",
            default(ProxyParameters),
            (x) => new ProxyParameters((x as RuntimePartParameters)?.TypeId.ToLowerInvariant().Contains("ssl") != false),
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );
        /// <summary>
        /// (written from the certificate metadata, which hides it in favour of its switches): the
        /// certificate settings, on every runtime variant.
        /// </summary>
        [ItemDefinition, Definition(typeof(RuntimePartParameters))]
        public static readonly PropertyDefinitionBase<CertificateParameters> CertificateProperty = PropertyDefinitions.DefineSimple(
            "RuntimePart.Certificate",
            default(CertificateParameters),
            (x) => new CertificateParameters(),
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );
        #endregion


        #region Properties (redirectors)
        /// <summary>
        /// These instance properties keep no fields. Each reads and writes through its static
        /// definition on this node, so both routes see the same value.
        /// </summary>
        public Boolean ConfigServiceEnable
        {
            get => ConfigServerEnableProperty.Get(this);
            set => ConfigServerEnableProperty.Set(this, value);
        }
        public UInt16 ConfigServicePort
        {
            get => ConfigServerPortProperty.Get(this);
            set => ConfigServerPortProperty.Set(this, value);
        }
        /// <summary>
        /// These write the switches that WebServiceStateProperty combines. Setting
        /// HttpServiceRedirectToHttps here keeps the value even if one server is off; only the
        /// combined setter forces it to false.
        /// </summary>
        public Boolean HttpServiceEnable
        {
            get => HttpServerEnableProperty.Get(this);
            set => HttpServerEnableProperty.Set(this, value);
        }
        public Int16 HttpServicePort
        {
            get => HttpServerPortProperty.Get(this);
            set => HttpServerPortProperty.Set(this, value);
        }
        public Boolean HttpServiceRedirectToHttps
        {
            get => HttpRedirectToHttpsProperty.Get(this);
            set => HttpRedirectToHttpsProperty.Set(this, value);
        }
        public Boolean HttpsServiceEnable
        {
            get => HttpsServerEnableProperty.Get(this);
            set => HttpsServerEnableProperty.Set(this, value);
        }
        public Int16 HttpsServicePort
        {
            get => HttpsServerPortProperty.Get(this);
            set => HttpsServerPortProperty.Set(this, value);
        }
        public Boolean SyslogServiceEnable
        {
            get => SyslogServiceEnableProperty.Get(this);
            set => SyslogServiceEnableProperty.Set(this, value);
        }
        public String SyslogServiceEndpoint
        {
            get => SyslogServiceEndpointProperty.Get(this);
            set => SyslogServiceEndpointProperty.Set(this, value);
        }
        public Boolean SyslogServiceCertificateValidation
        {
            get => SyslogServiceCertificateValidationProperty.Get(this);
            set => SyslogServiceCertificateValidationProperty.Set(this, value);
        }
        public SyslogOutputType SyslogServiceMode
        {
            get => SyslogServiceModeProperty.Get(this);
            set => SyslogServiceModeProperty.Set(this, value);
        }
        #endregion



        #region Constructors
        /// <summary>
        /// Appends suffixes in the fixed order Proxy, Db, Ssl to the base key. For example, (true,
        /// false, true) gives config.param.runtimepartProxySsl, and all false gives the bare base
        /// key. This order must stay in step with the key constants.
        /// </summary>
        private static String GetTypeIdForFlags(Boolean supportProxy, Boolean supportDatabase, Boolean supportsSsl)
        {
            var builder = new StringBuilder(RuntimePartKey);
            if (supportProxy)
                builder.Append("Proxy");
            if (supportDatabase)
                builder.Append("Db");
            if (supportsSsl)
                builder.Append("Ssl");
            return builder.ToString();
        }

        /// <summary>
        /// The capability flags start as true and are replaced by the constructor arguments; only
        /// the SSL flag is readonly.
        /// </summary>
        private Boolean m_SupportsProxy = true;
        private Boolean m_SupportsDatabase = true;
        private readonly Boolean m_SupportSsl = true;
        /// <summary>
        /// Parameterless construction creates the full ProxyDbSsl variant.
        /// </summary>
        public RuntimePartParameters() : this(true, true, true) { }
        /// <summary>
        /// The type id is fixed when the base is constructed, and the embedded blocks' lambdas read
        /// it to choose SSL.
        /// </summary>
        public RuntimePartParameters(Boolean supportProxy, Boolean supportDatabase, Boolean supportsSsl)
            : base(GetTypeIdForFlags(supportProxy, supportDatabase, supportsSsl))
        {
            m_SupportsProxy = supportProxy;
            m_SupportsDatabase = supportDatabase;
            m_SupportSsl = supportsSsl;
        }
        #endregion
    }
}
#pragma warning restore 1591
