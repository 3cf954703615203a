/*
 * Defines a proxy connection configuration node whose base key depends on an SSL choice made at
 * construction. Static property definitions are tagged with one or both definition keys. Each
 * instance property reads and writes its value through the matching static definition, passing the
 * node itself as the target.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Proxy connection configuration node
    /// </summary>
    public sealed class ProxyParameters : ItemParameters
    {
        /// <summary>
        /// Key handed to the base class when SSL support is off.
        /// </summary>
        public const string ProxyParametersKey = "config.param.proxyparameters";
        /// <summary>
        /// Key handed to the base class when SSL support is on.
        /// </summary>
        public const string ProxyParametersSslKey = "config.param.proxyparametersssl";

        /// <summary>
        /// Defaults to an empty string until a proxy id is assigned.
        /// </summary>
        [ItemDefinition]
        [Definition(ProxyParametersKey)]
        [Definition(ProxyParametersSslKey)]
        public static readonly PropertyDefinitionBase<string> ProxyIdProperty =
            PropertyDefinitions.DefineSimple<string>("RuntimePart.Proxy.ProxyId", "");

        [ItemDefinition]
        [Definition(ProxyParametersKey)]
        [Definition(ProxyParametersSslKey)]
        public static readonly PropertyDefinitionBase<string> HostProperty =
            PropertyDefinitions.DefineSimple<string>("RuntimePart.ProxyHost", @"https://plcproxy.vendor.example:12359/");

        /// <summary>
        /// A new node starts with a ten-second keep-alive interval.
        /// </summary>
        [ItemDefinition]
        [Definition(ProxyParametersKey)]
        [Definition(ProxyParametersSslKey)]
        public static readonly PropertyDefinitionBase<TimeSpan> KeepAliveProperty =
            PropertyDefinitions.DefineSimple<TimeSpan>("RuntimePart.Proxy.KeepAlive", TimeSpan.FromSeconds(10));

        /// <summary>
        /// Defaults to false, so a new node starts disabled.
        /// </summary>
        [ItemDefinition]
        [Definition(ProxyParametersKey)]
        [Definition(ProxyParametersSslKey)]
        public static readonly PropertyDefinitionBase<bool> EnableProperty =
            PropertyDefinitions.DefineSimple<bool>("RuntimePart.Proxy.Enabled", false);

        /// <summary>
        /// The only definition tagged with the SSL key alone; the other four carry both keys.
        /// </summary>
        [ItemDefinition]
        [Definition(ProxyParametersSslKey)]
        public static readonly PropertyDefinitionBase<bool> CertificateValidationProperty =
            PropertyDefinitions.DefineSimple<bool>("RuntimePart.Proxy.CertificateValidation", false);

        /// <summary>
        /// Parameterless construction takes the SSL path by passing true.
        /// </summary>
        public ProxyParameters() : this(true)
        {
        }

        /// <summary>
        /// Passing true gives the base ProxyParametersSslKey; passing false gives
        /// ProxyParametersKey.
        /// </summary>
        public ProxyParameters(bool supportSsl) : 
            base(supportSsl ? ProxyParametersSslKey : ProxyParametersKey)
        {
        }

        public string ProxyId
        {
            get => ProxyIdProperty.Get(this);
            set => ProxyIdProperty.Set(this, value);
        }

        public string Host
        {
            get => HostProperty.Get(this);
            set => HostProperty.Set(this, value);
        }

        public TimeSpan KeepAlive
        {
            get => KeepAliveProperty.Get(this);
            set => KeepAliveProperty.Set(this, value);
        }

        public bool Enable
        {
            get => EnableProperty.Get(this);
            set => EnableProperty.Set(this, value);
        }

        public bool CertificateValidation
        {
            get => CertificateValidationProperty.Get(this);
            set => CertificateValidationProperty.Set(this, value);
        }
    }
}
