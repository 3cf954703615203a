/*
 * Defines the base request and response contracts for web administration calls. It also provides a
 * helper that runs a handler and turns its outcome into a coded result in the response body plus a
 * matching HTTP status on the outgoing WCF response. Each handler's result ends up in the
 * response's Error object, written by one of the SetResult methods.
 */
using RALROVO.Core.Extensions;
using System;
using System.Runtime.Serialization;
using System.Security.Authentication;
using System.ServiceModel.Channels;
using System.Net;

namespace RALROVO.Core.RemoteAccess.WebAdministration
{
    [DataContract(Name = "request")]
    public abstract class RequestMessage
    {
        [DataMember(Name = "Credentials")]
        public AdminCredentials Credentials;

        /// <summary>
        /// Spousti dany pozadavek pomoci zadane metody ktera vrati odpoved a chyby vraci v odpovedi
        /// </summary>
        public static TRES CreateResponseAndTreatExceptions<TREQ, TRES>(TREQ request, System.ServiceModel.OperationContext context, Action<TREQ, TRES> responseCreator)
            where TREQ : RequestMessage
            where TRES : ResponseMessage, new() //Activator potrebuje new()
        {
            // The response is created before the handler runs so the handler can fill it in; the
            // new() constraint makes this possible.
            TRES response = new TRES();
            // The HTTP property is fetched before the try so every branch below can set its status
            // code on the same object.
            var httpResponseProperty = WebServerUtilities.GetHttpResponseMessageProperty(context);
            try
            {
                responseCreator(request, response);
                // Reached only when the handler returns without throwing, so a success code never
                // replaces an error.
                response.SetResultOk();
                httpResponseProperty.StatusCode = HttpStatusCode.OK;
            }
            catch (InvalidCredentialException)
            {
                response.SetResultInvalidCredentials();
                httpResponseProperty.StatusCode = HttpStatusCode.Unauthorized;
            }
            catch (Exception exc)
            {
                // Any other exception is turned into a 400 response with fixed text. The response
                // is still returned, so fields the handler set before throwing stay in the body.
                response.SetResultException(exc);
                httpResponseProperty.StatusCode = HttpStatusCode.BadRequest;
            }
            return response;
        }

    }

    [DataContract(Name = "response")]
    public abstract class ResponseMessage
    {
        [DataMember(Name = "Error")]
        public ResponseError Error;

        internal void SetResultForbidden()
        {
            // Codes follow the pattern "number;name", so clients can read either part.
            Error.Code = "403;Forbidden";
            Error.Message = "Forbidden.";
        }

        internal void SetResultInvalidCredentials()
        {
            Error.Code = "100;InvalidCredentials";
            Error.Message = "Bad credentials.";
        }

        internal void SetResultOk()
        {
            Error.Code = "0;OK";
            Error.Message = "Success.";
        }

        internal void SetResultException(Exception exc)
        {
            // The same code and text are written whatever exception is passed.
            Error.Code = "1000;UnhandledException";
            Error.Message = "Unhandled exception.";
        }
    }
}
