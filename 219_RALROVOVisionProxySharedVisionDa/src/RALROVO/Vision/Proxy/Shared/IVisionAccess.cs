/*
 * Defines a WCF REST contract. POST operations upload domains, stations and schemas as raw
 * streams, and GET operations return them as streams. A JSON POST returns data point values, and a
 * wildcard route returns files. Names in the query string select the instance, domain and station
 * each call applies to.
 */
using RALROVO.Vision.Proxy.Shared.VisionDataModel;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.Groups;
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace RALROVO.Vision.Proxy.Shared
{
    /// <summary>
    /// SessionMode.NotAllowed means each call is handled without a WCF session.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.NotAllowed)]
    public interface IVisionAccess
    {
        /// <summary>
        /// The whole request body arrives as the upload stream; no query parameters are taken.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/post/domains")]
        void PostDomains(Stream upload);

        /// <summary>
        /// The query string picks the target instance and domain; the station content comes in the
        /// body stream.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml,
            UriTemplate = "/post/station?rwInstanceName={rwInstanceName}&domainName={domainName}")]
        void PostStation(string rwInstanceName, string domainName, Stream upload);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
            ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml,
            UriTemplate = "/post/schema?rwInstanceName={rwInstanceName}&domainName={domainName}&stationName={stationName}")]
        void PostSchema(string rwInstanceName, string domainName, string stationName, Stream upload);

        /// <summary>
        /// The query key is dp while the parameter is downloadDataPoints; WCF converts the query
        /// text to bool.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/get/domains?rwInstanceName={rwInstanceName}&dp={downloadDataPoints}")]
        Stream GetDomains(string rwInstanceName, bool downloadDataPoints);

        [OperationContract]
        [WebGet(UriTemplate = "/get/station?rwInstanceName={rwInstanceName}&domainName={domainName}&stationName={stationName}")]
        Stream GetStation(string rwInstanceName, string domainName, string stationName);

        [OperationContract]
        [WebGet(UriTemplate = "/get/schema?rwInstanceName={rwInstanceName}&domainName={domainName}&stationName={stationName}&schemaName={schemaName}")]
        Stream GetSchema(string rwInstanceName, string domainName, string stationName, string schemaName);

        [OperationContract]
        [WebGet(UriTemplate = "/get/dpValue?rwInstanceName={rwInstanceName}&domainName={domainName}&stationName={stationName}&dpGuid={dpGuid}&interfNumber={interfNumber}")]
        Stream GetDpValue(string rwInstanceName, string domainName, string stationName, Guid dpGuid, int interfNumber);

        /// <summary>
        /// Although named Get, this is a POST: the request arrives as the rpc stream body and the
        /// names come from the query string.
        /// </summary>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            BodyStyle = WebMessageBodyStyle.WrappedRequest,
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json,
            UriTemplate = "/get-datapoint-values?rwInstanceName={rwInstanceName}&domainName={domainName}&stationName={stationName}")]
        Stream GetDpValues(string rwInstanceName, string domainName, string stationName, Stream rpc);

        /// <summary>
        /// The wildcard matches any path under /ScadaBevis/ but binds it to no parameter, so the
        /// requested path is only available from the incoming request.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/ScadaBevis/*")]
        Stream GetFile();
    }
}
