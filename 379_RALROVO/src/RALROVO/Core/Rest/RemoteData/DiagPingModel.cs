/*
 * Defines the request and reply shapes for a plain ping and a diagnostic ping, plus
 * ResponseException, which carries a numeric and a textual error code. A diagnostic ping carries
 * optional credentials, a depth limit, a UTC deadline and the source-to-target pings already made.
 * Its reply reports readiness and nests one DiagPingOutputInfo per sub-service. ToGlobalResponse
 * walks an exception graph depth-first through BuildMessageTreeCore and takes the result code from
 * the first entry it records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace RALROVO.Core.Rest.RemoteData
{
	#region class DiagPingInputCred
	[Obsolete("Temporary class. Probably ServerCredentials class will be used.")]
	public class DiagPingInputCred
	{
		/// <summary>
		/// Serialized under the name n; because EmitDefaultValue is false, a null value is left out
		/// of the output.
		/// </summary>
		[DataMember(Name = "n", EmitDefaultValue = false)]
		public string Name { get; set; }

		[DataMember(Name = "p", EmitDefaultValue = false)]
		public string Password { get; set; }

		[DataMember(Name = "t", EmitDefaultValue = false)]
		public string Token { get; set; }
	}
	#endregion // class DiagPingInputCred

	#region class DiagPingInput
	public class DiagPingInput
	{
		public DiagPingInputCred Cred { get; set; }
		public int MaxDepth { get; set; }
		public DateTime TimeoutAfterUTC { get; set; }
		public DiagPingInputInternal InternalInfo { get; set; }
	}
	#endregion // class DiagPingInput

	#region class DiagPingOutput
	public class DiagPingOutput
	{
		public string Type { get; set; }

		public string Id { get; set; }
		public DateTime CurrentTimeUTC { get; set; }

		public bool IsReady { get; set; }
		public string Message { get; set; }

		// FOR ADMINISTRATOR:
		public DiagPingOutputForAdmin AdminInfo { get; set; }

		// Sub-services:
		public List<DiagPingOutputInfo> SubServices { get; set; }
	}
	#endregion // class DiagPingOutput

	#region class DiagPingOutputInfo
	/// <summary>
	/// Inherits SubServices, so each sub-service entry can hold sub-services of its own and the
	/// reply forms a tree.
	/// </summary>
	public class DiagPingOutputInfo : DiagPingOutput
	{
		public bool PingOk { get; set; }
		public TimeSpan DiagPingDuration { get; set; }

	}
	#endregion // class DiagPingOutputInfo

	#region class DiagPingInputInternal
	public class DiagPingInputInternal
	{
		public List<DiagPingInputSourceToTarget> CalledPings { get; set; }
	}
	#endregion // class DiagPingInputInternal

	#region class DiagPingInputSourceToTarget
	public class DiagPingInputSourceToTarget
	{
		public string SourceType { get; set; }
		public string SourceId { get; set; }
		public string TargetType { get; set; }
		public string TargetId { get; set; }
	}
	#endregion // class DiagPingInputSourceToTarget

	#region class DiagPingOutputForAdmin
	public class DiagPingOutputForAdmin
	{
		#region public Version
		public string Version { get; set; }
		#endregion // public Version

		#region public BuildTime
		public DateTime? BuildTime { get; set; }
		#endregion // public BuildTime

		#region public StartTime
		public DateTime? StartTime { get; set; }
		#endregion // public StartTime

		#region public RuntimeId
		public Guid? RuntimeId { get; set; }
		#endregion // public RuntimeId
	}
	#endregion // class DiagPingOutputForAdmin

	#region class PingInput
	public class PingInput
	{
		public bool ReadyCheck { get; set; }
	}
	#endregion // class PingInput

	#region class PingOutput
	public class PingOutput
	{
		public DateTime? CurrentTimeUTC { get; set; }
		public bool? IsReady { get; set; }
	}
	#endregion // class PingOutput

	public class ResponseException : Exception
	{
		public readonly int ErrorCode;
		public readonly string ErrorCodeText;

		/// <summary>
		/// Never returns normally; it always throws with the InputError code and its name as text.
		/// </summary>
		public static void ThrowInputError(string messageFormat, params object[] args)
		{
			throw new ResponseException((int)GlobalResultCode.InputError, GlobalResultCode.InputError.ToString(), messageFormat, args);
		}

		/// <summary>
		/// The format is applied only when args are given. ("Bad {0}", "x") gives Bad x, while a
		/// message with literal braces and no args is kept as it is and never reaches
		/// string.Format.
		/// </summary>
		public ResponseException(int errorCode, string errorCodeText, Exception innerException, string messageFormat, params object[] args)
			: base(args == null || args.Length == 0 ?
				messageFormat :
				string.Format(messageFormat, args),
				innerException)
		{
			ErrorCode = errorCode;
			ErrorCodeText = errorCodeText;
		}

		public ResponseException(string messageFormat, params object[] args)
			: this((int)GlobalResultCode.InternalError, GlobalResultCode.InternalError.ToString(), null, messageFormat, args)
		{ }

		public ResponseException(Exception innerException, string messageFormat, params object[] args)
			: this((int)GlobalResultCode.InternalError, GlobalResultCode.InternalError.ToString(), innerException, messageFormat, args)
		{ }

		public ResponseException(int errorCode, string errorCodeText, string messageFormat, params object[] args)
			: this(errorCode, errorCodeText, null, messageFormat, args)
		{ }

		private static void BuildMessageTreeCore(List<Tuple<ResponseException, string>> tree, int level, Exception exception)
		{
			// An AggregateException adds a MultipleErrors entry with empty text, then recurses
			// into every inner exception one level deeper. Returning here skips InnerException,
			// which is the first of InnerExceptions and would otherwise be visited twice.
			if (exception is AggregateException)
			{
				tree.Add(Tuple.Create<ResponseException, string>(new ResponseException((int)GlobalResultCode.MultipleErrors, GlobalResultCode.MultipleErrors.ToString(), null), string.Empty));

				foreach (var iex in ((AggregateException)exception).InnerExceptions)
					BuildMessageTreeCore(tree, level + 1, iex);

				return;
			}

			if (exception is ResponseException)
			{
				var sb = new System.Text.StringBuilder();

				var ex = exception as ResponseException;

				if (level > 0)
				{
					sb.Append(' ', 2 * level);
					sb.Append("- ");
				}
				sb.Append("[");
				sb.Append(ex.ErrorCodeText);
				sb.Append(" (");
				sb.Append(ex.ErrorCode);
				sb.Append(")]");

				// Flattens the message to one line by replacing each CRLF, CR or LF with "; ", so
				// lines a and b become a; b.
				var simpleMsg = ex.Message?.Trim()?.Replace("\r\n", "; ")?.Replace("\r", "; ")?.Replace("\n", "; ");
				if (!string.IsNullOrEmpty(simpleMsg))
				{
					sb.Append(" ");
					sb.Append(simpleMsg);
				}

				tree.Add(Tuple.Create(ex, simpleMsg));
			}
			else if (exception is OperationCanceledException)
			{
				// Cancellation, which includes TaskCanceledException, is recorded as a Timeout
				// entry. Other exception types add no entry, though their inner exceptions are
				// still searched.
				tree.Add(Tuple.Create<ResponseException, string>(new ResponseException((int)GlobalResultCode.Timeout, GlobalResultCode.Timeout.ToString(), null), string.Empty));
			}

			if (exception.InnerException != null)
				BuildMessageTreeCore(tree, level + 1, exception.InnerException);
		}

		public static GlobalResponse<TResp> ToGlobalResponse<TResp>(Exception ex)
		{
			if (ex == null)
				throw new ArgumentNullException("exception");

			var tree = new List<Tuple<ResponseException, string>>();

			BuildMessageTreeCore(tree, 0, ex);

			// The tree is empty when the chain holds no ResponseException, AggregateException or
			// cancellation, for example a lone InvalidOperationException.
			if (tree.Count == 0)
				return new GlobalResponse<TResp>(new Result(GlobalResultCode.InternalError, "Internal error."));

			var mainEx = tree[0].Item1;

			// Joins the entries one line each. An AggregateException of ResponseExceptions with
			// messages x and y gives code MultipleErrors and the text of an empty line, x and y,
			// separated by CRLF.
			string msg = string.Join("\r\n", tree.Select(line => line.Item2));

			return new GlobalResponse<TResp>(new Result(mainEx.ErrorCode, mainEx.ErrorCodeText, msg));
		}
	}
}
