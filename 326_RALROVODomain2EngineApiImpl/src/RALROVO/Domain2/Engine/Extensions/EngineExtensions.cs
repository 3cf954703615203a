/*
 * Wraps each JSON service operation in a fixed pipeline. JsonResponseCreator reads the request
 * stream into a typed request and hands it to a caller-supplied handler. Any exception becomes a
 * GlobalResult on the response, which is then serialized as UTF-8 JSON, and the engine's RateIt
 * receives the sizes, client key and elapsed time. A handler can in turn use BaseResponseCreator,
 * which validates the app and authenticates the caller through CheckBaseInputsGetAuthUserAsync,
 * optionally writes START and FINISH audit records sharing one AuditMessageCtx, and maps failures
 * to result codes. The remaining helpers check model properties and values by throwing input-data
 * DomainExceptions, copy permission and user entries from key/value lists into AuthInfo objects,
 * and convert key/value lists to dictionaries.
 */
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Auth.Data;
using RALROVO.Domain2.Engine.ApiImpl;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api.Data;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Constants;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Extensions;
using RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Store.Rules;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Engine.Extensions
{
	internal static class EngineExtensions
	{
		/// <summary>
		/// Core pipeline: requestCreator parses the stream and baseRespCreator produces the
		/// response. Every failure inside that pair is turned into a serialized response instead of
		/// being propagated, so the caller receives a JSON body whenever the surrounding steps
		/// succeed. DomainExceptions keep their own code via CreateExceptionGlobalResult, and any
		/// other exception yields result 100.
		/// </summary>
		public static async Task<Stream> JsonResponseCreator<TReq, TResp>(this Stream jsonRequest,
			Domain2API_Impl engineInstance, string methodName, Func<Stream, TReq> requestCreator, Func<TReq, Task<TResp>> baseRespCreator)
			where TReq : RequestMessageBase, new()
			where TResp : ResponseMessageBase, new()
		{
			try
			{
				if (engineInstance.IsTest_AdditionalLogging)
				{
					Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> AdditionalLog: START");
				}

				// Header: info insiemi
				WebOperationContext webContext = WebOperationContext.Current;
				DateTime start = DateTime.UtcNow;
				// Request size in KB for rating. A GET counts as 0; otherwise ContentLength is
				// divided by 1024, so a 3072-byte body gives 3.0.
				double requestContentLength = webContext.IncomingRequest.Method.ToUpper() == "GET" ? 0 :  webContext.IncomingRequest.ContentLength / 1024.0D;
				
				// Endpoint client
				RemoteEndpointMessageProperty endpoint = null;
				// The remote endpoint is looked up only when an OperationContext exists. Otherwise
				// it stays null and GetClientKey leaves the address part empty.
				OperationContext ctx = OperationContext.Current;
				if (ctx != null)
				{
					MessageProperties prop = ctx.IncomingMessageProperties;
					endpoint = prop[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
				}

				// Declared outside the inner try so that the catch blocks and the rating step can
				// still see whatever was built before a failure.
				TReq baseReq = null;
				TResp baseResp = null;
				string respParsed = null;
				try
				{
					baseReq = requestCreator(jsonRequest);
					if (engineInstance.IsTest_AdditionalLogging)
					{
						Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> AdditionalLog: {0}", baseReq.MarkToLog);
					}

					baseResp = await baseRespCreator(baseReq);
					respParsed = JsonConvert.SerializeObject(ResponseToJsonConverter<TResp>(baseResp));
				}
				catch (DomainException dEx)
				{
					Domain2TraceSource.Engine.TraceEvent(TraceEventType.Error, Thread.CurrentThread.ManagedThreadId, " >> RALROVO.Domain2 Server Exception: {0}", dEx.ToString());
					Domain2TraceSource.Engine.Flush();
					// baseResp is null when parsing or the handler threw. If only the
					// serialization failed, the response already built is reused and just its
					// GlobalResult is overwritten.
					if (baseResp == null)
					{ baseResp = new TResp(); }
					baseResp.GlobalResult = dEx.CreateExceptionGlobalResult();
					respParsed = JsonConvert.SerializeObject(ResponseToJsonConverter<TResp>(baseResp));
				}
				catch (Exception ex)
				{
					Domain2TraceSource.Engine.TraceEvent(TraceEventType.Error, Thread.CurrentThread.ManagedThreadId, " >> RALROVO.Domain2 Server Exception: {0}", ex.ToString());
					Domain2TraceSource.Engine.Flush();
					if (baseResp == null)
					{ baseResp = new TResp(); }
					// Every non-domain failure maps to the generic code 100, with no message text.
					baseResp.GlobalResult = new GlobalResult() { Result = 100 };
					respParsed = JsonConvert.SerializeObject(ResponseToJsonConverter<TResp>(baseResp));
				}

				// Requested format = JSON
				webContext.OutgoingResponse.ContentType = Ds2ContentTypeMapper.GetDS2ResponseMessageFormat();

				// ResponseString converted to Stream
				Stream stream1 = new MemoryStream(Encoding.UTF8.GetBytes(respParsed));

				// Tracing
				TimeSpan timeSpan = DateTime.UtcNow - start;
				// Sizes are reported in KB, e.g. a 5120-byte response gives 5.0. The elapsed time
				// covers everything from the start timestamp through serialization. baseReq is
				// still null here if parsing failed.
				engineInstance.RateIt(methodName, requestContentLength, stream1.Length / 1024.0D, GetClientKey(baseReq, baseResp, endpoint), timeSpan.TotalMilliseconds, true);

				// Ritorna stream
				if (engineInstance.IsTest_AdditionalLogging)
				{
					// baseReq is still null if the request creator threw, so the mark is then
					// logged as empty.
					Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> AdditionalLog: END ({0})", baseReq?.MarkToLog);
				}
				return stream1;
			}
			catch (Exception ex)
			{
				// Reached only by failures outside the inner try, such as the context lookups, a
				// serialization error inside a catch block, or the rating call. These are logged
				// as critical and rethrown.
				Domain2TraceSource.Engine.TraceEvent(TraceEventType.Critical, Thread.CurrentThread.ManagedThreadId, " >> RALROVO.Domain2 Server Critical Exception (JsonResponseCreator: {1}): {0}", ex.ToString(), methodName);
				Domain2TraceSource.Engine.Flush();
				throw ex;
			}
		}

		/// <summary>
		/// Overload for requests sent as plain JSON. The whole stream is read as text, parsed into
		/// a JObject and converted to TReq, and the call then proceeds as in the overload above.
		/// </summary>
		public static async Task<Stream> JsonResponseCreator<TReq, TResp>(this Stream jsonRequest,
			Domain2API_Impl engineInstance, string methodName, Func<TReq, Task<TResp>> baseRespCreator)
			where TReq : RequestMessageBase, new()
			where TResp : ResponseMessageBase, new()
		{
			try
			{
				Stream stream1 = await JsonResponseCreator<TReq, TResp>(jsonRequest, engineInstance, methodName, jsonRequest1 =>
				{
					// Input request
					string strRequest;
					// Disposing the reader also closes jsonRequest, so the stream cannot be read
					// again afterwards.
					using (StreamReader reader = new StreamReader(jsonRequest)) { strRequest = reader.ReadToEnd(); }
					return JsonToRequestConverter<TReq>(JsonConvert.DeserializeObject<JObject>(strRequest));
				}, baseRespCreator);

				return stream1;
			}
			catch (Exception ex)
			{
				Domain2TraceSource.Engine.TraceEvent(TraceEventType.Critical, Thread.CurrentThread.ManagedThreadId, " >> RALROVO.Domain2 Server Critical Exception (JsonResponseCreator: {1}): {0}", ex.ToString(), methodName);
				Domain2TraceSource.Engine.Flush();
				throw ex;
			}
		}

		/// <summary>
		/// Runs one API operation in three stages. First it authenticates and optionally audits
		/// START. Then it calls respCreator with the user, the change-after-first-login flag and
		/// the shared audit context. Finally it logs and optionally audits FINISH. Exceptions from
		/// the first two stages are not rethrown; they are kept as a DomainException and expressed
		/// only through resp.GlobalResult. If the handler never returned, the caller gets the fresh
		/// empty TResp plus that result.
		/// </summary>
		public static async Task<TResp> BaseResponseCreator<TReq, TResp>(
			this TReq req, PermissionContext permCtx, Func<TReq, UserInfoBase, bool, AuditMessageCtx, Task<TResp>> respCreator,
			bool checkBaseInputs = true, bool doStartEndOperationAuditMessageLazily = false, bool auditStartEndOperation = false,
			bool isMarkToLog = false, string markToLog = null)
			where TReq : RequestMessageBase
			where TResp : ResponseMessageBase, new()
		{
			TResp resp = new TResp();

			// request checks
			UserInfoBase authUser = null;
			bool authUserChangeAfter1stLogin = false;

			DomainException exception = null;

			AuditMessageCtx auditMessageCtx = new AuditMessageCtx(req?.AppId, permCtx,
				isMarkToLog ? markToLog : CallIdentifier.GetRandomString()); // Per ogni richiesta che arriva al server viene creato e propagato l'AuditMessageCtx tra tutte le funzioni chiamate internamente. In questo modo ogni riga di audit può venire ricondotta alla richiesta originale recante dati di autorizzazione, di host, etc. Questo meccanismo permette di creare log di tracciamento delle operazioni molto precisi. L'AuditMessageCtx viene comunque creato anche quando non viene richiesto l'audit delle operazioni eseguite in tabella.

			#region 1) [ExceptionIndependant] Prologo richiesta
			Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, "API Method START: {0}", typeof(TReq).ToString());
			try
			{
				// Check inputs della richiesta, autenticazione utente/app, autorizzazione dell'utente a effettuare l'operazione.
				if (isMarkToLog) {
					Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Brc 0 ({0})", markToLog);
				}
				// With checkBaseInputs false, no app or authentication check runs, authUser stays
				// null and the audit context carries no user.
				if (checkBaseInputs)
				{
					Tuple<UserInfoBase, AuthInfo, bool> authRes = await req.CheckBaseInputsGetAuthUserAsync(permCtx, null, auditMessageCtx, isMarkToLog: isMarkToLog, markToLog: markToLog);

					// Auth user
					authUser = authRes.Item1;
					authUserChangeAfter1stLogin = authRes.Item3;
				}
				auditMessageCtx.AuthUser = authUser;

				// Aggiunta al tracciamento di un record di START_RECEIVE_REQUEST (+ metadata utenti/app + host + mark) per sapere cosa è stato ricevuto e in quale log è scritto
				if (isMarkToLog) {
					Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Brc 1 ({0})", markToLog);
				}
				// The START record is written before the handler runs, so it exists even when the
				// handler later fails.
				if (auditStartEndOperation) { await StoreRules.InsertAuditDataMessageAsync(new AuditMessage(auditMessageCtx) { Is_START_RECEIVE_REQUEST = true }, string.Empty, doStartEndOperationAuditMessageLazily, isMarkToLog, markToLog); }
				#endregion

				#region 2) Chiamata effettiva all'operazione (resp = await respCreator(req, auth)
				if (isMarkToLog) {
					Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Brc 2 ({0})", markToLog);
				}
				// The handler's return value replaces the pre-built resp. A handler that leaves
				// GlobalResult unset is treated as success with result 0.
				resp = await respCreator(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx);
				if (resp.GlobalResult == null)
				{
					resp.GlobalResult = new GlobalResult() { Result = 0 };
				}
				#endregion
			}
			catch (AggregateException aEx)
			{
				// A failure that arrives wrapped keeps its domain code when the inner exception is
				// a DomainException. Anything else is wrapped as DomainExceptionFatalEngine with
				// code 100.
				if (aEx.InnerException != null && aEx.InnerException is DomainException)
				{
					resp.GlobalResult = CreateExceptionGlobalResult((DomainException)aEx.InnerException);
					exception = (DomainException)aEx.InnerException;
				}
				else
				{
					resp.GlobalResult = new GlobalResult() { Result = 100 };
					exception = new DomainException(DomainExceptionType.DomainExceptionFatalEngine, aEx);
				}
			}
			catch (DomainException dEx)
			{
				resp.GlobalResult = CreateExceptionGlobalResult(dEx);
				exception = dEx;
			}
			catch (Exception ex)
			{
				resp.GlobalResult = new GlobalResult() { Result = 100 };
				exception = new DomainException(DomainExceptionType.DomainExceptionFatalEngine, ex);
			}
			finally
			{
				Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, "API Method FINISH: {0}", typeof(TReq).ToString());
				#region 3) Epilogo richiesta
				DomainException dEx;

				// dEx becomes the OperationResult of the FINISH audit record: either the caught
				// exception, or a DomainException of type Success when the call went through.
				if (exception != null)
				{
					Domain2TraceSource.Engine.TraceEvent(
						(exception != null ? exception.TraceType : TraceEventType.Critical),
						Thread.CurrentThread.ManagedThreadId,
						" >> RALROVO.Domain2 Server Exception: {0}", exception.ToString());
					dEx = exception;
				}
				else
				{
					Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> OK({0}){1}",
						resp.GlobalResult.Result, Environment.NewLine);
					dEx = new DomainException(DomainExceptionType.Success);
				}

				// END
				if (auditStartEndOperation)
				{
					try
					{
						// Blocks until the FINISH record is stored. A failure here surfaces from
						// Wait as an AggregateException, which is logged and rethrown from the
						// finally block. The caller then gets that exception instead of resp, even
						// when the operation itself succeeded.
						StoreRules.InsertAuditDataMessageAsync(new AuditMessage(auditMessageCtx) { Is_FINISH_SEND_RESPONSE = true, OperationResult = dEx },
							string.Empty, doStartEndOperationAuditMessageLazily,
							isMarkToLog, markToLog).Wait();
					}
					catch (Exception ex)
					{
						Domain2TraceSource.Engine.TraceEvent(TraceEventType.Critical, Thread.CurrentThread.ManagedThreadId, " >> RALROVO.Domain2 Server Critical Exception (BaseResponseCreator): {0}", ex.ToString());
						Domain2TraceSource.Engine.Flush();
						throw ex;
					}
				}
				#endregion
			}
			return resp;
		}

		/// <summary>
		/// Result is the exception type's numeric code. ResultStr carries ExceptionFullString only
		/// for DomainExceptionNotValidInputData and is empty for every other type, so only
		/// input-validation failures return text to the client.
		/// </summary>
		public static GlobalResult CreateExceptionGlobalResult(this DomainException ex)
		{
			GlobalResult gr = new GlobalResult();
			gr.Result = ex.ExceptionTypeUint;

			switch (ex.ExceptionType)
			{
				case DomainExceptionType.DomainExceptionNotValidInputData:
					gr.ResultStr = ex.ExceptionFullString;
					break;
				default:
					gr.ResultStr = string.Empty;
					break;
			}
			return gr;
		}

		#region ChechInputs: Predicates
		// Null or EmptyStr
		public static bool CheckInputsNotNullOrEmtyPredicate<T>(T obj)
		{
			// Returns true, meaning an error, for null or for a value whose ToString is empty. It
			// serves as the errorPredicate of CheckInputValue: for example, "" fails while "0"
			// passes.
			return (
				obj == null ||
				string.IsNullOrEmpty(obj.ToString())
			);
		}
		#endregion

		#region ChechInputs: Models
		/// <summary>
		/// Each enum key names a model property through its ToString, e.g. AuthInfoKeys.User is
		/// looked up as property User. The value must be non-null with a non-empty ToString;
		/// otherwise NotValidInputData is thrown with the key name as message. A key without a
		/// matching property throws DomainExceptionFatalEngine instead. Keys are checked in order,
		/// and the first failure stops the loop.
		/// </summary>
		public static void CheckInputsToNullAnToStringEmpty<TModel, TModelKey>(this TModel model, params TModelKey[] keys)
			where TModel : IKVData<TModelKey>
			where TModelKey : struct, IComparable, IConvertible, IFormattable
		{
			foreach (TModelKey key in keys)
			{
				System.Reflection.PropertyInfo prop = model.GetType().GetProperty(key.ToString());
				if (prop != null)
				{
					CheckInputValue<object>(prop.GetValue(model), key.ToString(), CheckInputsNotNullOrEmtyPredicate<object>);	// Ogni type non semplice può andare in errore
				}
				else
				{
					throw new DomainException(DomainExceptionType.DomainExceptionFatalEngine, "Internal server error: Key has not image in property: " + key.ToString());
				}
			}
		}

		/// <summary>
		/// Same property lookup as CheckInputsToNullAnToStringEmpty, but only a null value fails;
		/// an empty string passes.
		/// </summary>
		public static void CheckInputsToNull<TModel, TModelKey>(this TModel model, params TModelKey[] keys)
			where TModel : IKVData<TModelKey>
			where TModelKey : struct, IComparable, IConvertible, IFormattable
		{
			foreach (TModelKey key in keys)
			{
				System.Reflection.PropertyInfo prop = model.GetType().GetProperty(key.ToString());
				if (prop != null)
				{
					CheckInputValue<object>(prop.GetValue(model), key.ToString());
				}
				else
				{
					throw new DomainException(DomainExceptionType.DomainExceptionFatalEngine, "Internal server error: Key has not image in property: " + key.ToString());
				}
			}
		}
		#endregion

		#region CheckInputs: Values
		/// <summary>
		/// Without a predicate, only null is an error; with one, a true result from the predicate
		/// is the error. A failure throws DomainExceptionNotValidInputData, the one type whose full
		/// text CreateExceptionGlobalResult passes back in ResultStr.
		/// </summary>
		public static void CheckInputValue<T>(this T obj, string errMessage, Predicate<T> errorPredicate = null)
		{
			bool hasError = false;
			if (errorPredicate == null)
			{
				hasError = (obj == null);
			}
			else
			{
				hasError = errorPredicate(obj);
			}

			if (hasError)
			{
				throw new DomainException(DomainExceptionType.DomainExceptionNotValidInputData, errMessage);
			}
		}
		#endregion

		#region CheckInputs: Request
		/// <summary>
		/// Validates the request and resolves the caller. The request itself and its AppId are
		/// checked first, and a non-empty Token then takes precedence over authInfo. Item1 is the
		/// user, which is null when authInfo is present but authWhenAuthInfoPresent is false. Item2
		/// is the AuthInfo, null on the token path, and Item3 is the change-after-first-login flag.
		/// </summary>
		public static async Task<Tuple<UserInfoBase, AuthInfo, bool>> CheckBaseInputsGetAuthUserAsync(
			this RequestMessageBase req, PermissionContext permCtx, string transactionName, AuditMessageCtx auditMessageCtx,
			bool authWhenAuthInfoPresent = true, bool isMarkToLog = false, string markToLog = null)
		{
			// A random suffix gives each call its own timer key, so concurrent calls never share
			// one Start/Stop pair. The finally block stops the timer on every exit path.
			string tid = "__" + CallIdentifier.GetRandomString();
			TimePerformance.GetInstance.Start("CheckBaseInputsGetAuthUserAsync" + tid);

			try
			{
				CheckInputValue<RequestMessageBase>(req, "Missing inputs"); // Default inputs
				if (isMarkToLog) {
					Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Cbigaua 0 ({0})", markToLog);
				}

				// Only the check matters here; the returned ApplicationInfo is discarded.
				await CheckGetAppInfoAsync(req, transactionName, auditMessageCtx);

				Tuple<UserInfoBase, AuthInfo, bool> result;

				// Autenticazione
				if (!string.IsNullOrEmpty(req.Token))
				{
					CheckInputValue<string>(req.Token, "token", CheckInputsNotNullOrEmtyPredicate); // Default inputs

					if (isMarkToLog) {
						Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Cbigaua 1 ({0})", markToLog);
					}
					CheckTokenValidityResult valid = await AuthProvider.GetInstance().CheckTokenValidityAsync(req.Token, auditMessageCtx);
					if (!valid.IsSuccess) { throw new DomainException(DomainExceptionType.DomainExceptionErrorAuthenticationToken); }

					// These five contexts are the only ones that let a user flagged to change
					// authentication after first login proceed. For them the flag is passed
					// through; for every other context the flag makes the call fail.
					if (
						permCtx == PermissionContext.Auth_ChangePasswordNoLoggedNoPermission ||
						permCtx == PermissionContext.Auth_ForceChangePasswordNoLoggedNoPermission ||
						permCtx == PermissionContext.Auth_RegisterNoLoggedNoPermission ||
						permCtx == PermissionContext.Auth_RegisterMultipleNoLoggedNoPermission ||
						permCtx == PermissionContext.Auth_RegisterNoLoggedNoPermission_ICall
					)
					{
						result = new Tuple<UserInfoBase, AuthInfo, bool>(valid.User, null, valid.IsChangeAfter1stLogin);
					}
					else
					{
						if (valid.IsChangeAfter1stLogin)
						{
							throw new DomainException(DomainExceptionType.DomainExceptionUserMustChangeAuthentication, "User must change his authentication");
						}

						result = new Tuple<UserInfoBase, AuthInfo, bool>(valid.User, null, false);
					}
				}
				else
				{
					// Without a token, the raw authInfo list is required. Only null fails this
					// check; an empty list goes on to the steps below.
					CheckInputValue<List<KeyValuePair<string, object>>>(req.GetAuthInfoRaw(), "authInfo");

					if (isMarkToLog) {
						Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Cbigaua 2 ({0})", markToLog);
					}
					AuthInfo authInfo = req.GetAuthInfo_CheckPermission();

					if (isMarkToLog) {
						Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Cbigaua 3 ({0})", markToLog);
					}
					// Entries are copied into authInfo before the checks run. After filling,
					// Permission must be non-null and User must be non-null and non-empty.
					FillAuthDataFromKVData(authInfo, req.GetAuthInfoRaw());
					CheckInputsToNull(authInfo, AuthInfo.AuthInfoKeys.Permission); // Default inputs
					CheckInputsToNullAnToStringEmpty(authInfo, AuthInfo.AuthInfoKeys.User); // Default inputs

					#region Autenticazione
					// Se devo fare la prima autenticazione faccio solo un'autenticazione. L'autorizzazione viene fatta nel core
					// della funzione (dove so se sono in una funzione di cambio password non autorizzata o di cambio password
					// autorizzata [self]
					if (authWhenAuthInfoPresent)
					{
						if (isMarkToLog) {
							Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Cbigaua 4 ({0})", markToLog);
						}
						InternalAuthOnceResult authOnce = await AuthProvider.GetInstance().AuthenticateOnceAsync(authInfo, auditMessageCtx);
						if (!authOnce.IsSuccess)
						{
							throw new DomainException(DomainExceptionType.DomainExceptionErrorAuthenticationPasswordSingleRequest);
						}

						// nel caso di cambio forzato, ritorna OK anche se
						if (authOnce.IsChangeAfter1stLogin &&
						   (permCtx != PermissionContext.Auth_ChangePasswordNoLoggedNoPermission &&
							permCtx != PermissionContext.Auth_ForceChangePasswordNoLoggedNoPermission &&
							permCtx != PermissionContext.Auth_RegisterNoLoggedNoPermission &&
							permCtx != PermissionContext.Auth_RegisterMultipleNoLoggedNoPermission &&
							permCtx != PermissionContext.Auth_RegisterNoLoggedNoPermission_ICall
							)
						   )
						{
							throw new DomainException(DomainExceptionType.DomainExceptionUserMustChangeAuthentication, "User must change his authentication");
						}
						result = new Tuple<UserInfoBase, AuthInfo, bool>(authOnce.User, authInfo, authOnce.IsChangeAfter1stLogin);
					}
					else
					{
						// L'autenticazione keyuser la fa MasterController::Authenticate() in DALC.
						result = new Tuple<UserInfoBase, AuthInfo, bool>(null, authInfo, false);
					}
					#endregion
				}

				// Fetch UserInfoBase
				if (result.Item1 != null)
				{
					// If any of these four parts of the user record is missing, the full user is
					// reloaded by Guid with the four include flags set. The first returned element
					// replaces Item1, while Item2 and Item3 are kept.
					if (result.Item1.DomainInfoRole.DomainInfo == null ||
						result.Item1.UserInfoBaseData == null ||
						result.Item1.UserInfoDetail == null ||
						result.Item1.PermissionInfo_Effective == null)
					{
						if (isMarkToLog) {
							Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Cbigaua 5 ({0})", markToLog);
						}
						return new Tuple<UserInfoBase, AuthInfo, bool>(
							(await Store.Store.GetInstance().GetUserInfoBaseAsync(null, result.Item1.Guid.Value, null, null, null, null,
								true, true, true, true, transactionName, auditMessageCtx, false))[0],
							result.Item2, result.Item3);
					}
				}

				if (isMarkToLog) {
					Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, " >> DEBUG Cbigaua 6 ({0})", markToLog);
				}
				return result;
			}
			finally
			{
				TimePerformance.GetInstance.Stop("CheckBaseInputsGetAuthUserAsync" + tid);
			}
		}

		/// <summary>
		/// Permission is filled when its value is present. The deprecated user entry is filled when
		/// it is a non-empty string or any non-null non-string value.
		/// </summary>
		public static void FillAuthDataFromKVData(this AuthInfo authInfo, List<KeyValuePair<string, object>> kvData)
		{
			// PERMESSI ED UTENTE
			object permission = kvData.GetFirstKeyValue(AuthInfo.AuthInfoKeys.Permission.ToString());
			if (permission != null)
			{
				AuthProvider.GetInstance().FillAuthDataFromKVData(permission, authInfo);
			}
			// USER
			object user_old = kvData.GetFirstKeyValue(AuthInfo.AuthInfoKeys.User_DEPRECATED.ToString());
			if (user_old is string
				? user_old != null && !string.IsNullOrEmpty(user_old.ToString()) 
				: user_old != null)
			{
				AuthProvider.GetInstance().FillOldAuthDataFromKVData(user_old, authInfo);
			}
		}

		/// <summary>
		/// Pairs values by position: the i-th Permission value fills authInfos[i], and the
		/// deprecated user values are paired the same way. Surplus values are ignored, and
		/// AuthInfos without a matching value stay untouched. For example, three AuthInfos and two
		/// Permission values fill only the first two. Permission values are applied before user
		/// values.
		/// </summary>
		public static void FillAuthDataFromKVData(this List<AuthInfo> authInfos, List<KeyValuePair<string, object>> kvData)
		{
			Action<List<object>, bool> fillAuthInfo = (o, b) =>
			{
				if (o != null && o.Count > 0)
				{
					for (int i = 0; i < authInfos.Count; i++)
					{
						if (o.Count > i)
						{
							if (!b)
							{
								AuthProvider.GetInstance().FillAuthDataFromKVData(o[i], authInfos[i]);
							}
							else
							{
								AuthProvider.GetInstance().FillOldAuthDataFromKVData(o[i], authInfos[i]);
							}
						}
					}
				}
			};

			fillAuthInfo(kvData.GetKeyValues(AuthInfo.AuthInfoKeys.Permission.ToString()), false);
			fillAuthInfo(kvData.GetKeyValues(AuthInfo.AuthInfoKeys.User_DEPRECATED.ToString()), true);
		}

		/// <summary>
		/// A null AppId fails with the message appId before the store lookup, which is why
		/// AppId.Value can be read afterwards.
		/// </summary>
		public static async Task<ApplicationInfo> CheckGetAppInfoAsync(this RequestMessageBase req, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			CheckInputValue<RequestMessageBase>(req, "Missing inputs"); // Default inputs
			CheckInputValue<uint?>(req.AppId, "appId"); // Default inputs

			return await Store.Store.GetInstance().GetApplicationInfoAsync(req.AppId.Value, transactionName, auditMessageCtx);
		}
		#endregion

		#region CheckInputs: Lists
		/// <summary>
		/// Keys that don't parse as a TEnum member are skipped, and values are stored as their
		/// ToString. A null list gives an empty dictionary. Two keys that parse to the same member
		/// make Dictionary.Add throw.
		/// </summary>
		public static Dictionary<TEnum, string> ConvertToModelDictionary<TEnum>(this List<KeyValuePair<string, object>> lst)
			where TEnum : struct, IComparable, IConvertible, IFormattable
		{
			Dictionary<TEnum, string> dic = new Dictionary<TEnum, string>();
			TEnum el;
			if (lst != null)
			{
				foreach (KeyValuePair<string, object> kv in lst)
				{
					if (kv.Key.TryParseEnum(out el))
					{
						dic.Add(el, kv.Value.ToString());
					}
				}
			}
			return dic;
		}

		/// <summary>
		/// Copies every pair, storing the value's ToString. A null list yields an empty dictionary,
		/// and a repeated key makes Dictionary.Add throw ArgumentException.
		/// </summary>
		public static Dictionary<string, string> ConvertToDictionary(this List<KeyValuePair<string, object>> lst)
		{
			Dictionary<string, string> dic = new Dictionary<string, string>();
			if (lst != null)
			{
				foreach (KeyValuePair<string, object> kv in lst)
				{
					dic.Add(kv.Key, kv.Value.ToString());
				}
			}
			return dic;
		}
		#endregion

		#region Tracing methods
		/// <summary>
		/// Builds the rating key as the remote address followed by the request token. When the
		/// request has no token, the token of an AuthResponse is used instead. For example, address
		/// A and token T give "AT". Either part may be empty.
		/// </summary>
		private static string GetClientKey(this RequestMessageBase baseReq, ResponseMessageBase baseResp, RemoteEndpointMessageProperty endpoint)
		{
			string clientKey = string.Empty;
			if (endpoint != null)
			{ clientKey = endpoint.Address; }

			// Auth key
			if (baseReq != null && !string.IsNullOrEmpty(baseReq.Token))
			{ clientKey += baseReq.Token; }
			else if (baseResp is AuthResponse)
			{ clientKey += ((AuthResponse)baseResp).Token; }
			return clientKey;
		}
		#endregion

		#region Convertitori Json {<=} Request/Response
		/// <summary>
		/// Typed wrappers that route responses and requests through the shared
		/// ObjectToJsonConverter and JsonToObjectConverter.
		/// </summary>
		public static JObject ResponseToJsonConverter<TResp>(this TResp resp) where TResp : ResponseMessageBase
		{
			return resp.ObjectToJsonConverter();
		}

		public static TReq JsonToRequestConverter<TReq>(this JObject json) where TReq : RequestMessageBase, new()
		{
			return json.JsonToObjectConverter<TReq>();
		}
		#endregion
	}
}
