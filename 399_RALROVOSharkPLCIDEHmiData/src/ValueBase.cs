/*
 * Holds an untyped value. GetValue returns it only if it already is a T, so a stored int asked for
 * as long yields the default.
 */
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SharkPLC.IDE.HmiData
{
	public class ValueBase
	{
		private object m_Value;

		internal object Value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}

		public T GetValue<T>(T defaultValue = default(T))
		{
			if (m_Value is T)
			{
				return (T)m_Value;
			}
			return defaultValue;
		}
	}
}
