/*
 * Runs one domain2 API call from raw JSON to a UTF-8 JSON response stream. JsonResponseCreator
 * parses the request, awaits a handler, serializes the result and reports timing and size through
 * RateIt. Any failure becomes a response carrying a GlobalResult error code. The handler usually
 * wraps its work in BaseResponseCreator, which authenticates the caller through
 * CheckBaseInputsGetAuthUserAsync, writes optional start and finish audit messages and turns
 * exceptions into result codes instead of throwing them. The remaining helpers check inputs by
 * throwing INPUT_ERROR DomainExceptions, fill auth data from key-value lists and convert such
 * lists to dictionaries. A static counter shared by all calls tracks how many requests are in
 * flight.
 */
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Auth.Data;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Api.Data;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Extensions;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Threading;
using RALROVOPerf = RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformance;
using RALROVOPerfV2 = RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using RALROVO.Domain2.Store.Rules;
using Microsoft.AspNetCore.Http;

namespace RALROVO.Domain2.Engine.Extensions
{
	internal static class EngineExtensions
	{
		/// <summary>
		/// Number of calls now inside the first JsonResponseCreator, across all threads; it is
		/// raised on entry and lowered in finally, always through Interlocked.
		/// </summary>
		private static int m_ConcurrentRequests = 0;

		#region domain2api: Extension Create response

		/// <summary>
		/// Exceptions from parsing, the handler or serialization are caught by the inner try and
		/// turned into an error response, so the caller still gets a body. Only failures after that
		/// point, such as in RateIt, reach the outer catch and are rethrown.
		/// </summary>
		public static async Task<Stream> JsonResponseCreator<TReq, TResp>(
			this Stream jsonRequest, DebugDiagnostic debugDiagnostic, Domain2ApiImpl engineInstance, HttpContext httpContext, string methodName, Func<Stream, TReq> requestCreator, Func<TReq, Task<TResp>> baseRespCreator)
			 where TReq : RequestMessageBase, new()
			 where TResp : ResponseMessageBase, new()
		{
			// Increment returns the new total, which counts this request too; with two others in
			// flight it gives 3, and that value goes to RateIt.
			var concurrentRequests = Interlocked.Increment(ref m_ConcurrentRequests);
			debugDiagnostic.ConcurrentRequests = concurrentRequests;

			try
			{
				if (engineInstance.IsTest_AdditionalLogging)
					engineInstance.Logger.LogInformation(" >> AdditionalLog: START");

				var start = DateTime.UtcNow;
				// Request size in kilobytes; a missing Content-Length counts as 0, and 2048 bytes
				// gives 2.0.
				var requestContentLength = ((double)httpContext.Request.ContentLength.GetValueOrDefault()) / ((double)1024);
				string endpoint = null;
				// endpoint stays null without a connection or remote address, and GetClientKey
				// then leaves it out of the key.
				if (httpContext.Connection != null)
				{
					endpoint = httpContext.Connection.RemoteIpAddress?.ToString();
				}

				engineInstance.Logger.LogTrace(string.Format(" >> DEBUG: debugDiagnostic: {0}", debugDiagnostic));

				// Both start as null, so the catch blocks can tell whether parsing and the handler
				// got as far as producing objects.
				var baseReq = default(TReq);
				var baseResp = default(TResp);
				string json = null;
				try
				{
					baseReq = requestCreator(jsonRequest);
					if (engineInstance.IsTest_AdditionalLogging)
						engineInstance.Logger.LogInformation(" >> AdditionalLog: {0}", baseReq.MarkToLog);

					baseResp = await baseRespCreator(baseReq); // CALL METHOD

					// This outer timer starts only after the handler returns and is stopped in
					// finally, so it spans serialization, response building and rate recording.
					RALROVOPerfV2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Extension");
					RALROVOPerfV2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Extension.Serialize.JObj");
					var jObj = baseResp.ResponseToJsonConverter();
					RALROVOPerfV2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Extension.Serialize.JObj");
					RALROVOPerfV2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Extension.Serialize.Json");
					json = JsonConvert.SerializeObject(jObj);
					RALROVOPerfV2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Extension.Serialize.Json");
				}
				catch (DomainException domainEx)
				{
					engineInstance.Logger.LogError(domainEx, string.Format(" >> RALROVO.Domain2 Server DomainException, debugDiagnostic: {0}, start:{1}, duration:{2}", debugDiagnostic, start.ToString("hh:mm:ss.fff"), (DateTime.UtcNow - start).TotalMilliseconds));
					// baseResp is still null when the failure came before or inside the handler,
					// so a fresh TResp is built to keep the reply's type. When serialization
					// failed, the handler's response is kept and only its GlobalResult is
					// replaced.
					if (baseResp == null)
						baseResp = new TResp();
					// A DomainException keeps its own type code, while any other exception below
					// is reported only as UNKNOWN_ERROR with no text.
					baseResp.GlobalResult = CreateExceptionGlobalResult(domainEx);
					json = JsonConvert.SerializeObject(baseResp.ResponseToJsonConverter());
				}
				catch (Exception ex)
				{
					engineInstance.Logger.LogError(ex, string.Format(" >> RALROVO.Domain2 Server Exception, debugDiagnostic: {0}, start:{1}, duration:{2}", debugDiagnostic, start.ToString("hh:mm:ss.fff"), (DateTime.UtcNow - start).TotalMilliseconds));
					if (baseResp == null)
						baseResp = new TResp();
					baseResp.GlobalResult = new Shared.RemoteData.GlobalResult { Result = (uint)Shared.Exception.DomainExceptionType.UNKNOWN_ERROR };
					json = JsonConvert.SerializeObject(baseResp.ResponseToJsonConverter());
				}

				httpContext.Response.ContentType = Domain2ContentTypeMapper.GetDS2ResponseMessageFormat();
				// The stream is built over the byte array and starts at position 0, so the caller
				// can read it from the start without seeking.
				var resultContent = new MemoryStream(Encoding.UTF8.GetBytes(json));
                var handlerMilisec = (DateTime.UtcNow - start).TotalMilliseconds;
				// RateIt gets the method name, request and response sizes in kilobytes, a client
				// key of endpoint plus token, elapsed milliseconds and the concurrency count taken
				// at entry.
				engineInstance.RateIt(methodName, requestContentLength, ((double)resultContent.Length) / ((double)1024), GetClientKey(baseReq, baseResp, endpoint), handlerMilisec, concurrentRequests, debugDiagnostic, true);
				// baseReq is still null if the request creator threw, so the mark is then logged as
				// empty.
				if (engineInstance.IsTest_AdditionalLogging)
					engineInstance.Logger.LogInformation(" >> AdditionalLog: END ({0})", baseReq?.MarkToLog);

				return resultContent;
			}
			catch (Exception ex)
			{
				// The counter is still lowered and the outer timer stopped in finally before the
				// exception leaves.
				engineInstance.Logger.LogError(ex, " >> RALROVO.Domain2 Server Critical Exception (JsonResponseCreator: {0})", methodName);
				throw ex;
			}
			finally
			{
				Interlocked.Decrement(ref m_ConcurrentRequests);
				RALROVOPerfV2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Extension");
			}
		}

		/// <summary>
		/// METHOD: Создает ответ сервера на запрос из Json.
		/// </summary>
		public static async Task<Stream> JsonResponseCreator<TReq, TResp>(
			this Stream jsonRequest, DebugDiagnostic debugDiagnostic, Domain2ApiImpl engineInstance, HttpContext httpContext, string methodName, Func<TReq, Task<TResp>> baseRespCreator,
			Action<string> rawRequestGetter)
			where TReq : RequestMessageBase, new()
			where TResp : ResponseMessageBase, new()
		{
			try
			{
				// The lambda reads the whole body to a string, parses it as a JObject and converts
				// it to TReq. It passes the raw text to rawRequestGetter only after conversion
				// succeeds, so a malformed body never reaches it. Disposing the StreamReader also
				// closes the request stream.
				return await JsonResponseCreator(jsonRequest, debugDiagnostic, engineInstance, httpContext, methodName: methodName, requestCreator: (requestStream =>
				{
					string code;
					using (StreamReader reader = new StreamReader(requestStream))
					{
						code = reader.ReadToEnd();
					}

					// Text that is not valid JSON throws here, inside the inner try of the first
					// overload, and is answered as UNKNOWN_ERROR.
					var obj = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(code);
					var retVal = obj.JsonToRequestConverter<TReq>();

					rawRequestGetter(code);

					return retVal;
				}), baseRespCreator);
			}
			catch (Exception ex)
			{
				engineInstance.Logger.LogError(ex, " >> RALROVO.Domain2 Server Critical Exception (JsonResponseCreator: {0})", methodName);
				throw ex;
			}
		}


		#endregion



		#region domain2api: Extension Common calling

		/// <summary>
		/// resp starts as an empty TResp so every catch has an object to fill. The audit id is
		/// markToLog when isMarkToLog is set, otherwise the diagnostic id, or a random string if
		/// that is empty. Errors from auth or the handler are mapped into resp.GlobalResult and
		/// never thrown; only a failing finish audit message leaves as an exception.
		/// </summary>
		public static async Task<TResp> BaseResponseCreator<TReq, TResp>(this TReq req, ILogger logger,
			PermissionContext permCtx, DebugDiagnostic debugDiagnostic, Func<TReq, UserInfoBase, bool, AuditMessageCtx, Task<TResp>> respCreator,
			bool checkBaseInputs = true, bool doStartEndOperationAuditMessageLazily = false, bool auditStartEndOperation = false,
			bool isMarkToLog = false, string markToLog = null)
			where TReq : RequestMessageBase
			where TResp : ResponseMessageBase, new()
		{
			TResp resp = new TResp();
			UserInfoBase authUser = null;
			bool authUserChangeAfter1stLogin = false;
			DomainException exception = null;

			AuditMessageCtx auditMessageCtx = new AuditMessageCtx(req?.AppId, permCtx,
				isMarkToLog ? markToLog : string.IsNullOrEmpty(debugDiagnostic?.DebugDiagnosticId) ? CallIdentifier.GetInstance.GetRandomString() : debugDiagnostic?.DebugDiagnosticId, debugDiagnostic);

			logger.LogInformation("API Method START: {0} ({1})", typeof(TReq).ToString(), auditMessageCtx?.Id);
			try
			{
				if (isMarkToLog)
				{
					logger.LogTrace(" >> DEBUG Brc 0 ({0}) ({1})", markToLog, auditMessageCtx?.Id);
				}
				// When checkBaseInputs is false no authentication runs, and respCreator gets a
				// null user and false for the after-first-login flag.
				if (checkBaseInputs)
				{
					(authUser, _, authUserChangeAfter1stLogin) = await req.CheckBaseInputsGetAuthUserAsync(logger, permCtx, null, auditMessageCtx, true, isMarkToLog, markToLog);
				}
				auditMessageCtx.AuthUser = authUser;

				if (isMarkToLog)
				{
					logger.LogTrace(" >> DEBUG Brc 1 ({0}) ({1})", markToLog, auditMessageCtx?.Id);
				}
				// The start message is awaited before the handler runs;
				// doStartEndOperationAuditMessageLazily is passed through unchanged.
				if (auditStartEndOperation)
					await StoreRules.InsertAuditDataMessageAsync(new AuditMessage(auditMessageCtx) { Is_START_RECEIVE_REQUEST = true },
						transactionName: null, doItLazily: doStartEndOperationAuditMessageLazily, isMarkToLog: isMarkToLog, markToLog: markToLog);
				if (isMarkToLog)
				{
					logger.LogTrace(" >> DEBUG Brc 2 ({0}) ({1})", markToLog, auditMessageCtx?.Id);
				}
				// If this throws, resp keeps the empty TResp made above, not any partial result of
				// the handler.
				resp = await respCreator(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx); // WORK

				// A handler that leaves GlobalResult null is reported as success, code 0; the OK
				// log line in finally also reads resp.GlobalResult.Result.
				if (resp.GlobalResult == null)
					resp.GlobalResult = new Shared.RemoteData.GlobalResult { Result = 0 };
			}
			catch (AggregateException aggrEx)
			{
				// Only the first InnerException is examined; a DomainException inside keeps its
				// type code, and anything else becomes UNKNOWN_ERROR wrapping the whole
				// AggregateException.
				if (aggrEx.InnerException != null && aggrEx.InnerException is DomainException)
				{
					resp.GlobalResult = CreateExceptionGlobalResult((DomainException)aggrEx.InnerException);
					exception = (DomainException)aggrEx.InnerException;
				}
				else
				{
					resp.GlobalResult = new Shared.RemoteData.GlobalResult { Result = (uint)Shared.Exception.DomainExceptionType.UNKNOWN_ERROR };
					exception = new DomainException(DomainExceptionType.UNKNOWN_ERROR, aggrEx);
				}
			}
			catch (DomainException domainEx)
			{
				resp.GlobalResult = CreateExceptionGlobalResult(domainEx);
				exception = domainEx;
			}
			catch (Exception ex)
			{
				resp.GlobalResult = new Shared.RemoteData.GlobalResult { Result = (uint)Shared.Exception.DomainExceptionType.UNKNOWN_ERROR };
				exception = new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
			}
			finally
			{
				logger.LogInformation("API Method FINISH: {0} ({1})", typeof(TReq).ToString(), auditMessageCtx?.Id);

				DomainException flushException = null;
				if (exception != null)
				{
					// Critical trace types, and a null type, go to LogCritical with the first
					// Length/3+1 token characters, so a 30-character token shows 11. Other types
					// use LogError with Length/3, which is 10, and tokens of 3 or fewer characters
					// show only their first character.
					if ((exception?.TraceType ?? TraceEventType.Critical) == TraceEventType.Critical)
						logger.LogCritical(exception, " >> RALROVO.Domain2 Server Exception: ({0}, {1}, t={2}), debugDiagnostic: {3}", 
							auditMessageCtx?.Id, req?.GetType().Name, string.IsNullOrEmpty(req?.Token) ? null : req.Token.Substring(0, req.Token.Length / 3 + 1), debugDiagnostic);
					else
						logger.LogError(exception, " >> RALROVO.Domain2 Server Exception: ({0}, {1}, t={2}), debugDiagnostic: {3}", 
							auditMessageCtx?.Id, req?.GetType().Name, string.IsNullOrEmpty(req?.Token) ? null : ((req.Token.Length > 3) ? req.Token.Substring(0, req.Token.Length / 3) : req.Token?.Substring(0, 1)), debugDiagnostic);
					// The finish audit message records the actual exception, or an OK
					// DomainException on success, as its OperationResult.
					flushException = exception;
				}
				else
				{
					logger.LogInformation("OK({0}) ({1})", resp.GlobalResult.Result, auditMessageCtx?.Id);
					flushException = new DomainException(DomainExceptionType.OK);
				}

				// The finish message is waited on synchronously inside finally. If it fails, the
				// error is logged and rethrown, and resp is not returned.
				if (auditStartEndOperation)
					try
					{
						StoreRules.InsertAuditDataMessageAsync(
							new AuditMessage(auditMessageCtx) { Is_FINISH_SEND_RESPONSE = true, OperationResult = flushException },
							transactionName: null, doItLazily: doStartEndOperationAuditMessageLazily, isMarkToLog: isMarkToLog, markToLog: markToLog).Wait();
					}
					catch (Exception ex)
					{
						logger.LogCritical(ex, " >> RALROVO.Domain2 Server Critical Exception (BaseResponseCreator)({0})", auditMessageCtx?.Id);
						throw ex;
					}
			}

			return resp;
		}

		/// <summary>
		/// Only INPUT_ERROR sends the exception's full text to the client; every other type gets an
		/// empty ResultStr beside its numeric code.
		/// </summary>
		public static GlobalResult CreateExceptionGlobalResult(this DomainException ex)
		{
			var r = new GlobalResult();
			r.Result = ex.ExceptionTypeUint;
			if (ex.ExceptionType == DomainExceptionType.INPUT_ERROR)
				r.ResultStr = ex.ExceptionFullString;
			else
				r.ResultStr = string.Empty;

			return r;
		}

		/// <summary>
		/// Returns true when the value counts as an error, meaning it is null or its ToString is
		/// empty, which is the sense CheckInputValue expects of a predicate; "" gives true.
		/// </summary>
		public static bool CheckInputsNotNullOrEmtyPredicate<T>(T obj)
		{
			return (obj == null) || (string.IsNullOrEmpty(obj.ToString()));
		}

		/// <summary>
		/// Each enum key names a property read by reflection. A null or empty-text value throws
		/// INPUT_ERROR with the key name as message, and a key with no matching property throws
		/// UNKNOWN_ERROR. Checking stops at the first failing key.
		/// </summary>
		public static void CheckInputsToNullAnToStringEmpty<TModel, TModelKey>(this TModel model, params TModelKey[] keys)
		 where TModel: IKVData<TModelKey>
		where TModelKey : struct, IComparable, IConvertible, IFormattable
		{
			foreach (var key in keys)
			{

				var pi = model.GetType().GetProperty(key.ToString());
				if (pi != null)
					CheckInputValue(pi.GetValue(model), (key.ToString()), CheckInputsNotNullOrEmtyPredicate);
				else
					throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal server error: Key has not image in property: " + key.ToString());
			}
		}

		/// <summary>
		/// Same lookup as above, but only null is rejected; an empty string passes.
		/// </summary>
		public static void CheckInputsToNull<TModel, TModelKey>(this TModel model, params TModelKey[] keys)
			where TModel : IKVData<TModelKey>
		where TModelKey : struct, IComparable, IConvertible, IFormattable
		{
			foreach (var key in keys)
			{

				var pi = model.GetType().GetProperty(key.ToString());
				if (pi != null)
					CheckInputValue(pi.GetValue(model), (key.ToString()), null);
				else
					throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal server error: Key has not image in property: " + key.ToString());
			}
		}


		/// <summary>
		/// Without a predicate only null is an error; with one, a true result is an error.
		/// errMessage names the field, such as "appId", and becomes the INPUT_ERROR text.
		/// </summary>
		public static void CheckInputValue<T>(this T obj, string errMessage, Predicate<T> errorPredicate = null)
		{
			bool err = false;
			if (errorPredicate == null)
				err = obj == null;
			else
				err = errorPredicate(obj);

			if (err)
				throw new DomainException(DomainExceptionType.INPUT_ERROR, errMessage);
		}

		/// <summary>
		/// Обязательно сделать проверку ВНУТРИ основного метода Domain2-API:
		/// BaseResponseCreator((req, userInfo, changeAfter1stLogin) => {... }, ...);
		/// </summary>
		public static async Task<Tuple<UserInfoBase, AuthInfo, bool>> CheckBaseInputsGetAuthUserAsync(this RequestMessageBase req, ILogger logger, 
			PermissionContext permCtx, string transactionName, AuditMessageCtx auditMessageCtx, bool authWhenAuthInfoPresent = true, bool isMarkToLog = false, string markToLog = null)
		{
			// The random suffix gives each call its own timer name so concurrent calls do not
			// collide; the timer is stopped in finally.
			var tid = "__" + CallIdentifier.GetInstance.GetRandomString();

			RALROVOPerf.GetInstance.Start("CheckBaseInputsGetAuthUserAsync" + tid);
			try
			{
				// 1. Проверяем основные данные (req и token/authInfo)
				req.CheckInputValue("Missing inputs");
				if (isMarkToLog)
				{
					logger.LogTrace(" >> DEBUG Cbigaua 0 ({0}) ({1})", markToLog, auditMessageCtx?.Id);
				}

				// Checks that AppId is present and loads the application info; the returned value
				// is not kept here.
				await req.CheckGetAppInfoAsync(transactionName, auditMessageCtx);

				Tuple<UserInfoBase, AuthInfo, bool> result;

				// 2. Берем авторизационные данные в обоих видах 
				//    - как token
				//    - как authInfo
				if (!string.IsNullOrEmpty(req.Token))
				{
					req.Token.CheckInputValue("token", CheckInputsNotNullOrEmtyPredicate);
					if (isMarkToLog)
					{
						logger.LogTrace(" >> DEBUG Cbigaua 1 ({0}) ({1})", markToLog, auditMessageCtx?.Id);
					}

					// A failed token check is reported as TOKEN_EXPIRED whatever the cause, and no
					// AuthInfo is returned on this path.
					CheckTokenValidityResult authRes = await AuthProvider.GetInstance().CheckTokenValidityAsync(req.Token, auditMessageCtx); // AUTH -TOKEN
					if (!authRes.IsSuccess)
						throw new DomainException(DomainExceptionType.TOKEN_EXPIRED);

					// These contexts let a user who must change authentication after first login
					// through, passing the flag on; any other context throws
					// CHANGE_AFTER_1ST_LOGIN. The same list is repeated for the authInfo path
					// below and must match.
					if ((permCtx == PermissionContext.UPDATE_USER_PASSWORD) || (permCtx == PermissionContext.UPDATE_USER_INFO)
						|| (permCtx == PermissionContext.UPDATE_USER_PERM) ||
						(permCtx == PermissionContext.ChangePasswordAfter1stLogin) || (permCtx == PermissionContext.ViewOven)
						)
					{
						result = Tuple.Create(authRes.User, (AuthInfo)null, authRes.IsChangeAfter1stLogin);
					}
					else
					{
						if (authRes.IsChangeAfter1stLogin)
						{
							throw new DomainException(DomainExceptionType.CHANGE_AFTER_1ST_LOGIN, "User must change his authentication");
						}
						result = Tuple.Create(authRes.User, (AuthInfo)null, false); // Токен авторизован и с этим токеном все всегда хорошо!
					}
				}
				else
				{
					((object)req.GetAuthInfoRaw()).CheckInputValue("authInfo");
					if (isMarkToLog)
					{
						logger.LogTrace(" >> DEBUG Cbigaua 2 ({0}) ({1})", markToLog, auditMessageCtx?.Id);
					}

					// 3. Создаем и проверяем полученный ранее authInfo
					var authInfo = req.GetAuthInfo_CheckPermission(null, PermissionTypes.SCHEMA); // Только AuthInfo, get empty
					if (isMarkToLog)
					{
						logger.LogTrace(" >> DEBUG Cbigaua 3 ({0}) ({1})", markToLog, auditMessageCtx?.Id);
					}

					// 5. Заполняться должны ВСЕ два варианта !!
					authInfo.FillAuthDataFromKVData(req.GetAuthInfoRaw());
					// AuthData must be non-null, and Type must be non-null with non-empty text, or
					// INPUT_ERROR is thrown.
					authInfo.CheckInputsToNull(AuthInfo.AuthInfoKeys.AuthData);
					authInfo.CheckInputsToNullAnToStringEmpty(AuthInfo.AuthInfoKeys.Type);

					// With authWhenAuthInfoPresent false the credentials are only checked for
					// shape; the result has a null user and false flag, and the reload step below
					// is skipped.
					if (authWhenAuthInfoPresent)
					{
						if (isMarkToLog)
						{
							logger.LogTrace(" >> DEBUG Cbigaua 4 ({0}) ({1})", markToLog, auditMessageCtx?.Id);
						}
						// A failed authentication with authInfo throws USR_NO_RIGHT, unlike the
						// TOKEN_EXPIRED of the token path.
						InternalAuthOnceResult authRes = await AuthProvider.GetInstance().AuthenticateOnceAsync(authInfo, auditMessageCtx); // AUTH -AUTHINFO
						if (!authRes.IsSuccess)
							throw new DomainException(DomainExceptionType.USR_NO_RIGHT);

						if (authRes.IsChangeAfter1stLogin && (permCtx != PermissionContext.UPDATE_USER_PASSWORD
							&& permCtx != PermissionContext.UPDATE_USER_INFO && permCtx != PermissionContext.UPDATE_USER_PERM
							&& permCtx != PermissionContext.ChangePasswordAfter1stLogin && permCtx != PermissionContext.ViewOven))
						{
							throw new DomainException(DomainExceptionType.CHANGE_AFTER_1ST_LOGIN, "User must change his authentication");
						}

						result = Tuple.Create(authRes.User, authInfo, authRes.IsChangeAfter1stLogin);
					}
					else
					{
						result = Tuple.Create((UserInfoBase)null, authInfo, false); // Creadentials
					}
				}

				// A user missing domain, base data, detail or effective permissions is reloaded
				// from the store by Guid with all load flags set. The first returned user replaces
				// it, while AuthInfo and the flag are kept.
				if (result.Item1 != null)
				{
					if (result.Item1.DomainInfoRole.DomainInfo == null || result.Item1.UserInfoBaseData == null
						|| result.Item1.UserInfoDetail == null || result.Item1.PermissionInfo_Effective == null)
					{
						if (isMarkToLog)
						{
							logger.LogTrace(" >> DEBUG Cbigaua 5 ({0}) ({1})", markToLog, auditMessageCtx?.Id);
						}
						var users = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, result.Item1.Guid.Value, null, null, null, null,
							true, true, true, true, transactionName, auditMessageCtx, false);
						return new Tuple<UserInfoBase, AuthInfo, bool>(users[0], result.Item2, result.Item3);
					}
				}

				if (isMarkToLog)
				{
					logger.LogTrace(" >> DEBUG Cbigaua 6 ({0}) ({1})", markToLog, auditMessageCtx?.Id);
				}
				return result;
			}
			finally
			{
				RALROVOPerf.GetInstance.Stop("CheckBaseInputsGetAuthUserAsync" + tid);
			}
		}

		/// <summary>
		/// AuthData is applied whenever present. OldAuthData is applied when it is a non-null
		/// non-string, or a non-empty string, so an empty string counts as absent.
		/// </summary>
		public static void FillAuthDataFromKVData(this AuthInfo authInfo, List<KeyValuePair<string, object>> kvData)
		{
			var pass = kvData.GetFirstKeyValue(AuthInfo.AuthInfoKeys.AuthData.ToString());
			if (pass != null)
			{
				AuthProvider.GetInstance().FillAuthDataFromKVData(pass, authInfo);
			}

			var oldInfo = kvData.GetFirstKeyValue(AuthInfo.AuthInfoKeys.OldAuthData.ToString());
			if ((!(oldInfo is string) && oldInfo != null) || ((oldInfo is string) && (!string.IsNullOrEmpty(oldInfo.ToString()))))
			{
				AuthProvider.GetInstance().FillOldAuthDataFromKVData(oldInfo, authInfo);
			}
		}



		/// <summary>
		/// Values are matched by position: the i-th AuthData or OldAuthData value fills the i-th
		/// AuthInfo. With 3 AuthInfos and 2 AuthData values, the first two are filled and the third
		/// is left as is; extra values are ignored.
		/// </summary>
		public static void FillAuthDataFromKVData(this List<AuthInfo> authInfos, List<KeyValuePair<string, object>> kvData)
		{
			Action<List<object>, bool> fillAction = (o, b) =>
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

			var passGuid = kvData.GetKeyValues(AuthInfo.AuthInfoKeys.AuthData.ToString());
			fillAction(passGuid, false);

			var oldPassGuid = kvData.GetKeyValues(AuthInfo.AuthInfoKeys.OldAuthData.ToString());
			fillAction(oldPassGuid, true);
		}

		/// <summary>
		/// AppId is nullable here, so CheckInputValue treats a missing value as null and throws
		/// INPUT_ERROR "appId" before .Value is read.
		/// </summary>
		public static async Task<ApplicationInfo> CheckGetAppInfoAsync(this RequestMessageBase req, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			req.CheckInputValue("Missing inputs");
			req.AppId.CheckInputValue("appId");

			return await Store.Store.GetInstance().GetApplicationInfoAsync(req.AppId.Value, transactionName, auditMessageCtx);
		}


		/// <summary>
		/// Keys that do not parse as TEnum are skipped, and a null list gives an empty dictionary.
		/// Two keys parsing to the same member make Add throw, and a null value throws on ToString.
		/// </summary>
		public static Dictionary<TEnum, string> ConvertToModelDictionary<TEnum>(this List<KeyValuePair<string, object>> lst) where TEnum : struct, IComparable, IConvertible, IFormattable
		{
			Dictionary<TEnum, string> retVal = new Dictionary<TEnum, string>();
			TEnum resultAttr = default;
			if (lst != null)
			{
				foreach (var e in lst)
				{
					if (DataModelHelpers.TryParseEnum<TEnum>(e.Key, out resultAttr))
					{
						retVal.Add(resultAttr, e.Value.ToString());
					}
				}
			}

			return retVal;
		}
		/// <summary>
		/// Every key is kept; a duplicate key makes Add throw, and a null list gives an empty
		/// dictionary.
		/// </summary>
		public static Dictionary<string, string> ConvertToDictionary(this List<KeyValuePair<string, object>> lst)
		{
			Dictionary<string, string> retVal = new Dictionary<string, string>();
			if (lst != null)
			{
				foreach (var e in lst)
				{
					retVal.Add(e.Key, e.Value.ToString());
				}
			}

			return retVal;
		}

		/// <summary>
		/// The key is the endpoint followed by the request token, or by the response token of an
		/// AuthResponse when the request has none; endpoint E with token T gives "ET", and missing
		/// parts are empty.
		/// </summary>
		private static string GetClientKey(this RequestMessageBase baseReq, ResponseMessageBase baseResp, string endpoint)
		{
			string key = string.Empty;
			if (!string.IsNullOrEmpty(endpoint))
			{
				key = endpoint;
			}
			if (baseReq != null && !string.IsNullOrEmpty(baseReq.Token))
			{
				key += baseReq.Token;
			}
			else if (baseResp is AuthResponse)
			{
				key = key + (((AuthResponse)baseResp).Token ?? string.Empty);
			}

			return key;
		}
		#endregion

		/// <summary>
		/// Written from its callers (the role setting reads in Domain2ApiImpl.Permissions.cs): whether the
		/// asked domain is one the predicate accepts, or the asked role (a DomainInfoRoleKeys_Role value) is below the
		/// user's own role in its domain.
		/// </summary>
		public static bool AssertDomainExistsOrIsLessPrivilegedRole(this UserInfoBase user, uint role, Guid domain, Predicate<Guid> isDomainAccepted)
		{
			// With role 2 and the user's own role 5 this is true even if the predicate rejects the
			// domain; a user with no role depends only on the predicate.
			return isDomainAccepted(domain) || (user.DomainInfoRole?.Role != null && role < (uint)user.DomainInfoRole.Role.Value);
		}
		#region domain2api: EngineEx   STATIC CONVERTERS


		/// <summary>
		/// Delegates to the shared JSON-to-object converter, passing null as its second argument.
		/// </summary>
		public static TReq JsonToRequestConverter<TReq>(this JObject json) where TReq : RequestMessageBase, new()
		{
			return json.JsonToObjectConverter<TReq>(null);
		}

		/// <summary>
		/// Delegates to the shared object-to-JSON converter, passing null as its second argument;
		/// JsonResponseCreator serializes the JObject it returns.
		/// </summary>
		public static JObject ResponseToJsonConverter<TResp>(this TResp resp) where TResp : ResponseMessageBase
		{
			return resp.ObjectToJsonConverter<TResp>(null);
		}

		#endregion


	}
}
