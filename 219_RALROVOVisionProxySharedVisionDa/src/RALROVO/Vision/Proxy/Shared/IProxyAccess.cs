/*
 * Declares one WCF web GET operation, GetDpValue, taking the same query parameters as
 * IVisionAccess.GetDpValue and returning the response body as a raw Stream.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using RALROVO.Vision.Proxy.Shared.VisionDataModel;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.Groups;

namespace RALROVO.Vision.Proxy.Shared
{
    public interface IProxyAccess
    { 
        /// <summary>
        /// The template has no leading slash, unlike the IVisionAccess counterpart.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "get/dpValue?rwInstanceName={rwInstanceName}&domainName={domainName}&stationName={stationName}&dpGuid={dpGuid}&interfNumber={interfNumber}")]
        Stream GetDpValue (string rwInstanceName, string domainName, string stationName, Guid dpGuid, int interfNumber);
    }
}
