/*
 * Defines the sending contract that returns any failure as an exception instead of throwing it.
 */
using System;

namespace RALROVO.StatServer.Shared
{
    public interface IStatServerClient
    {
        Exception SendMessage(Message message, string logDetails = null);
    }
}
