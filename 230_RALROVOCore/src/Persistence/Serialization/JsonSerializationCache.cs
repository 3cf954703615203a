/*
 * Pools DataContractJsonSerializer instances per type, so they are reused instead of rebuilt on
 * every call.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;

namespace RALROVO.Core.Persistence.Serialization
{
    public class JsonSerializationCache
    {
        Dictionary<Type, Stack<DataContractJsonSerializer>> m_Cache;

        public JsonSerializationCache ()
        {
            m_Cache = new Dictionary<Type, Stack<DataContractJsonSerializer>> ();
        }

        /// <summary>
        /// Under the lock, a serializer is popped from the type's stack, or created if the stack is
        /// empty. The action runs outside the lock, and the finally returns the serializer to the
        /// stack even when the action throws. Each instance is thus used by one caller at a time,
        /// and a stack grows to the largest number of concurrent users of that type.
        /// </summary>
        private void DoAction<T> (Action<DataContractJsonSerializer> action)
        {
            Stack<DataContractJsonSerializer> stack = null;
            DataContractJsonSerializer found = null;
            var type = typeof(T);
            try
            {
                lock (m_Cache)
                {
                    if (!m_Cache.TryGetValue (type, out stack))
                    {
                        stack = new Stack<DataContractJsonSerializer> ();
                        m_Cache.Add (type, stack);
                    }

                    if (stack.Count > 0)
                        found = stack.Pop ();
                    else
                        found = new DataContractJsonSerializer (type);
                }

                action.Invoke (found);
            }
            finally
            {
                lock (m_Cache)
                {
                    if (stack != null && found != null)
                        stack.Push (found);
                }
            }
        }

        public T Deserialize<T> (Stream stream)
        {
            var result = default(T);
            // The result is captured by the lambda because DoAction returns nothing.
            DoAction<T> (serializer => {
                result = (T)serializer.ReadObject (stream);
            });
            return result;
        }

        public void Serialize<T> (Stream stream, T obj)
        {
            DoAction<T> (serializer => {
                serializer.WriteObject (stream, obj);
            });
        }
    }
}
