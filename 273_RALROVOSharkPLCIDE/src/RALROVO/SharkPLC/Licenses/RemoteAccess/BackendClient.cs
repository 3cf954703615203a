using System;
using System.Threading.Tasks;

namespace RALROVO.SharkPLC.Licenses.RemoteAccess
{
    /// <summary>
    /// Stand-in for the licence server's client, written from its one caller (the IDE's licensing dialog
    /// 273). The licence server and its activation protocol are in no part, so this client always refuses: every
    /// activation answers "License cannot be activated." (the dialog's code 30) and no encoded licence.
    /// </summary>
    public class BackendClient : IDisposable
    {
        /// <param name="url">The licence's address on the licence server (not contacted).</param>
        /// <param name="timeout">Not used: nothing is sent.</param>
        public BackendClient(string url, TimeSpan timeout)
        {
        }

        public Task<ActivateLicenseOutputMessage> ActivateLicense(ActivateLicenseInputMessage message)
        {
            return Task.FromResult(new ActivateLicenseOutputMessage { Status = new ResponseStatus { Code = 30, Message = "License cannot be activated." } });
        }

        public void Dispose()
        {
        }
    }
}
