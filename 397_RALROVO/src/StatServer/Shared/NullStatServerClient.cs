using System;

namespace RALROVO.StatServer.Shared
{
    //can be used in case, external client is unnecessary in service/debuggin/test case/

    internal class NullStatServerClient : IStatServerClient
    {
        public NullStatServerClient()
        {
        }

        public Exception SendMessage(Message message, string logDetails = null)
        {
            // Null means no error, the same success signal StatServerClient returns.
            return null;
        }
    }
}
