/*
 * Carries the result of a storage read, either the raw bytes in Data or the Exception that stopped
 * the read, with the other field left null.
 */
using System;
using System.ServiceModel;

namespace RALROVO.Core.Persistence.Storage
{
    public struct Content
    {
        public static readonly Content Empty;

        public Exception Exception;
        public byte[] Data;

        public Content(byte[] data)
        {
            Exception = null;
            Data = data;
        }

        public Content(Exception exc)
        {
            Exception = exc;
            Data = null;
        }
    }
}
