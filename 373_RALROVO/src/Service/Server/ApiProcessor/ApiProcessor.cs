/*
 * Provides a per-request base for API handlers. ProcessRequestAsync first calls Init, then runs
 * the subclass's ProcessInternalAsync. Init pulls the logger factory, statistics service and
 * application lifetime from the request's service provider, picks the cancellation token, and
 * creates a fresh item bag, duration tracker and request log scope. The logging helpers write
 * through that scope and do nothing when no logger factory was resolved. The error helpers wrap
 * result codes or validation problems in ResponseExceptionV3. Init overwrites every per-request
 * field, so one instance can serve only one request at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Logging;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.Core2.Rest.Validation;
using RALROVO.Service.Server.Exceptions;
using RALROVO.Service.Shared.General.Obsolete;
using RALROVO.StatServer.Shared;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace RALROVO.Service.Server.ApiProcessor
{
	/// <summary>
	/// The suffix is appended to the request path to form the log scope name; null adds nothing.
	/// </summary>
	public class ApiProcessOptions
	{
		public string ApiPathSuffixOrNull = null;
	}

	/// <summary>
	/// When Safe is true, work is cancelled by the client aborting the request; otherwise it is
	/// cancelled by application shutdown.
	/// </summary>
	public class ApiProcessorOptions
	{
		public bool Safe = false;
	}

	public abstract class ApiProcessorAbstract : IApiProcessor
	{
		protected Controller m_Controller;
		protected HttpContext m_HttpContext;
		protected IApplicationLifetime m_ApplicationLifetime;
		protected IStatisticsService m_StatisticsService;
		protected CancellationToken m_CancellationToken;
		protected ILoggerFactory m_LoggerFactory;
		protected ILogger m_Logger;
		protected LogScope m_LogScope;

		/// <summary>
		/// Created empty on every Init, so values stored by handlers live only for the current
		/// request.
		/// </summary>
		protected Dictionary<string, object> m_Items;

		protected string m_ApiMethodName;

		protected ApiProcessorOptions m_Options;
		protected Durations m_Durations;

		public HttpContext HttpContext
		{
			get { return m_HttpContext; }
		}

		public CancellationToken CancellationToken
		{
			get { return m_CancellationToken; }
		}

		public Dictionary<string, object> Items => m_Items;

		/// <summary>
		/// Options may be null, in which case Safe is treated as false.
		/// </summary>
		public ApiProcessorAbstract(ApiProcessorOptions options)
		{
			m_Options = options;
		}

		/// <summary>
		/// Init must run before ProcessInternalAsync, because the subclass relies on the context,
		/// logger, token and duration tracker that Init sets.
		/// </summary>
		public async Task ProcessRequestAsync(Controller controller, string apiMethodName, ApiProcessOptions options)
		{
			Init(controller, apiMethodName, options);
			await ProcessInternalAsync();
		}

		protected void Init(Controller controller, string apiMethodName, ApiProcessOptions options)
		{
			m_Controller = controller;
			m_ApiMethodName = apiMethodName;
			m_HttpContext = controller.HttpContext;
			m_LoggerFactory = m_HttpContext.RequestServices.GetService(typeof(ILoggerFactory)) as ILoggerFactory;
			m_StatisticsService = m_HttpContext.RequestServices.GetService(typeof(IStatisticsService)) as IStatisticsService;
			m_ApplicationLifetime = m_HttpContext.RequestServices.GetService(typeof(IApplicationLifetime)) as IApplicationLifetime;
			// The logger category is the API method name, so each method's entries can be filtered
			// separately.
			m_Logger = m_LoggerFactory?.CreateLogger(apiMethodName);
			// The first branch uses RequestAborted. Otherwise the token is ApplicationStopping,
			// and if no lifetime service was resolved it is a default token that is never
			// cancelled.
			m_CancellationToken = (m_Options?.Safe ?? false) ? m_HttpContext.RequestAborted : m_ApplicationLifetime?.ApplicationStopping ?? default(CancellationToken);
			m_Items = new Dictionary<string, object>();
			m_Durations = new Durations();

			// For example, a request path "/orders" with suffix "/export" gives the scope name
			// "/orders/export"; with null options or a null suffix it is just "/orders".
			m_LogScope = new RequestLogScope(m_HttpContext, m_HttpContext?.Request?.Path.Value + (options == null || options.ApiPathSuffixOrNull == null ? string.Empty : options?.ApiPathSuffixOrNull));
		}

		/// <summary>
		/// m_Durations is only created in Init, so calling this before ProcessRequestAsync throws a
		/// NullReferenceException.
		/// </summary>
		public void DurationInc(string actionTitle, long elapsedMilliseconds)
		{
			m_Durations.DurationInc(actionTitle, elapsedMilliseconds);
		}

		protected virtual async Task DurationRunAsync(string actionTitle, Func<Task> task)
		{
			await m_Durations.DurationRunAsync(actionTitle, task);
		}

		protected virtual void DurationRun(string actionTitle, Action action)
		{
			m_Durations.DurationRun(actionTitle, action);
		}

		protected virtual string GetDuration(string actionTitle)
		{
			return m_Durations.GetDuration(actionTitle);
		}

		/// <summary>
		/// The first call sets the header. Repeating the same value is a no-op, while a different
		/// value throws, so every part of one response must agree on a single content type.
		/// </summary>
		protected virtual void SetContentType(string contentType)
		{
			var headers = m_HttpContext.Response.Headers;
			if (!headers.ContainsKey("Content-Type"))
			{
				headers["Content-Type"] = contentType;
			}
			else
			{
				if ((string)(headers["Content-Type"]) != contentType)
				{
					throw CreateResponseException(
						V3BaseResultCode.AuthenticationFormatError,
						"Cannot combine responses with different content-type."
					);
				}
			}
		}

		public virtual void LogCritical(string message, params object[] args)
		{
			m_Logger?.ScopeLogCritical(m_LogScope, message, args);
		}

		public virtual void LogError(string message, params object[] args)
		{
			// Message-only errors are written at error level.
			m_Logger?.ScopeLogError(m_LogScope, (Exception)null, message, args);
		}

		public virtual void LogError(Exception ex, string message, params object[] args)
		{
			m_Logger?.ScopeLogError(m_LogScope, ex, message, args);
		}

		public virtual void LogWarning(string message, params object[] args)
		{
			m_Logger?.ScopeLogWarning(m_LogScope, message, args);
		}

		public virtual void LogInformation(string message, params object[] args)
		{
			m_Logger?.ScopeLogInformation(m_LogScope, message, args);
		}

		public virtual void LogDebug(string message, params object[] args)
		{
			m_Logger?.ScopeLogDebug(m_LogScope, message, args);
		}

		public virtual void LogTrace(string message, params object[] args)
		{
			m_Logger?.ScopeLogTrace(m_LogScope, message, args);
		}

		public virtual bool LogLevelEnabled(LogLevel logLevel)
		{
			// Returns false when no logger factory was resolved in Init.
			return m_Logger?.IsEnabled(logLevel) ?? false;
		}

		/// <summary>
		/// The result code is passed both as its integer value and as its enum name.
		/// </summary>
		public virtual Exception CreateResponseException(V3BaseResultCode resultCode, string responseMessage, params object[] messageArgs)
		{
			return new ResponseExceptionV3((int)resultCode, resultCode.ToString(), responseMessage, messageArgs);
		}

		public virtual Exception CreateResponseException(Exception ex, V3BaseResultCode resultCode, string responseMessage, params object[] messageArgs)
		{
			return new ResponseExceptionV3((int)resultCode, resultCode.ToString(), ex, responseMessage, messageArgs);
		}

		public virtual Exception CreateResponseValidationException(RalrovoValidationProblems problems)
		{
			return new ResponseExceptionV3(problems);
		}

		/// <summary>
		/// Returns null by default; subclasses override it to supply documentation for a language.
		/// </summary>
		protected virtual string GetDocumentation(string language)
		{
			return null;
		}

		/// <summary>
		/// The subclass's request handling runs here, after Init has prepared all per-request
		/// state.
		/// </summary>
		protected abstract Task<bool> ProcessInternalAsync();

	}
}
