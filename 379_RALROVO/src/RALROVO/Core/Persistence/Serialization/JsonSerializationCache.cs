/*
 * Reuses DataContractJsonSerializer instances by keeping a stack of idle serializers for each
 * target type. DoAction pops one under a lock, or builds a new one when the stack is empty. It
 * then runs the caller's read or write outside the lock and pushes the serializer back in a
 * finally block. Concurrent calls for the same type therefore never share an instance, and each
 * stack grows to the largest number of calls that ran at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;

namespace RALROVO.Core.Persistence.Serialization
{
    public class JsonSerializationCache
    {
        private Dictionary<Type, Stack<DataContractJsonSerializer>> m_Cache;

        public JsonSerializationCache()
        {
            m_Cache = new Dictionary<Type, Stack<DataContractJsonSerializer>>();
        }

        private void DoAction<T>(Action<DataContractJsonSerializer> action)
        {
            Stack<DataContractJsonSerializer> serializers = null;
            DataContractJsonSerializer serializer = null;
            var type = typeof(T);
            try
            {
                lock (m_Cache)
                {
                    if (!m_Cache.TryGetValue(type, out serializers))
                    {
                        serializers = new Stack<DataContractJsonSerializer>();
                        m_Cache.Add(type, serializers);
                    }

                    if (serializers.Count > 0)
                    {
                        serializer = serializers.Pop();
                    }
                    else
                    {
                        // If construction throws, serializer stays null and the finally block
                        // pushes nothing.
                        serializer = new DataContractJsonSerializer(type);
                    }
                }

                action(serializer);
            }
            finally
            {
                lock (m_Cache)
                {
                    if (serializers != null && serializer != null)
                    {
                        serializers.Push(serializer);
                    }
                }
            }
        }

        public T Deserialize<T>(Stream stream)
        {
            T retVal = default(T);
            // ReadObject's result reaches the caller through the captured retVal, because the
            // lambda cannot return it directly.
            DoAction<T>((serializer) =>
            {
                retVal = (T)serializer.ReadObject(stream);
            });

            return retVal;
        }

        public void Serialize<T>(Stream stream, T obj)
        {
            DoAction<T>((serializer) =>
            {
                serializer.WriteObject(stream, obj);
            });
        }
    }
}
