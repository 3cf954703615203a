using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using RALROVO.DomainWrapper.Client;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Shared
{
    /// <summary>
    /// Funkce pracující s datovými záznamy metadat.
    /// </summary>
    public class UserMetadataUtils
    {
        /// <summary>
        /// Odstraní přihlašovací údaje uživatele SCADA z hodnot short_url uživatelských metadat. 
        /// </summary>
        /// <param name="medatada"></param>
        /// <param name="logger">Logger</param>
        public static void RemoveCredentialsFromValuesForShortUrlAccount(List<DomainWrapperClient.Metadata> medatada, ILogger logger)
        {
            // A null list is ignored, and each record's Value is replaced in place.
            if (medatada != null)
            {
                for (int i = 0; i < medatada.Count; ++i)
                {
                    string scadaDomainName;
                    string scadaUserName;
                    string scadaUserPassword;

                    // The extracted credentials are discarded here; only the cleaned value is
                    // kept.
                    medatada[i].Value = ExtractCredentialsFromValueForShortUrlAccount(medatada[i].Value, logger,
                        out scadaDomainName, out scadaUserName, out scadaUserPassword);
                }
            }
        }        

        /// <summary>
        /// Vrátí plnou hodnotu URL short_url, ze které se předtím odstranil ID domény(scadaDomain) a přihlašovací údaje uživatele SCADA (scadaUserName, scadaUserPass).
        /// </summary>
        /// <param name="fullShortUrlValue">Plná hodnota short_url.</param>
        /// <param name="logger">Logger</param>
        /// <param name="scadaDomain">Doména Admin Server</param>
        /// <param name="scadaUserName">Uživatelské jméno zaregistrovaného uživatele v SCADA Server.</param>
        /// <param name="scadaUserPass">Heslo uživatele v SCADA Server.</param>
        /// <returns>Plná hodnota URL short_url, ze které se předtím odstranil ID domény(scadaDomain)a přihlašovací údaje uživatele SCADA(scadaUserName, scadaUserPass).
        /// </returns>
        public static string ExtractCredentialsFromValueForShortUrlAccount(string fullShortUrlValue, ILogger logger, out string scadaDomain, out string scadaUserName, out string scadaUserPass)
        {
            // The out values are reset first, so they are null on every path that finds nothing,
            // including a null input.
            scadaDomain = null;
            scadaUserName = null;
            scadaUserPass = null;
            if (fullShortUrlValue == null)
                return null;

            try
            {
                NameValueCollection queryParams = HttpUtility.ParseQueryString(fullShortUrlValue);
                scadaDomain = queryParams["scadaDomain"];
                // An empty scadaDomain is normalised to null so callers can test for a domain with
                // a single null check.
                scadaDomain = String.IsNullOrEmpty(scadaDomain) ? null : scadaDomain;
                scadaUserName = queryParams["scadaUserName"];
                scadaUserPass = queryParams["scadaUserPass"];

                // When none of the three keys has a value, the input string is returned as it is,
                // without being rebuilt from the parsed collection.
                if (String.IsNullOrEmpty(scadaDomain) && String.IsNullOrEmpty(scadaUserName) && String.IsNullOrEmpty(scadaUserPass))
                {
                    return fullShortUrlValue; // beze zmleny 
                }

                queryParams.Remove("scadaDomain");
                queryParams.Remove("scadaUserName");
                queryParams.Remove("scadaUserPass");

                // ToString on the collection from ParseQueryString rebuilds the query in
                // URL-encoded form, so the remaining parameters come back re-encoded.
                string validShortUrlValue = queryParams.ToString();
                return validShortUrlValue;
            }
            catch (Exception e)
            {
                logger?.LogError(e, "Cannot remove credentials from short_url metadata record value.");

                // If parsing fails and any credential key name appears in the raw text, null is
                // returned rather than a value that might still hold credentials.
                if (fullShortUrlValue.Contains("scadaDomain") || fullShortUrlValue.Contains("scadaUserName") || fullShortUrlValue.Contains("scadaUserPass"))
                {
                    return null; // nelze zajistit, ze v hodnote nebudou prihlasovaci udaje uzivatele scada
                }
                else
                {
                    return fullShortUrlValue; // beze zmleny             
                }
            }
        }
    }
}
