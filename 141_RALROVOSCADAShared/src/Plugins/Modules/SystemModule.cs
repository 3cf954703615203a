/*
 * Base for system modules: subclasses supply an id and may override hooks for data introductions,
 * load notice, user rights hash recount and new-version items, whose defaults do nothing or return
 * null. SystemModules calls these hooks on every loaded module. Two static helpers serve REST
 * handlers: one reads a JSON request body through a data contract serializer, and the other runs
 * an async response producer, wraps its result or exception in a GlobalResponse envelope and
 * writes it as JSON or XML chosen by the "format" query parameter.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Rest;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Core.RemoteAccess;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.IO;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using RALROVO.Core.Persistence.Json;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Plugins.Modules
{
    public abstract class SystemModule
    {
        public abstract Guid GetModuleId();

        /// <summary>
        /// A null stream throws ArgumentNullException; T must be readable by
        /// DataContractJsonSerializer.
        /// </summary>
        protected static T DeserializeJson<T>(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof (T));
            return (T) dataContractJsonSerializer.ReadObject(stream);
        }

        /// <summary>
        /// Exceptions from responseCreator are caught and sent as an error envelope, so the caller
        /// still gets a well-formed response; only failures while choosing the format or writing
        /// are traced and rethrown.
        /// </summary>
        protected static async Task TreatApiCall<TResp>(
            string apiCallName,
            string responseNamespace,
            string responseRootName,
            Stream responseStream,
            WebOperationContext webOperationContext,
            Func<Task<TResp>> responseCreator)
        {
            GlobalResponse<TResp> result;
            try
            {
                result = GlobalResultPredefined.OkWithData<TResp>((await responseCreator()));
            }
            catch (Exception ex)
            {
                result = GlobalResultPredefined.Error<TResp>(ex);
            }
            try
            {
                DataTransmissionFormat transFormat;
                // A missing "format" parameter is passed as "xml"; only a parsed Json value
                // selects JSON, and every other value falls to XML.
                RestUtils.CheckReqParams(webOperationContext.IncomingRequest.UriTemplateMatch.QueryParameters["format"] ?? "xml", out transFormat);
                string contentType;
                IWriter serializer;
                if (transFormat == DataTransmissionFormat.Json)
                {
                    contentType = "application/json";
                    serializer = new RalrovoJsonSerializer(responseStream);
                }
                else
                {
                    contentType = "text/xml";
                    serializer = new RalrovoXmlSerializer(responseStream){Indent = false};
                }
                // The MIME type is set before the body is written.
                WebServerUtilities.SetWebResponseMime(webOperationContext, contentType);
                serializer.WriteRoot(responseNamespace, responseRootName, (object) result);
            }
            catch (Exception ex)
            {
                // Logged as Critical, then rethrown with throw; so the original stack trace is
                // kept.
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Problem with API call {0}: {1}", apiCallName, ex.ToString());
                throw;
            }
        }

        public virtual void AddModuleDataIntroduction(
            string filter,
            List<IRalrovoSerializable> moduleDataIntroductions,
            GetProjectByPartsRequest.DataVersionItem[] versionItems,
            IServerEnvironment serverEnvironment,
            DataOperationContext dataOperationContext,
            ScadaConnectedPrincipalState principalState)
        {
        }

        public virtual void ModuleLoaded(IServerEnvironment serverEnvironment)
        {
        }

        public virtual void RecountUserRightsChangesHash(
            ScadaConnectedPrincipalState principalState,
            IServerEnvironment serverEnvironment)
        {
        }

        /// <summary>
        /// Null means no item types, so SystemModules never asks this module for new-version items.
        /// </summary>
        public virtual string[] GetUniqueItemTypesForNewVersionInfo() => null;

        public virtual async Task<IEnumerable<GetNewVersionInfoResponseV3Item>> GetNewVersionItemsAsync(
            IEnumerable<GetNewVersionInfoRequestV3Item> newVersionRequestItems,
            int count,
            IServerEnvironment serverEnvironment,
            ScadaConnectedPrincipalState principalState)
        {
            // The default result is null, which SystemModules skips.
            return await Task.FromResult<IEnumerable<GetNewVersionInfoResponseV3Item>>(null);
        }
    }
}
