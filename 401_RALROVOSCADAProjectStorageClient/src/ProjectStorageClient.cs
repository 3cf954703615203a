using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Extensions;
using RALROVO.Core.Multithreading;
using RALROVO.Core.Rest;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.SCADA.ProjectStorage.Shared;
using RALROVO.StatServer.Shared;

namespace RALROVO.SCADA.ProjectStorage.Client
{
	/// <summary>
	/// The client of the RALROVO.SCADA.ProjectStorage Service.
	/// </summary>
	/// <remarks>
	/// Instance of <see cref="ProjectStorageClient"/> is thread safe. 
	/// <br/>
	/// All API methods are fully async.
	/// </remarks>
	public class ProjectStorageClient : ClientBase
	{
		private AsyncSleep m_TimeBase50ms;
		private AsyncSleep.Sleeper m_Sleeper;

		private ILoggerFactory m_LoggerFactory;
		private ILogger m_Logger;

		private CommonRequest m_DefaultCommonRequest;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="serverBaseUrl"> URL of Service Host, e.g. http://127.0.0.1:5020 or http://hostname.example.com/scada/storage/api/v1/ </param>
		/// <param name="serverId"> Identifier of RALROVO.ProjectStorage Service instance. </param>
		/// <param name="loggerFactory"> Logger factory used to create the logger. Null -> no logging by this client. </param>
		/// <param name="statisticsService"> StatisticsService to which are write request statistic. </param>
		/// <param name="defaultCommonRequest">The CommonRequest used when it is not passed in the individual method call.</param>
		public ProjectStorageClient(
			string serverBaseUrl,
			string serverId, 
			ILoggerFactory loggerFactory, 
			IStatisticsService statisticsService,
			CommonRequest defaultCommonRequest)
			: base(serverBaseUrl, serverId, loggerFactory, statisticsService)
		{
			m_LoggerFactory = loggerFactory;
			// A null factory leaves m_Logger null, and every log call is guarded with "?.".
			m_Logger = m_LoggerFactory?.CreateLogger<ProjectStorageClient>();
			// Sleeps are timed in steps of this 50 ms base.
			m_TimeBase50ms = new AsyncSleep(TimeSpan.FromMilliseconds(50));
			m_Sleeper = new AsyncSleep.Sleeper();
			// Every RPC method sends this CommonRequest; no method accepts a per-call one.
			m_DefaultCommonRequest = defaultCommonRequest;
		}

		// Non-RPC methods.

		private async Task<ProjectStorageCheckResult> PingAsync(bool log, CancellationToken cancellationToken)
		{
			var result = new ProjectStorageCheckResult();
			try
			{
				var input = new PingInput()
				{
					ReadyCheck = true
				};

				ProjectStorageMethodClientResult<PingOutput> ping = await CallAPIMethodAsync<PingInput, PingOutput>(
					"ping",
					input,
					m_DefaultCommonRequest,
					cancellationToken);
				// The service counts as reachable when the call succeeded or when the server
				// itself answered, even with an error code. Only transport or client-side failures
				// mean "not connected".
				result.IsConnected = ping.ProjectStorageResultCode == ProjectStorageResultCode.NoError || ping.ResultSource == RemoteMethodResultSource.Server;
				// The connection test runs first, so Response is not read when the server never
				// answered. A missing IsReady flag counts as not ready.
				result.IsReady = result.IsConnected && (ping.Response?.IsReady == true);
				result.PingOutput = ping.Response;

				if (!result.IsConnected)
					result.ErrorMessageShort = "Not connected.";
				else if (!result.IsReady)
					result.ErrorMessageShort = "Connected but not ready.";

				// This is only set when not ready. Only server errors carry the result code, for
				// example "Connected but not ready. Server error <code> - <message>". Other
				// sources give "Not connected. <source> error - <message>".
				result.ErrorMessageFull = result.IsReady ? null : $"{result.ErrorMessageShort} {ping.ResultSource} error{(ping.ResultSource == RemoteMethodResultSource.Server ? " " + ping.ProjectStorageResultCode : "")} - {ping.ErrorMessage}";

			}
			catch (Exception e)
			{
				// Cancellation becomes a result with IsConnected and IsReady left false. Every
				// other exception is rethrown to the caller.
				if (e.IsCanceledException())
					return new ProjectStorageCheckResult()
					{
						ErrorMessageShort = "Cancelled.",
						ErrorMessageFull = e.ToString()
					};
				throw;
			}
			return result;
		}

		/// <summary>
		/// Read RALROVO.ProjectStorage server readiness info.
		/// </summary>
		/// <param name="waitToReadiness"> Repeats the check when the service is not ready. When it is false, the method returns the status only once. </param>
		/// <param name="checkInterval"> Interval between checks. When the service is prepared the method returns result. </param>
		/// <param name="cancellationToken"> Cancellation token. Cancel waiting. </param>
		/// <returns> Readiness status of RALROVO.ProjectStorage, include server readiness info (<see cref="PingOutput"/>). </returns>
		public async Task<ProjectStorageCheckResult> CheckStatus(bool waitToReadiness, TimeSpan checkInterval, CancellationToken cancellationToken)
		{
			// This starts not ready, so an exception on the first ping still yields a not-ready
			// result.
			ProjectStorageCheckResult psr = new ProjectStorageCheckResult();
			try
			{
				bool firstCheck = true;
				bool checkAgain = true;
				do
				{
					// The first call passes true and later calls pass false, matching the logging
					// choice below.
					psr = await PingAsync(firstCheck, cancellationToken);
					if (!psr.IsReady)
					{
						// The first failure logs the full message with source and code. Later
						// retries log only the short text, so a long wait does not repeat the same
						// detail.
						m_Logger?.LogInformation("Ping ProjectStorage -> {0}", firstCheck ? psr.ErrorMessageFull : psr.ErrorMessageShort);
						firstCheck = false;
					}

					// The loop ends on readiness, when waiting was not requested, or on
					// cancellation. The token is checked here and on the next ping, not during the
					// sleep.
					checkAgain = waitToReadiness && !psr.IsReady && !cancellationToken.IsCancellationRequested;
					// checkInterval sets the delay between pings. After a failed ping the first
					// pause is that long, not zero.
					if (checkAgain)
						await m_TimeBase50ms.Sleep(m_Sleeper, checkInterval);
				} while (checkAgain);
			}
			catch (Exception e)
			{
				// Any exception, including one rethrown by PingAsync, is turned into a result
				// rather than thrown. psr then still holds the values from the last completed
				// ping.
				psr.ErrorMessageShort = "Internal exception.";
				psr.ErrorMessageFull = e.ToString();
			}
			return psr;
		}

		#region RPC methods

		/// <summary>
		/// Server method ping for checking the service is operating correctly.
		/// </summary>
		public async Task<ProjectStorageMethodClientResult<PingOutput>> PingAsync(PingInput input, CancellationToken cancellationToken = default(CancellationToken))
		{
			// Unlike the readiness check, this sends the caller's input unchanged, so ReadyCheck
			// is whatever the caller set.
			return await CallAPIMethodAsync<PingInput, PingOutput>("ping", input, m_DefaultCommonRequest, cancellationToken);
		}

		/// <summary>
		/// Server method "CreateProject" to create project.
		/// </summary>
		public async Task<ProjectStorageMethodClientResult<CreateProjectOutput>> CreateProjectAsync(CreateProjectInput input, CancellationToken cancellationToken = default(CancellationToken))
		{
			return await CallAPIMethodAsync<CreateProjectInput, CreateProjectOutput>("project/create", input, m_DefaultCommonRequest, cancellationToken);
		}

		/// <summary>
		/// Server method "ReadProjects" to read info about projects.
		/// </summary>
		public async Task<ProjectStorageMethodClientResult<ReadProjectsOutput>> ReadProjectsAsync(ReadProjectsInput input, CancellationToken cancellationToken = default(CancellationToken))
		{
			return await CallAPIMethodAsync<ReadProjectsInput, ReadProjectsOutput>("project/read", input, m_DefaultCommonRequest, cancellationToken);
		}

		/// <summary>
		/// Server method "UpdateProject" to update project.
		/// </summary>
		public async Task<ProjectStorageMethodClientResult<UpdateProjectOutput>> UpdateProjectAsync(UpdateProjectInput input, CancellationToken cancellationToken = default(CancellationToken))
		{
			return await CallAPIMethodAsync<UpdateProjectInput, UpdateProjectOutput>("project/update", input, m_DefaultCommonRequest, cancellationToken);
		}

		/// <summary>
		/// Server method "DeleteProject" to delete project.
		/// </summary>
		public async Task<ProjectStorageMethodClientResult<DeleteProjectOutput>> DeleteProjectAsync(DeleteProjectInput input, CancellationToken cancellationToken = default(CancellationToken))
		{
			return await CallAPIMethodAsync<DeleteProjectInput, DeleteProjectOutput>("project/delete", input, m_DefaultCommonRequest, cancellationToken);
		}

		/// <summary>
		/// Server method "SaveFile" to save file. 
		/// </summary>
		public async Task<ProjectStorageMethodClientResult<SaveFileOutput>> SaveFileAsync(SaveFileInput input, CancellationToken cancellationToken = default)
		{
			// The request body is built by this handler instead of the default JSON serialisation,
			// so the file can travel in the same stream.
			return await CallAPIMethodAsync<SaveFileInput, SaveFileOutput>(
				"file/save",
				input,
				m_DefaultCommonRequest,
				cancellationToken,
				async (globalRequest) =>
				{
					// The server receives the size and MD5 of the unpacked file. Values the caller
					// supplies are used as given; the stream is measured only when they are
					// missing.
					globalRequest.Data.OriginalFileLength = input.OriginalFileLength ?? input.FileData.ComputeStreamLength();
					globalRequest.Data.OriginalFileMd5 = input.OriginalFileMd5 ?? input.FileData.ComputeStreamMd5();
					// The JSON part and the file data, packed with Packer and PackerAlg, go into
					// one stream. Its length is reported as the request size.
					var postStream = await globalRequest.BuildGlobalRequestWithFileStream(input.FileData, input.Packer, input.PackerAlg);
					return Tuple.Create<HttpContent, long>(
						new StreamContent(postStream) { Headers = { ContentType = new MediaTypeHeaderValue("application/json.and.blob") } },
						postStream.Length);
				});
		}

		/// <summary>
		/// Server method "LoadFile" to load file. 
		/// </summary>
		public async Task<ProjectStorageMethodClientResult<LoadFileOutput>> LoadFileAsync(LoadFileInput input, CancellationToken cancellationToken = default)
		{
			return await CallAPIMethodAsync<LoadFileInput, LoadFileOutput>(
				"file/load",
				input,
				m_DefaultCommonRequest,
				cancellationToken,
				doSerializeRequest: null,
				doDeserializeResponse: async (responseContent) =>
				{
					var glrData = await GetGlobalResponseWithFileStream<LoadFileDataMessage>(responseContent);
					if (glrData != null)
					{
						var glr = glrData.Item1;
						var fileStream = glrData.Item2;

						MemoryStream originalFileData = null;
						FileKeyAndVariation fileInfo = null;
						string encoding = null;

						// For any result code other than NoError, FileInfo, FileStream and
						// Encoding stay null and the reported size is 0.
						if (glr.Result.Code == (ushort)ProjectStorageResultCode.NoError)
						{

							// When the file is required in encoding used in http file stream transfer,
							// then set originalFileData to fileStream.
							// In this case the explicit processing of the file stream is not necessary.
							fileInfo = glr.Data.FileInfo;
							// A null encoding means this packer algorithm has no transfer-encoding
							// name, so the data is always unpacked and checked below.
							encoding = fileInfo.Variation.PackerAlg.PackerAlgAsEncoding();
							if (encoding != null && input.AllowedEncoding != null && input.AllowedEncoding.Contains(encoding))
							{
								// The passthrough stream is still encoded and is not checked
								// against CheckInfo. The returned Encoding tells the caller how to
								// decode it.
								originalFileData = fileStream; // Assign fileStream directly.
							}
							else
							{
								// Process stream to get original file data.
								originalFileData = await fileStream.ProcessDownloadedFileStreamAsync(fileInfo.Variation.Packer, fileInfo.Variation.PackerAlg);

								// Check file data with information from checkInfo
								if (!originalFileData.CheckFileInfo(glr.Data.CheckInfo, out string errorMessage))
									throw new ProjectStorageClientException("Original file data does not correspond with information in GlobalResponse. {0}", errorMessage);
							}
						}

						// The size reported is that of the returned stream: packed for
						// passthrough, otherwise the original data.
						return Tuple.Create<GlobalResponse<LoadFileOutput>, long>(
							new GlobalResponse<LoadFileOutput>()
							{
								Result = glr.Result,
								Data = new LoadFileOutput()
								{
									FileInfo = fileInfo,
									FileStream = originalFileData,
									Encoding = encoding,
								}
							},
							originalFileData == null ? 0 : originalFileData.Length);
					}
					// A null parse result is passed on to CallAPIMethodAsync unchanged instead of
					// an empty response.
					return null;
				});
		}

		/// <summary>
		/// Server method "LoadFoundFile" to load found file. 
		/// </summary>
		public async Task<ProjectStorageMethodClientResult<LoadFoundFileOutput>> LoadFoundFileAsync(LoadFoundFileInput input, CancellationToken cancellationToken = default)
		{
			return await CallAPIMethodAsync<LoadFoundFileInput, LoadFoundFileOutput>(
				"file/loadFound",
				input,
				m_DefaultCommonRequest,
				cancellationToken,
				doSerializeRequest: null,
				doDeserializeResponse: async (responseContent) =>
				{
					var glrData = await GetGlobalResponseWithFileStream<LoadFoundFileDataMessage>(responseContent);
					if (glrData != null)
					{
						var glr = glrData.Item1;
						var fileStream = glrData.Item2;

						MemoryStream originalFileData = null;
						string encoding = null;
						string fileName = null;
						if (glr.Result.Code == (ushort)ProjectStorageResultCode.NoError)
						{
							// When the file is required in encoding used in http file stream transfer,
							// then set originalFileData to fileStream.
							// In this case the explicit processing of the file stream is not necessary.
							var checkInfo = glr.Data.CheckInfo;
							// The file name is taken from CheckInfo, since the search input need
							// not name a single file.
							fileName = checkInfo.FileName;
							// The encoding and unpacking come from the request's Packer and
							// PackerAlg, because this response carries only CheckInfo and no
							// variation. They must match how the found file is actually stored, or
							// the check below fails.
							encoding = input.PackerAlg.PackerAlgAsEncoding();
							if (encoding != null && input.AllowedEncoding != null && input.AllowedEncoding.Contains(encoding))
							{
								originalFileData = fileStream; // Assign fileStream directly.
							}
							else
							{
								var originalFileDataMessage = glr.Data;
								// Process stream to get original file data.
								originalFileData = await fileStream.ProcessDownloadedFileStreamAsync(input.Packer, input.PackerAlg);

								// Check file data with information from checkInfo
								if (!originalFileData.CheckFileInfo(originalFileDataMessage.CheckInfo, out string errorMessage))
									throw new ProjectStorageClientException("Original file data does not correspond with information in GlobalResponse. {0}", errorMessage);
							}
						}

						// As with LoadFile, a failed result returns null data with size 0, and a
						// passthrough result returns encoded data.
						return Tuple.Create<GlobalResponse<LoadFoundFileOutput>, long>(
							new GlobalResponse<LoadFoundFileOutput>()
							{
								Result = glr.Result,
								Data = new LoadFoundFileOutput()
								{
									FileStream = originalFileData,
									Encoding = encoding,
									FileName = fileName,
								}
							},
							originalFileData == null ? 0 : originalFileData.Length);
					}
					return null;
				});
		}

		/// <summary>
		/// Server method "DeleteFiles" to delete file(s).
		/// </summary>
		public async Task<ProjectStorageMethodClientResult<DeleteFilesOutput>> DeleteFilesAsync(DeleteFilesInput input, CancellationToken cancellationToken = default(CancellationToken))
		{
			return await CallAPIMethodAsync<DeleteFilesInput, DeleteFilesOutput>("file/delete", input, m_DefaultCommonRequest, cancellationToken);
		}

		/// <summary>
		/// Server method "DeleteFoundFiles" to delete found file(s).
		/// </summary>
		public async Task<ProjectStorageMethodClientResult<DeleteFoundFilesOutput>> DeleteFoundFilesAsync(DeleteFoundFilesInput input, CancellationToken cancellationToken = default(CancellationToken))
		{
			return await CallAPIMethodAsync<DeleteFoundFilesInput, DeleteFoundFilesOutput>("file/deleteFound", input, m_DefaultCommonRequest, cancellationToken);
		}

		/// <summary>
		/// Server method "RenameFile" to rename file.
		/// </summary>
		public async Task<ProjectStorageMethodClientResult<RenameFileOutput>> RenameFileAsync(RenameFileInput input, CancellationToken cancellationToken = default(CancellationToken))
		{
			return await CallAPIMethodAsync<RenameFileInput, RenameFileOutput>("file/rename", input, m_DefaultCommonRequest, cancellationToken);
		}

		/// <summary>
		/// Server method "FindFiles" to search for files.
		/// </summary>
		public async Task<ProjectStorageMethodClientResult<FindFilesOutput>> FindFilesAsync(FindFilesInput input, CancellationToken cancellationToken = default(CancellationToken))
		{
			return await CallAPIMethodAsync<FindFilesInput, FindFilesOutput>("file/find", input, m_DefaultCommonRequest, cancellationToken);
		}

		/// <summary>
		/// Server method "ReadFileHistory" to read file history.
		/// </summary>
		public async Task<ProjectStorageMethodClientResult<ReadFileHistoryOutput>> ReadFileHistoryAsync(ReadFileHistoryInput input, CancellationToken cancellationToken = default(CancellationToken))
		{
			return await CallAPIMethodAsync<ReadFileHistoryInput, ReadFileHistoryOutput>("file/history", input, m_DefaultCommonRequest, cancellationToken);
		}

		/// <summary>
		/// Server method "GetFileChanges" to obtain the list of file changes.
		/// </summary>
		public async Task<ProjectStorageMethodClientResult<GetFileChangesOutput>> GetFileChangesAsync(GetFileChangesInput input, CancellationToken cancellationToken = default(CancellationToken))
		{
			return await CallAPIMethodAsync<GetFileChangesInput, GetFileChangesOutput>("file/changes", input, m_DefaultCommonRequest, cancellationToken);
		}

		#endregion
	}
}
