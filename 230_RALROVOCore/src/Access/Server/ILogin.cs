using System.Security.Authentication;
using System.ServiceModel;

namespace RALROVO.Core.Access.Server
{
  /// <summary>
  /// Autentifikacni rozhrani.
  /// </summary>
  [ServiceContract(SessionMode = SessionMode.Required, Namespace = "http://dev.jalmedor.eu/persistent/remote")]
  [System.Obsolete("Zacneme pouzivat pouze HTTP-SOAP (RPC) a HTTP-REST (prenosy dat)")]
  public interface ILogin
  {
    /// <summary>
    /// Přihlášení uživatele.
    /// </summary>
    /// <param name="name">
    /// Jméno uživatele.
    /// </param>
    /// <param name="password">
    /// Heslo uživatele.
    /// </param>
    [OperationContract(IsInitiating = true)]
    [FaultContract(typeof(InvalidCredentialException))]
    void Login(string name, string password);

    /// <summary>
    /// Odhášení uživatele.
    /// </summary>
    [OperationContract(IsTerminating = true)]
    void Logout();
  }
}
