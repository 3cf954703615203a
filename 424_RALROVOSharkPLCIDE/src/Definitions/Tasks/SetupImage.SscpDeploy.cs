/*
 * Deploys SSCP communication as a real-time channel helper and resolves the network endpoint that
 * an SSCP device reaches. GetEndpointForSscpDevice reads the device's parameters, follows their
 * reference to a controller or data source, picks that target's endpoint and wraps it in an
 * SSCP-specific IP or DNS endpoint carrying the device's address, proxy id and SSL settings.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.Drivers.SscpClient;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.Core.Gettext;
using System.Net;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks {
    static partial class SetupImage {
        internal partial class SscpDeploy : RealTimeChannelDeployHelper
        {
            /// <summary>
            /// Kept by this class in addition to being passed to the base helper.
            /// </summary>
            private Protocol m_LinkProtocol;
            public SscpDeploy(Protocol linkProtocol, Protocol communicationProtocol, DeployTaskParameters deployParams) :
                base(linkProtocol, communicationProtocol, deployParams)
            {
                m_LinkProtocol = linkProtocol;
            }

            private string m_CurrentProxyId;
            private byte m_CurrentDeviceAddress;

            /// <summary>
            /// Written from its caller (the SSCP-over-TCP channel-id generator): the endpoint an SSCP device
            /// reaches its source controller or data source at, found as GetDeviceEndpoint finds it but without
            /// reporting; a host endpoint (forceDns, or a data source's host) is an SscpDnsEndPoint, an address an
            /// SscpIpEndPoint, each with the device's SSCP address, proxy id and SSL flags. False when there is none.
            /// </summary>
            public static bool GetEndpointForSscpDevice(Item device, bool forceDns, out EndPoint endPoint, out byte deviceAddress, out string proxyId)
            {
                endPoint = null;
                var parameters = DeviceProperties.DeviceParameters.Get(device) as SscpDeviceParameters;
                // Without SSCP parameters the outputs fall back to address 0 and no proxy id, and
                // a missing referenced element ends the lookup with false; deviceAddress and
                // proxyId are still set on that path.
                deviceAddress = parameters == null ? (byte)0 : SscpDeviceParameters.DeviceAddressProperty.Get(parameters);
                proxyId = parameters == null ? null : SscpDeviceParameters.ProxyIdProperty.Get(parameters);
                var source = parameters == null ? null : SscpDeviceParameters.ControllerProperty.Get(parameters)?.Element;
                if (source == null)
                    return false;

                EndPoint found = null;
                bool ssl = false, certificateValidation = false;
                // Only referenced items of type controller or dataSource are handled; any other
                // type leaves found null, so the method returns false.
                if (source.TypeId == "controller")
                {
                    var kind = SscpDeviceParameters.EndPointProperty.Get(parameters);
                    if (kind == SscpDeviceEndPoint.Custom)
                    {
                        // A custom endpoint comes from the device's own settings through
                        // GetDeviceEndpointSimple, with forceDns passed through.
                        GetDeviceEndpointSimple(null, device, forceDns, out found, out _, out ssl, out certificateValidation);
                    }
                    else
                    {
                        // Otherwise the controller's named endpoint is used, either deploy or
                        // hwconfig; an endpoint that is absent or not IPv4 leaves found null.
                        var ep = ControllerProperties.EndPoints.Get(source).GetEndpoint(kind == SscpDeviceEndPoint.Deploy ? "deploy" : "hwconfig");
                        if (ep != null && ep.EndPoint.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            found = ep.EndPoint;
                            ssl = ep.Ssl;
                            certificateValidation = ep.CertificateValidation;
                        }
                    }
                }
                else if (source.TypeId == "dataSource"
                    && DataSourceConnectionParameters.ConnectionParametersDefinition.Get(DataSourceProperties.ConnectionParameters.Get(source)) is DataSource.SscpTcpDataSourceParameters ds)
                {
                    // A data source is addressed by its host name, with its TCP port narrowed to
                    // ushort, so it reaches the DNS case of the switch below.
                    found = new DnsEndPoint(DataSource.SscpTcpDataSourceParameters.Host.Get(ds), (ushort)DataSource.SscpTcpDataSourceParameters.TcpPort.Get(ds));
                    ssl = DataSource.SscpTcpDataSourceParameters.UseSsl.Get(ds);
                    certificateValidation = DataSource.SscpTcpDataSourceParameters.ValidateCertificate.Get(ds);
                }

                // Case order matters: an IP endpoint becomes an SscpIpEndPoint unless forceDns is
                // set, in which case its address is written as text into an SscpDnsEndPoint. Any
                // other endpoint type, or null, returns false.
                switch (found)
                {
                    case IPEndPoint ip when !forceDns:
                        endPoint = new SscpIpEndPoint(ip.Address, ip.Port) { DeviceAddress = deviceAddress, ProxyId = proxyId, UseSsl = ssl, CertificateValidation = certificateValidation };
                        return true;
                    case IPEndPoint ip:
                        endPoint = new SscpDnsEndPoint(ip.Address.ToString(), ip.Port) { DeviceAddress = deviceAddress, ProxyId = proxyId, UseSsl = ssl, CertificateValidation = certificateValidation };
                        return true;
                    case DnsEndPoint dns:
                        endPoint = new SscpDnsEndPoint(dns.Host, dns.Port) { DeviceAddress = deviceAddress, ProxyId = proxyId, UseSsl = ssl, CertificateValidation = certificateValidation };
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
}
