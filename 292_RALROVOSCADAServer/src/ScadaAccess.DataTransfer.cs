/*
 * Serves data-transfer API calls of the SCADA server: a request stream is read, handled for the
 * principal it names and answered as a JSON or XML stream. The remove-all-charts call passes its
 * stream to a request reader that finds the principal. It then passes the stream to a handler that
 * deletes the project's charts and writes an OK or error envelope, depending on whether the
 * removal returned error text. The generic TreatRequest pipeline chooses the wire format and
 * deserializes the request envelope. It then calls a response creator, turns thrown exceptions
 * into result codes, writes the response, and logs timing and usage. ProcessRequest_OffsetAndCount
 * is a response-creator helper that validates the request data before running the query.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Authentication;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Configuration;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.RemoteAccess;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.SCADA.Server.Data;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.History.Chart;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.RemoteAccess;

// ReSharper disable ExplicitCallerInfoArgument
namespace RALROVO.SCADA.Server
{
	public partial class ScadaAccess : RemoteAccess.IScadaAccess, RemoteAccess.IScadaDataTransferAccess
	{
		#region Data Transfer Implementation

		/// <summary>
		/// Removes every chart of the project for the principal the request reader
		/// (RemoveAllChartsCallContext.Deserialize) found and checked.
		/// </summary>
		private async Task<string> RemoveAllCharts( RemoveAllChartsRequest request, ScadaConnectedPrincipalState principalState )
		{
			// Loads the project's chart container once; its charts are removed one by one and the
			// same object is saved back after the loop.
			ProjectCharts projectCharts = await GetProjectCharts( m_Kernel, request.ProjectId );
			m_Kernel.EventSystemRegister.AddNewEvent( request.ProjectId, () => EventRecord.New( principalState.Principal.Identity, Category_CleanChart, "Removing all charts", request.ProjectId ) );

			string author = principalState.Principal.Identity?.Fullname;
			// ToArray takes a snapshot, so RemoveChart can change projectCharts.Charts while the
			// loop walks the copy; a null container or list leaves the array null and skips the
			// loop.
			Chart[] chartArr = projectCharts?.Charts?.ToArray();
			if ( chartArr != null )
			{
				foreach ( Chart chart in chartArr )
				{
					// Each chart has its own try block, so a failure on one chart is logged as an
					// event and the loop goes on with the rest; if the file delete throws, the
					// chart is already gone from the list.
					try
					{
						m_Kernel.EventSystemRegister.AddNewEvent( request.ProjectId, () => EventRecord.New( principalState.Principal.Identity, Category_CleanChart, "Removing chart \"{0}\"", chart.Id ) );
						projectCharts.RemoveChart( chart.Id );

						// The storage id is built from the project id, the chart id in XmlConvert
						// form and the fixed "chart" kind; the author is the identity's full name,
						// or null when the identity is null.
						await m_Kernel.Storage.DeleteFilesAsync( KernelData.CreateChartDataId( request.ProjectId, XmlConvert.ToString( chart.Id ), "chart" ), new DeleteFilesOptions { Author = author } );
					}
					catch ( Exception exc )
					{
						m_Kernel.EventSystemRegister.AddNewEvent( request.ProjectId, () => EventRecord.New( principalState.Principal.Identity, Category_CleanChart, "Problem when removing chart \"{0}\": {1}", chart.Id, exc.Message ) );
					}
				}
			}

			// Saving after the loop writes the reduced chart list once, not once per chart.
			await SaveProjectCharts( principalState.Principal.Identity, m_Kernel, projectCharts, request.ProjectId );

			// The project's cached charts are dropped after the save, and the user-rights hash is
			// then recounted for the principal.
			m_Kernel.GetProjectsDataCache.RemoveProjectChartsFromCache( request.ProjectId, true );
			RecountUserRightsChangesHash( principalState, m_Kernel );
			// A null return means success; the transfer handler turns any non-null text into an
			// error response.
			return null;
		}

		public async Task<Stream> RemoveAllCharts_Transfer( Stream requestStream, string format )
		{
			// The reader looks up the principal and checks its rights; the removal runs for it.
			var closure = new RemoveAllChartsCallContext { owner = this };
			return await TreatRequest<RemoveAllChartsRequest>( "api/remove/allCharts", requestStream, format,
				closure.Deserialize,
				async ( req, writer, result ) =>
				{
					// The context returns null on success or error text; that value picks the
					// response kind below and is also returned to the calling pipeline.
					string errorStr = await closure.RemoveAllChartsAsync( req, writer, result );
					if ( errorStr == null )
					{
						GlobalResponse<RemoveAllChartsRequest> response = RemoveAllChartsRequest.CreateOkResponse( req );
						// The root element name comes from RemoveChartsFromListRequest even though
						// the body is a RemoveAllChartsRequest response; the namespace comes first.
						writer.WriteRoot( RemoveAllChartsRequest.XmlNamespace_ScadaNs, RemoveChartsFromListRequest.Name, response );
					}
					else
					{
						GlobalResponse<RemoveAllChartsRequest> response = RemoveAllChartsRequest.CreateErrorResponse( req, errorStr );
						writer.WriteRoot( RemoveAllChartsRequest.XmlNamespace_ScadaNs, RemoveChartsFromListRequest.Name, response );
					}
					return errorStr;
				} );
		}

		/// <summary>
		/// The text argument names the call for duration logging and rating, and isJsonEnabled
		/// decides whether a JSON answer is allowed. responseCreator turns the deserialized request
		/// into a response plus the credentials used for the client key.
		/// </summary>
		private async Task<Stream> TreatRequest<TReq, TResp>( string text, Stream requestStream, string format, bool isJsonEnabled,
			Func<GlobalRequest<TReq>, Task<Tuple<GlobalResponse<TResp>, ServerCredentials>>> responseCreator )
		{
			// Becomes true on a rejected format or any exception, and then blocks the rating at
			// the end.
			bool failed = false;
			DateTime start = DateTime.UtcNow;
			OperationContext operationContext = OperationContext.Current;
			GlobalResponse<TResp> response = null;
			// Json is the starting value, so if the parameter check throws before setting the
			// format, the error response is written as JSON.
			DataTransmissionFormat dataFormat = DataTransmissionFormat.Json;
			ServerCredentials credentials = default( ServerCredentials );
			Stream resultStream = WebServerUtilities.CreateWebRequestResultStream( operationContext );

			try
			{
				// Fills dataFormat from the request format; JSON when the request names none.
				RestUtils.CheckReqParams( requestStream, format, out dataFormat );
				// When a non-XML format is asked for but JSON is disabled for this call, the
				// answer switches to XML. It then carries an InputError, and the response creator
				// is never called.
				if ( dataFormat != DataTransmissionFormat.Xml && !isJsonEnabled )
				{
					dataFormat = DataTransmissionFormat.Xml;
					ScadaServerTraceSource.Engine.TraceEvent( TraceEventType.Error, 0, "API CALL (" + GetMethodNameForStatictics( operationContext ) + ") - Response format '" + format + "' given by request is not supported!" );
					response = new GlobalResponse<TResp>( new Result( GlobalResultCode.InputError, "Response format '" + format + "' given by request is not supported!" ) );
					failed = true;
				}
				else
				{
					GlobalRequest<TReq> request = m_SerializationCache.Deserialize<GlobalRequest<TReq>>( requestStream, (DataContractJsonSerializerSettings)null );
					Tuple<GlobalResponse<TResp>, ServerCredentials> respTuple = await responseCreator( request );
					response = respTuple.Item1;
					credentials = respTuple.Item2;
				}
			}
			catch ( Exception exc )
			{
				// ResponseException logs only its messages. With LogFullStackTrace on, the whole
				// exception is logged. Otherwise the log holds the messages plus a number of
				// selected stack lines read from settings, default 3.
				bool logFullStackTrace = AppSettingsGetter.GetBool( "LogFullStackTraceOnAPIError", false );
				if ( exc is ResponseException )
				{
					ScadaServerTraceSource.Engine.TraceEvent( TraceEventType.Error, 0, "API CALL ({0})\r\n{1}", GetMethodNameForStatictics( operationContext ), exc.GetMessages( false ) );
				}
				else if ( logFullStackTrace )
				{
					ScadaServerTraceSource.Engine.TraceEvent( TraceEventType.Error, 0, "API CALL ({0})\r\n{1}", GetMethodNameForStatictics( operationContext ), exc );
				}
				else
				{
					int maxLines = AppSettingsGetter.GetInt32( "MaxLoggedRALROVOLinesFromStackTraceOnAPIError", 3, -1, 100 );
					ScadaServerTraceSource.Engine.TraceEvent( TraceEventType.Error, 0, "API CALL ({0})\r\n{1}\r\n{2}", GetMethodNameForStatictics( operationContext ), exc.GetMessages( true ), exc.SelectRALROVOLinesFromStackTrace( maxLines ) );
				}

				// A bad request body gives InputError, credential or access failures give
				// UsrNoRight with the exception text, and anything else goes through
				// ResponseException.ToGlobalResponse.
				if ( exc is SerializationException )
					response = new GlobalResponse<TResp>( new Result( GlobalResultCode.InputError, "Deserialization of request body failed." ) );
				else if ( exc is InvalidCredentialException || exc is UnauthorizedAccessException )
					response = new GlobalResponse<TResp>( new Result( GlobalResultCode.UsrNoRight, exc.Message ) );
				else
					response = ResponseException.ToGlobalResponse<TResp>( exc );
				failed = true;
			}
			finally
			{
				// Runs on success and failure alike, so every call logs its duration in seconds.
				ScadaServerTraceSource.Engine.TraceEvent( TraceEventType.Verbose, 0, "Duration of {0}: {1}s", text, ( DateTime.UtcNow - start ).TotalSeconds );
			}

			// Covers a response creator that returned a tuple with a null response.
			if ( response == null )
				response = GlobalResultPredefined.Error<TResp>( "Building proper response body failed." );

			string contentType;
			if ( dataFormat == DataTransmissionFormat.Json )
			{
				contentType = "application/json; charset=utf-8";
				m_SerializationCache.Serialize<GlobalResponse<TResp>>( resultStream, response, (DataContractJsonSerializerSettings)null );
			}
			else
			{
				contentType = "text/xml; charset=utf-8";
				// The XML is written without indentation or a byte order mark, with the response's
				// DefaultName as root element.
				RalrovoXmlSerializer serializer = new RalrovoXmlSerializer( resultStream, (SerializationParameters)null );
				serializer.Indent = false;
				serializer.OmitBOM = true;
				( (IWriter)serializer ).WriteRoot( "http://dev.vendor.example/core/globalRequestResponse", response.DefaultName, response );
			}

			WebServerUtilities.SetWebResponseMime( operationContext, contentType );
			Stream finishedStream = WebServerUtilities.FinishWebRequestResultStream( operationContext, resultStream );
			if ( !failed )
			{
				// Sizes are rated in kilobytes; a 5120-byte response, for example, gives 5120 /
				// 1024d = 5.0.
				m_Kernel.RateIt( text, WebServerUtilities.GetRequestContentLength( operationContext ) / 1024, finishedStream.Length / 1024d, GetClientKey( credentials, operationContext ), ( DateTime.UtcNow - start ).TotalMilliseconds, true );
			}
			return finishedStream;
		}

		private async Task<Tuple<GlobalResponse<TResp>, ServerCredentials>> ProcessRequest_OffsetAndCount<TReq, TResp>( GlobalRequest<TReq> request, Func<Task<TResp>> func ) where TReq : OffsetAndCountRequest
		{
			// A missing request or data object fails with a fixed message. Otherwise the data is
			// validated, and any message returns an InputError tuple without calling func, keeping
			// whatever credentials the request carried.
			SimpleValidator validator = request?.Data == null ? SimpleValidator.Init( "Missing data structure." ) : SimpleValidator.Validate( "Data", request.Data );
			if ( validator.AnyMessage )
				return CreateResponseTuple_InputError<TResp>( validator.BuildMessage(), request?.Data?.Credentials );

			// func runs only after validation passes, and its result is wrapped as OK with the
			// request's credentials.
			TResp result = await func();
			return CreateResponseTuple_OK<TResp>( result, request?.Data?.Credentials );
		}

		#endregion
	}
}
