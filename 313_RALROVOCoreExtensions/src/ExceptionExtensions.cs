/*
 * Extends exceptions with stack-trace preservation and extension, cancellation detection,
 * inner-exception search, message gathering and stack-line filtering. The two trace methods use a
 * nested class whose static constructor binds, through reflection and compiled expressions, to
 * non-public members of Exception and StackTrace. The first use of either method triggers that
 * binding, and a missing member makes it fail. The other methods walk the InnerException chain or
 * an AggregateException's inner list, recursively for messages and cancellation.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.Extensions
{
	#region StackBlower (with some little tweaks)

	public static class ExceptionExtensions
	{
		/// <summary>
		/// Preserving before the throw keeps the trace recorded at the original throw site; a plain
		/// throw ex would otherwise restart the trace here.
		/// </summary>
		public static void ThrowPreserved(this Exception ex)
		{
			PrecompiledFunctions.Exception_PreserveStackTrace.Invoke(ex);
			throw ex;
		}

		//
		// Enables pipeline style which can expand stack track
		//
		public static void ExpandStackTrace(this Exception ex, StackTrace toAppend = null)
		{
			// Skipping one frame leaves this method out, so the appended frames start at the
			// caller.
			toAppend = toAppend ?? new StackTrace(1);

			// preserve existing
			// Update: InternalPreserveStackTrace should only be invoked once
			//   https://stackoverflow.com/questions/56263676/can-internalpreservestacktrace-be-called-more-than-once
			PrecompiledFunctions.Exception_PreserveStackTrace.Invoke(ex);

			// get already prepared (by ex.PrepForRemoting()) stack trace as a string
			string stackTraceString = PrecompiledFunctions.Exception_GetRemoteStackTraceString.Invoke(ex);

			// append given stack to prepared one as it would be thrown
			if (toAppend.FrameCount > 0)
			{
				// The stored remote trace is followed by a line break and the caller's frames;
				// when there are no frames to append, the stored trace is left unchanged.
				string newTrace = stackTraceString + Environment.NewLine + PrecompiledFunctions.StackTrace_ToStringNormalTraceFormat.Invoke(toAppend);

				PrecompiledFunctions.Exception_SetRemoteStackTraceString.Invoke(ex, newTrace);
			}
		}

		/// <summary>
		/// Holds the four delegates, built on first access to any field; if a lookup throws
		/// EntryPointNotFoundException, callers see a TypeInitializationException, and every later
		/// access fails the same way.
		/// </summary>
		private static class PrecompiledFunctions
		{
			public static readonly Action<Exception> Exception_PreserveStackTrace;
			public static readonly Func<StackTrace, string> StackTrace_ToStringNormalTraceFormat;
			public static readonly Func<Exception, String> Exception_GetRemoteStackTraceString;
			public static readonly Action<Exception, String> Exception_SetRemoteStackTraceString;

			static PrecompiledFunctions()
			{
				var exceptionType = typeof(Exception);

				var preserveStackTraceMethodInfo = GetTypeMethodFactory(exceptionType, "InternalPreserveStackTrace");
				var parameter = Expression.Parameter(typeof(Exception), "exception");
				var body = Expression.Call(parameter, preserveStackTraceMethodInfo);
				Exception_PreserveStackTrace = Expression.Lambda<Action<Exception>>(body, parameter).Compile();

				// TraceFormat must be a non-public nested enum so the ToString overload that takes
				// it can be told apart from the other ToString overloads.
				var traceFormatType = GetTypeNestedTypeFactory(typeof(StackTrace), "TraceFormat", t => t.IsEnum);
				var stackTraceType = typeof(StackTrace);
				var toStringMethodInfo = GetTypeMethodFactory(stackTraceType, "ToString", m => {
					var parameters = m.GetParameters();
					return parameters.Length == 1 && parameters[0].ParameterType.Equals(traceFormatType);
				});
				var stackTraceParameter = Expression.Parameter(stackTraceType, "stackTrace");
				// Enum.GetValues returns members sorted by value, so index 0 is the smallest one.
				var traceFormatConstant = Expression.Constant(Enum.GetValues(traceFormatType).GetValue(0), traceFormatType); // .Normal
				var body2 = Expression.Call(stackTraceParameter, toStringMethodInfo, traceFormatConstant);
				StackTrace_ToStringNormalTraceFormat = Expression.Lambda<Func<StackTrace, string>>(body2, stackTraceParameter).Compile();

				var remoteStackTraceStringFieldInfo = GetTypeFieldFactory(typeof(Exception), "_remoteStackTraceString");

				//
				// Create getter
				//
				var exceptionParameter = Expression.Parameter(typeof(Exception), "exception");

				var getterTraceBody = Expression.Field(exceptionParameter, remoteStackTraceStringFieldInfo);
				Exception_GetRemoteStackTraceString = Expression.Lambda<Func<Exception, String>>(getterTraceBody, exceptionParameter).Compile();

				//
				// Create setter
				//
				var setterValueParameter = Expression.Parameter(typeof(String), "value");
				// The setter reuses exceptionParameter, and the lambda lists it before value to
				// match the Action<Exception, String> order.
				var setterTraceBody = Expression.Assign(Expression.Field(exceptionParameter, remoteStackTraceStringFieldInfo), setterValueParameter);

				Exception_SetRemoteStackTraceString = Expression.Lambda<Action<Exception, String>>(setterTraceBody, exceptionParameter, setterValueParameter).Compile();
			}
		}

		#endregion

		public static bool IsCanceledException(this Exception ex)
		{
			// An AggregateException counts when any inner exception counts, checked recursively; a
			// WebException counts only when its message contains the case-sensitive text "timed
			// out".
			if (ex is OperationCanceledException || ex is TaskCanceledException)
				return true;
			else if (ex is WebException && (ex.Message?.Contains("timed out") ?? false))
				return true;
			else if (ex is AggregateException)
				return (ex as AggregateException).InnerExceptions.Any(e => IsCanceledException(e));

			return false;
		}

		//
		// Search recursive down through InnerExceptions first occurence of ex by type
		//
		public static T FindExceptionByType<T>(this Exception ex) where T : Exception
		{
			// The walk tests ex itself first and then follows only InnerException, which for an
			// AggregateException is just its first inner exception.
			Exception _ex = ex;

			for (; _ex != null; _ex = _ex.InnerException)
				if (_ex is T)
					return _ex as T;

			return null;
		}

		//
		// Gather all messages recursive through inner exceptions
		//
		public static string GetMessages(this Exception ex, bool withExceptionTypes)
		{
			var s = new StringBuilder();
			AddMessages(s, 0, ex, withExceptionTypes);
			return s.ToString();
		}

		//
		// Helper function for above
		//
		private static void AddMessages(StringBuilder s, int level, Exception ex, bool withExceptionTypes)
		{
			if (ex == null) return;

			var aggregateEx = ex as AggregateException;
			// For a non-aggregate the null-conditional chain compares null with 1, which is false,
			// so it falls through.
			if (aggregateEx?.InnerExceptions?.Count == 1)
			{
				// distribute the single inner exception of an aggregate exception (folding)
				AddMessages(s, level, aggregateEx.InnerExceptions[0], withExceptionTypes);
				return;
			}

			// tree like presentation
			s.Append(' ', level * 2);

			if (withExceptionTypes)
				s.AppendFormat("{0}: ", ex.GetType().Name);

			// Messages are trimmed and given a final period, so with types off an exception
			// "Outer" wrapping one with "disk full" yields "Outer." and then "  disk full." on the
			// next line, each level indented two more spaces.
			if (string.IsNullOrWhiteSpace(ex.Message) == false)
			{
				var message = ex.Message.Trim();

				s.Append(message);
				if (!message.EndsWith("."))
					s.Append(".");
			}

			// recursive part
			if (ex is AggregateException)
				foreach (var x in (ex as AggregateException).InnerExceptions)
				{
					s.AppendLine();
					AddMessages(s, level + 1, x, withExceptionTypes);
				}
			else
			{
				// A line break is written before each recursive call, so the text ends with a
				// newline after the deepest message, and the final call with null adds nothing.
				s.AppendLine();
				AddMessages(s, level + 1, ex.InnerException, withExceptionTypes);
			}
		}

		public static String SelectLinesFromStackTrace(this Exception ex, Predicate<string> linePredicate, int maxLines)
		{
			List<string> matchingLines = null;

			// A null exception, an empty trace or a null predicate gives null rather than an empty
			// string.
			if (ex != null && !string.IsNullOrEmpty(ex.StackTrace) && linePredicate != null)
			{
				matchingLines = new List<string>();
				var stream = new StringReader(ex.StackTrace);
				// A maxLines of -1 means no limit, while 0 or any other negative value collects
				// nothing and returns null; reading stops once the limit is reached, so later
				// lines are never tested.
				while (stream.Peek() >= 0 && (matchingLines.Count < maxLines || maxLines == -1))
				{
					var currentLine = stream.ReadLine();
					if (linePredicate(currentLine))
						matchingLines.Add(currentLine);
				}
			}

			return (matchingLines?.Count ?? 0) == 0 ? null : string.Join(Environment.NewLine, matchingLines);
		}

		//
		// Take an RALROVO StackTrace for Exception
		//
		public static String SelectRALROVOLinesFromStackTrace(this Exception ex, int maxLines)
		{
			// string.Contains compares ordinally and case-sensitively, so only lines with exactly
			// "RALROVO." are kept.
			return ex.SelectLinesFromStackTrace(s => s.Contains("RALROVO."), maxLines);
		}

		//
		// UWP save only functions to access "private" members
		//

		private static FieldInfo GetTypeFieldFactory(Type type, string fieldName, Func<FieldInfo, bool> predicate = null, BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Instance)
		{
			// All three lookups default to non-public instance members and throw
			// EntryPointNotFoundException with the qualified name, using "()" after methods and
			// "+" before nested types.
			var f = predicate == null ? type.GetField(fieldName, bindingFlags) : type.GetFields(bindingFlags).FirstOrDefault(f2 => fieldName.Equals(f2.Name) && predicate(f2));

			return f ?? throw new EntryPointNotFoundException($"{type.FullName}.{fieldName}");
		}

		private static MethodInfo GetTypeMethodFactory(Type type, string methodName, Func<MethodInfo, bool> predicate = null, BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Instance)
		{
			// GetMethod by name alone throws AmbiguousMatchException when overloads share that
			// name, so a predicate switches to scanning GetMethods for the first match, as
			// StackTrace.ToString requires.
			var m = predicate == null ? type.GetMethod(methodName, bindingFlags) : type.GetMethods(bindingFlags).FirstOrDefault(m2 => methodName.Equals(m2.Name) && predicate(m2));

			return m ?? throw new EntryPointNotFoundException($"{type.FullName}.{methodName}()");
		}

		private static Type GetTypeNestedTypeFactory(Type type, string NestedTypeName, Func<Type, bool> predicate = null, BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Instance)
		{
			var t = predicate == null ? type.GetNestedType(NestedTypeName, bindingFlags) : type.GetNestedTypes(bindingFlags).FirstOrDefault(nt => NestedTypeName.Equals(nt.Name) && predicate(nt));

			return t ?? throw new EntryPointNotFoundException($"{type.FullName}+{NestedTypeName}");
		}
	}
}
