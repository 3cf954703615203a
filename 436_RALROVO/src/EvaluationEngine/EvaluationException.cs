/*
 * Exception type carrying only a message, derived from ApplicationException.
 */
using System;

namespace RALROVO.EvaluationEngine
{
	public class EvaluationException : ApplicationException
	{
		public EvaluationException(string message) : base(message)
		{
		}
	}

}//end namespace
