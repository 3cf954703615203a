/*
 * Defines an ApplicationException subtype for serialization errors, with the usual constructor
 * set.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.Core.Persistence.Serialization
{
	[Serializable()]
	public class RalrovoSerializationException : System.ApplicationException
	{
		public RalrovoSerializationException()
			: base()
		{
		}

		public RalrovoSerializationException(string message)
			: base(message)
		{
		}

		public RalrovoSerializationException(string message, System.Exception inner)
			: base(message, inner)
		{
		}

		/// <summary>
		/// This is the deserialization constructor that the [Serializable] pattern needs to rebuild
		/// the exception from SerializationInfo.
		/// </summary>
		protected RalrovoSerializationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
