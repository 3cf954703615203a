using System;

namespace RALROVO.SCADA.Shared.Authorization
{
    /// <summary>
    /// Constants used by clients in meaning of authentication, furthermore for setting proper cookie.
    /// </summary>
    public static class ClientAuthConst
    {
        /// <summary>
        /// Constant defining name for SCADA token cookie.
        /// </summary>
        public const string ScadaTokenCookieName = "ScadaToken";


        /// <summary>
        /// Constant defining name for SCADA token Http header.
        /// </summary>
        public const string ScadaTokenHeaderName = "Ralrovo-AuthToken";

        /// <summary>
        /// Constant defining name for obsolete SCADA token Http header - used 
        /// for backward compatibility in client/server communication.
        /// </summary>
        public const string ScadaTokenHeaderName_Obsolete = "RALROVO.ScadaToken";

        /// <summary>
        /// Constant defining name of SCADA token Uri param.
        /// </summary>
        public const string ScadaTokenUriParamName = "t";
    }
}
