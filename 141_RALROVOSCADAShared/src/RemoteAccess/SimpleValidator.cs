/*
 * Collects validation messages, creating the list only on the first Add, and joins them into one
 * text. Validate runs an ISimpleValidatable against a new collector, and Add returns the collector
 * so calls can be chained.
 */
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	public class SimpleValidator
	{
		private List<string> m_Messages;

		public bool AnyMessage
		{
			get
			{
				if (m_Messages != null)
				{
					return m_Messages.Count > 0;
				}
				return false;
			}
		}

		/// <summary>
		/// Messages are joined with CRLF in the order they were added; with none the result is
		/// null, not an empty string.
		/// </summary>
		public string BuildMessage()
		{
			if (!AnyMessage)
			{
				return null;
			}
			return string.Join("\r\n", m_Messages);
		}

		public SimpleValidator Add(string messageFormat, params object[] args)
		{
			if (m_Messages == null)
			{
				m_Messages = new List<string>();
			}
			// Each message goes through string.Format, so literal braces must be doubled;
			// Add("Count {0} too high", 5) stores "Count 5 too high".
			m_Messages.Add(string.Format(messageFormat, args));
			return this;
		}

		public static SimpleValidator Init(string firstMessageFormat, params object[] args)
		{
			return new SimpleValidator().Add(firstMessageFormat, args);
		}

		public static SimpleValidator Validate(string path, ISimpleValidatable data)
		{
			SimpleValidator simpleValidator = new SimpleValidator();
			data.SimpleValidate(path, simpleValidator);
			return simpleValidator;
		}
	}
}
