using RALROVO.Core.Extensibility;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Rest.RemoteData
{
    /// <summary>
    /// Universalni kody vysledku pro REST-like styl
    /// </summary>
    public enum GlobalResultCode
    {
        /// <summary>
        /// OK
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Chyba ve vstupnim pozadavku
        /// </summary>
        InputError = 1,
        /// <summary>
        /// Vnitřní chyba serveru
        /// </summary>
        InternalError = 2,
        /// <summary>
        /// Timeout -> Chyba komunikačního okruhu, nelze spojit s execution komponentou (ESGIO), atd.
        /// </summary>
        Timeout = 3,
        /// <summary>
        /// Aplikacni prava jsou nevhodne
        /// </summary>
        AppNoRight = 11,
        /// <summary>
        /// User right nedostatecne
        /// </summary>
        UsrNoRight = 12,
        /// <summary>
        /// Token expiroval
        /// </summary>
        TokenExpired = 13,
        /// <summary>
        /// Uzivatel je blokován.
        /// </summary>
        UsrBlocked = 14,
        /// <summary>
        /// Domain je blokovana.
        /// </summary>
        DomainBlocked = 15,
        /// <summary>
        /// Domain limity exceeded.
        /// </summary>
        DomainLimitsExceeded = 16,
        /// <summary>
        /// Nedostatečná práva přístupu k datům.
        /// </summary>
        UsrNoDataRight = 17,
        /// <summary>
        /// Částečná práva přístupu k datům.
        /// </summary>
        UsrPartDataRight = 18,
        /// <summary>
        /// Změna hesla po prvním loginu.
        /// </summary>
        ChangeAfter1stLogin = 19
    }

    /// <summary>
    /// Namespace konstanty
    /// </summary>
    public static class Contants
    {
        /// <summary>
        /// Konstanty
        /// </summary>
        public const string GlobalRequestResponseXmlNamespace = "http://dev.jalmedor.eu/core/globalRequestResponse";
    }
}
