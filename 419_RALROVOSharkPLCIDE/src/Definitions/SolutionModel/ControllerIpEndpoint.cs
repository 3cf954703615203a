/*
 * Carries one controller network endpoint: the IP address and port, plus flags for SSL use and
 * certificate validation.
 */
using System.Net;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class ControllerIpEndpoint
    {
        public ControllerIpEndpoint(IPEndPoint endPoint, bool ssl, bool certificateValidation)
        {
            EndPoint = endPoint;
            Ssl = ssl;
            CertificateValidation = certificateValidation;
        }

        public IPEndPoint EndPoint { get; set; }
        public bool Ssl { get; set; }
        public bool CertificateValidation { get; set; }
    }
}
