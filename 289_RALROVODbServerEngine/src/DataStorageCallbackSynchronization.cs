/*
 * Bundles a callback with its state object and an absolute expiration time. DoCallback runs the
 * callback once per call and returns any exception it throws instead of letting it propagate; it
 * returns null on success. Id starts null and is a public field.
 */
using System;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.Engine
{
    internal struct DataStorageCallbackSynchronization
    {
        internal DataStorageCallbackSynchronization(ExtendedWaitCallback waitCallback, object state, DateTime expirationTime)
        {
            if (waitCallback == null) throw new ArgumentNullException("waitCallback");
            // The expiration is compared with DateTime.UtcNow, so it must be given in UTC and lie
            // in the future.
            if (expirationTime <= DateTime.UtcNow) throw new ArgumentException("bad ExpirationTime");
            Id = null;
            m_WaitCallback = waitCallback;
            m_State = state;
            m_ExpirationTime = expirationTime;
        }

        public String Id;

        object m_State;
        ExtendedWaitCallback m_WaitCallback;
        DateTime m_ExpirationTime;

        internal DateTime Expiration { get { return m_ExpirationTime; } }

        internal Exception DoCallback(Object result, Object parm1, Exception error)
        {
            try
            {
                m_WaitCallback(m_State, result, parm1, error);
            }
            catch (Exception e)
            {
                return e;
            }
            return null;
        }
    }
}
