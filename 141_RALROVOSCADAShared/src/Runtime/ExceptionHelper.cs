/*
 * Tells whether an exception means cancellation, either directly or as a direct inner exception of
 * an AggregateException.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.Runtime
{
	public static class ExceptionHelper
	{
		public static bool IsCanceledException(Exception ex)
		{
			if (!(ex is OperationCanceledException) && !(ex is TaskCanceledException))
			{
				if (ex is AggregateException)
				{
					// Only the first level is searched; a cancellation nested in an inner
					// AggregateException gives false.
					return (ex as AggregateException).InnerExceptions.Any((Exception e) => e is OperationCanceledException || e is TaskCanceledException);
				}
				return false;
			}
			return true;
		}
	}
}
