/*
 * Pools DataContractJsonSerializer instances per target type so they can be reused across calls
 * and threads. Each public method hands a read or write lambda to DoAction. DoAction borrows a
 * serializer under a lock, runs the lambda outside it, and returns the serializer in a finally
 * block. Deserialize2 and Serialize2 fall back to shared settings with a fixed date-time format
 * when the caller passes none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;

namespace RALROVO.Core.Persistence.Serialization
{
	public class JsonSerializationCache
	{
		Dictionary<Type,Stack<DataContractJsonSerializer>> m_Cache;
	    private DataContractJsonSerializerSettings m_Settings2;

	    public JsonSerializationCache()
		{
			m_Cache = new Dictionary<Type,Stack<DataContractJsonSerializer>>();

		    m_Settings2 = new DataContractJsonSerializerSettings
		    {
		        DateTimeFormat = new System.Runtime.Serialization.DateTimeFormat("yyyy-MM-ddTHH:mm:ssZ"),
		    };

		}

		/// <summary>
		/// Settings only matter when a new serializer has to be built, because the pool is keyed by
		/// type alone and a popped serializer keeps the settings it was created with.
		/// </summary>
		private void DoAction<T>(Action<DataContractJsonSerializer> action, DataContractJsonSerializerSettings settings=null)
		{
			Stack<DataContractJsonSerializer> idles = null;
			DataContractJsonSerializer serzr = null;
			var type = typeof(T);
			try
			{
				lock (m_Cache)
				{
					if (!m_Cache.TryGetValue(type, out idles))
					{
						idles = new Stack<DataContractJsonSerializer>();
						m_Cache.Add(type, idles);
					}
					if (idles.Count > 0)
					{
						serzr = idles.Pop();
					}
					else if (settings == null)
					{
						serzr = new DataContractJsonSerializer(type);
					}
					else
					{
						serzr = new DataContractJsonSerializer(type, settings);
					}
				}
				// This runs outside the lock so stream I/O doesn't block other callers; the popped
				// serializer is used by this call alone.
				action(serzr);
			}
			finally
			{
				lock (m_Cache)
				{
					// If building the serializer threw, serzr is null and nothing is pushed. An
					// exception from the action still returns the serializer to the pool.
					if (idles != null && serzr != null)
					{
						idles.Push(serzr);
					}
				}
			}
		}


		public T Deserialize<T>(Stream stream, DataContractJsonSerializerSettings settings = null)
		{
			T result = default(T);
			DoAction<T>(serializer => result = (T) serializer.ReadObject(stream), settings);
			return result;
		}

        public T Deserialize2<T>(Stream stream, DataContractJsonSerializerSettings settings = null)
        {
            T result = default(T);
            DoAction<T>(serializer => result = (T)serializer.ReadObject(stream), settings ?? m_Settings2);
            return result;
        }

        public void Serialize<T>(Stream stream, T obj, DataContractJsonSerializerSettings settings = null)
		{
			DoAction<T>(serializer => serializer.WriteObject(stream,obj), settings);
		}


        public void Serialize2<T>(Stream stream, T obj, DataContractJsonSerializerSettings settings = null)
        {
            DoAction<T>(serializer => serializer.WriteObject(stream, obj), settings ?? m_Settings2);
        }

	}
}
