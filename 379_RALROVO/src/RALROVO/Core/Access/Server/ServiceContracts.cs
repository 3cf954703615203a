using System;
using System.ServiceModel;
using System.Security.Authentication;

namespace RALROVO.Core.Access.Server
{
    /// <summary>
    /// Služba pro login. Vystavovaná jako činnost ServerModulebase služící pro autentikaci na serveru za účelem
    /// získání přístupové session a identifikátoru session.
    /// </summary>
    [System.Obsolete("Zacneme pouzivat pouze HTTP-SOAP (RPC) a HTTP-REST (prenosy dat)")]
    [ServiceContract(SessionMode = SessionMode.Required, Namespace = "http://dev.jalmedor.eu/persistent/remote")]
    public interface ILogin
    {
        /// <summary>
        /// Service login a heslo v textu
        /// </summary>
        /// <param name="name">user name</param>
        /// <param name="password">heslo cisty text</param>
        [OperationContract(IsInitiating = true)]
        [FaultContract(typeof(InvalidCredentialException))]
        void Login(string name, string password);
        
        /// <summary>
        /// Service logout
        /// </summary>
        [OperationContract(IsTerminating = true)]
        void Logout();
    }

    /// <summary>
    /// Kódování hesla
    /// </summary>
    public enum PasswordEncoding
    {
        /// <summary>
        /// Čistý text
        /// </summary>
        ClearText = 0,
        /// <summary>
        /// SHA1 hash
        /// </summary>
        SHA1 = 1,
    }
}
