using System;
using System.Security.Authentication;
using System.ServiceModel;

namespace RALROVO.Core.Access.Server
{
    /// <summary>
    /// WCF service for authentication.
    /// </summary>
    [Obsolete("Zacneme pouzivat pouze HTTP-SOAP (RPC) a HTTP-REST (prenosy dat)")]
    [ServiceContract(Namespace = "http://dev.jalmedor.eu/persistent/remote", SessionMode = SessionMode.Required)]
    public interface ILogin
    {
        /// <summary>
        /// Authenticates the user. If user is authenticated, a cookie is returned.
        /// </summary>
        /// <remarks>Do not use this method manually. It's called automatically by framework when you successfully log in to server with <see cref="RemoteServer"/>.</remarks>
        /// <param name="name">user's login name</param>
        /// <param name="password">user's password</param>
        /// <exception cref="RalrovoException">User name (<tt>name</tt>) is empty or contains invalid characters.</exception>        
        /// <exception cref="InvalidCredentialException">User name (<tt>name</tt>) or password (<tt>password</tt>) is invalid.</exception>
        [OperationContract(IsInitiating = true)]
        [FaultContract(typeof(InvalidCredentialException))]
        void Login(String name, String password);

        /// <summary>
        /// Ends the session.
        /// </summary>
        [OperationContract(IsTerminating = true)]
        void Logout();
    }

    /// <summary>
    /// Defines password encoding. Used for old login method.
    /// </summary>
    public enum PasswordEncoding
    {        
        /// <summary>
        /// Password is transfered as a clear text.
        /// </summary>
        ClearText,
        /// <summary>
        /// Password is transfered as a SHA1 encoded value.
        /// </summary>
        SHA1
    }
}
