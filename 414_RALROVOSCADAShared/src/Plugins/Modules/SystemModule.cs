using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.RemoteAccess;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.RemoteAccess;
using RestUtils = RALROVO.SCADA.Shared.RemoteAccess.RestUtils;

namespace RALROVO.SCADA.Shared.Plugins.Modules
{
	public abstract class SystemModule : IDisposable
	{
		private bool m_Disposed;

		public abstract Guid GetModuleId();

		/// <summary>
		/// Builds the response first and serializes it second, so a failure inside responseCreator
		/// is sent to the client as an error response, while a failure while writing is logged and
		/// rethrown.
		/// </summary>
		protected static async Task TreatApiCall<TResp>(ILogger logger, string apiCallName, string responseNamespace, string responseRootName, Stream responseStream, OperationContext context, Func<Task<TResp>> responseCreator )
		{
			RALROVO.Core.Rest.RemoteData.GlobalResponse<TResp> resp;
			// Any exception from the creator is wrapped as an error result instead of escaping, so
			// the client always receives a well-formed envelope.
			try
			{
				resp = RALROVO.Core.Rest.RemoteData.GlobalResultPredefined.OkWithData<TResp>( await responseCreator() );
			}
			catch( Exception exCreate )
			{
				resp = RALROVO.Core.Rest.RemoteData.GlobalResultPredefined.Error<TResp>( exCreate );
			}
			try
			{
				var formatParam = WebServerUtilities.GetQueryParameter( context, "format" );
				// A missing or empty "format" query parameter falls back to XML; any other value
				// is passed to CheckReqParams to be resolved into a format.
				RestUtils.CheckReqParams( string.IsNullOrEmpty( formatParam ) ? "xml" : formatParam, out var format );
				string mime;
				RALROVO.Core.Persistence.Serialization.IWriter serializer;
				if( format == DataTransmissionFormat.Json )
				{
					mime = "application/json; charset=utf-8";
					serializer = new RALROVO.Core.Persistence.Json.RalrovoJsonSerializer( responseStream, null ) { OmitBOM = true };
				}
				else
				{
					mime = "text/xml; charset=utf-8";
					serializer = new RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer( responseStream, null ) { Indent = false, OmitBOM = true };
				}
				// The MIME type is set before WriteRoot starts writing the body, so it always
				// matches the serializer that was chosen.
				WebServerUtilities.SetWebResponseMime( context, mime );
				serializer.WriteRoot( responseNamespace, responseRootName, resp );
			}
			catch( Exception exCatch )
			{
				logger?.LogCritical( "Problem with API call {0}: {1}", apiCallName, exCatch.ToString() );
				// Rethrown after logging because the response stream may already hold partial
				// output, so no error envelope can be written in its place.
				throw;
			}
		}

		/// <summary>
		/// Same flow as the OperationContext overload, but the format comes from the caller instead
		/// of the query string; null or empty still means XML.
		/// </summary>
		protected static async Task TreatApiCall<TResp>( ILogger logger, string apiCallName, string responseNamespace, string responseRootName, string format, Stream responseStream, HttpContext context,
			Func<Task<TResp>> responseCreator )
		{
			RALROVO.Core.Rest.RemoteData.GlobalResponse<TResp> resp;
			try
			{
				resp = RALROVO.Core.Rest.RemoteData.GlobalResultPredefined.OkWithData<TResp>( await responseCreator() );
			}
			catch( Exception exCreate )
			{
				resp = RALROVO.Core.Rest.RemoteData.GlobalResultPredefined.Error<TResp>( exCreate );
			}
			try
			{
				RestUtils.CheckReqParams( string.IsNullOrEmpty(format) ? "xml" : format, out var formatType );
				string mime;
				RALROVO.Core.Persistence.Serialization.IWriter serializer;
				if( formatType == DataTransmissionFormat.Json )
				{
					mime = "application/json; charset=utf-8";
					serializer = new RALROVO.Core.Persistence.Json.RalrovoJsonSerializer( responseStream, null ) { OmitBOM = true };
				}
				else
				{
					mime = "text/xml; charset=utf-8";
					serializer = new RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer( responseStream, null ) { Indent = false, OmitBOM = true };
				}
				WebServerUtilities.SetWebResponseMime( context, mime );
				serializer.WriteRoot( responseNamespace, responseRootName, resp );
			}
			catch( Exception exCatch )
			{
				logger?.LogCritical( "Problem with API call {0}: {1}", apiCallName, exCatch.ToString() );
				throw;
			}
		}

		/// <summary>
		/// Reads with DataContractJsonSerializer, not the serializers used for responses, so T must
		/// be shaped for data-contract JSON.
		/// </summary>
		protected static T DeserializeJson<T>( Stream stream )
		{
			if( stream == null ) throw new ArgumentNullException( "stream" );
			var jsonSerializer = new DataContractJsonSerializer( typeof( T ) );
			return (T)jsonSerializer.ReadObject( stream );
		}

		/// <summary>
		/// Method that is call at creation of files for synchronization.
		/// Modules should put here data, that shold be referenced by SCADA client.
		/// </summary>
		/// <param name="filter">Filter of objects that should be returned.</param>
		/// <param name="moduleDataIntroductions">List of introductions.</param>
		/// <param name="versionItems">Requested projects and data file types that should be synchronized to.</param>
		/// <param name="serverEnvironment"> Server environment provides methods for storage manipulation and context information. </param>
		/// <param name="dataOperationContext">The context of data operation.</param>
		/// <param name="principalState">Provides information about the user session on the WEB server side.</param>
		public virtual void AddModuleDataIntroduction( string filter, List<IRalrovoSerializable> moduleDataIntroductions,
			GetProjectByPartsRequest.DataVersionItem[] versionItems, IServerEnvironment serverEnvironment, DataOperationContext dataOperationContext, ScadaConnectedPrincipalState principalState )
		{
		}

		/// <summary>
		/// Called after module or its plugin is loaded from disk and created.
		/// The module should run his intialization tasks here.
		/// </summary>
		public virtual void ModuleLoaded( IServerEnvironment serverEnvironment )
		{
		}

		/// <summary>
		/// Exposes possibility for modules or their plugins to change userRightsChangesHash of ScadaConnectedPrincipalState from logon.
		/// </summary>
		public virtual void RecountUserRightsChangesHash( ScadaConnectedPrincipalState principalState, IServerEnvironment serverEnvironment )
		{
		}

		/// <summary>
		/// Returns types for this source that can be asked in GetNewVersionItemsAsync method.
		/// </summary>
		public virtual string[] GetUniqueItemTypesForNewVersionInfo()
		{
			// Null means the module answers no version item types; SystemModules treats it as an
			// empty list.
			return null;
		}

		/// <summary>
		/// The default returns null, which SystemModules skips without adding any items.
		/// </summary>
		public virtual async Task<IEnumerable<GetNewVersionInfoResponseV3Item>> GetNewVersionItemsAsync( IEnumerable<GetNewVersionInfoRequestV3Item> newVersionRequestItems,
			int count, IServerEnvironment serverEnvironment, ScadaConnectedPrincipalState principalState )
		{
			return await Task.FromResult<IEnumerable<GetNewVersionInfoResponseV3Item>>( null );
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// By implementing this method you can perform the cleanup required for
		/// the type being implemented.
		/// <para>
		/// This method is automatically called by Dispose() method.
		/// </para>
		/// </summary>
		protected virtual void Dispose(
			bool disposing
		)
		{
			// Guards against repeated Dispose calls, so DisposeInternal runs at most once.
			if( m_Disposed )
				return;

			// DisposeInternal runs only on an explicit Dispose, never from a finalizer path.
			if( disposing )
			{
				DisposeInternal();
			}

			m_Disposed = true;
		}

		protected virtual void DisposeInternal()
		{
		}
	}
}
