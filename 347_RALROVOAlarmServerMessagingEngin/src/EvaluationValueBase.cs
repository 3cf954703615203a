/*
 * Holds a value plus named metadata, and lookups fall back to base values in list order. The value
 * is also stored under the "value" key. The typed subclass also stores it under its type name, so
 * GetMeta can find it by type.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace RALROVO.AlarmServer.Messaging.EngineV2
{
	public class EvaluationValueBase
	{
		public const string META_VALUE = "value";

		private object m_Value;
		public object Value { get { return m_Value; } set { m_Value = value; this[META_VALUE] = value; } }

		private Dictionary<string, object> m_ValueMetadata = new Dictionary<string, object>();
		public Dictionary<string, object> ValueMetadata { get { return m_ValueMetadata; } }

		/// <summary>
		/// Lookup order is the own value for META_VALUE, then own metadata, then the first base
		/// value that returns non-null, searched recursively; the result is null when none has the
		/// entry.
		/// </summary>
		public object this[string index]
		{
			get
			{
				if (index == META_VALUE)
				{
					return Value;
				}

				object value;

				if (!ValueMetadata.TryGetValue(index, out value))
				{
					foreach (var baseValue in BaseValues)
					{
						value = baseValue[index];

						if (value != null)
						{
							break;
						}
					}
				}

				return value;
			}

			set
			{
				ValueMetadata[index] = value;
			}
		}

		private IList<EvaluationValueBase> m_BaseValues = new List<EvaluationValueBase>();
		public IList<EvaluationValueBase> BaseValues { get { return m_BaseValues; } }

		public EvaluationValueBase()
		{}
	}

	public class EvaluationValue<T> : EvaluationValueBase
	{
		/// <summary>
		/// Example: for EvaluationValue&lt;int&gt;, setting 5 stores it as Value, under "value" and
		/// under "System.Int32".
		/// </summary>
		public new T Value { get { return (T)base.Value; } set { base.Value = value; this[typeof(T).ToString()] = value; } }

		/// <summary>
		/// Returns default(TT) when the entry is missing or of another type.
		/// </summary>
		public TT GetMeta<TT>(string name)
		{
			var proc = this[name];

			if (proc is TT)
			{
				return (TT)proc;
			}

			return default(TT);
		}

		public TT GetMeta<TT>()
		{
			var proc = this[typeof(TT).ToString()];

			if (proc is TT)
			{
				return (TT)proc;
			}

			return default(TT);
		}

		public EvaluationValue()
		{
			Value = default(T);
		}
	}
}
