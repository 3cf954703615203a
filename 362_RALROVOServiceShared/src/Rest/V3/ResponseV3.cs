/*
 * Generic V3 response holding a ResultV3 status, typed data, segmentation and data specification.
 * The parameterless constructor starts with an Ok result, while the result-taking constructors
 * store whatever is passed, null included. MoreDataAvailable is true when the segmentation has a
 * non-empty request state. The static CatchUnhandledException helpers turn exceptions into
 * InternalError responses that carry the exception message.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;

namespace RALROVO.Service.Shared.Rest.V3
{
	public class ResponseV3<T>
	{
		public ResponseV3()
		{
			Result = new ResultV3(V3BaseResultCode.Ok, "OK");
		}

		public ResultV3 Result { get; set; }

		public T Data { get; set; }

		public RequestResponseSegmentation Segmentation { get; set; }

		public ResponseDataSpecification DataSpecification { get; set; }

		public bool MoreDataAvailable {          
			get { return !String.IsNullOrEmpty(Segmentation?.RequestState); }
		}

		public bool NoDataChange
		{
			get
			{
				// A null Result gives a null code, which compares as false.
				return Result?.Code == (int)V3BaseResultCode.NoDataChange;
			}
		}

		/// <summary>
		/// This field is used only for internal purposes (duration measure).
		/// It's not serialized toW response, just llocally in memory in micro services and internal units
		/// </summary>
		public Object Trace { get; set; }

		public ResponseV3(ResultV3 result)
		{
			this.Result = result;
		}

		public ResponseV3(ResultV3 result, T data)
			: this(result)
		{
			this.Data = data;
		}

		public static ResponseV3<T> CatchUnhandledException(Func<ResponseV3<T>> action)
		{
			try
			{
				return action();
			}
			catch (Exception e)
			{
				return new ResponseV3<T>(new ResultV3(V3BaseResultCode.InternalError, e.Message));
			}
		}

		public static Task<ResponseV3<T>> CatchUnhandledException(Func<Task<ResponseV3<T>>> action)
		{
			try
			{
				// Only exceptions thrown while the task is being obtained are caught; a task that
				// faults later is returned unchanged.
				return action();
			}
			catch (Exception e)
			{
				return Task.FromResult(new ResponseV3<T>(new ResultV3(V3BaseResultCode.InternalError, e.Message)));
			}
		}
	}
}
