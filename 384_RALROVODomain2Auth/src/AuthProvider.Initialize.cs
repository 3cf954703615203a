/*
 * Sets the provider's fields from the host's option objects and then initialises the three auth
 * modules, registering each one under the auth type it reports. Errors in the configuration
 * surface as exceptions here, during start-up, rather than later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.Exception;
using DataModel = RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Auth
{
    /// <summary>
    /// The start 410's engine calls (Domain2ApiImpl), written from that caller and from the constructor,
    /// which reads the same settings from app.config for the WCF host: here they come from the host's options,
    /// and the auth modules of this generation (395, 338, 429) are initialised with theirs.
    /// </summary>
    public partial class AuthProvider
    {
        public void Initialize(AuthConfig authConfig, AuthModulesConfig authModulesConfig, CacheConfig cacheConfig, SmtpConfig smtpConfig, ILoggerFactory loggerFactory)
        {
            m_MaxValidTokensPerUser = authConfig.AuthMaxValidTokensPerUser;
            if (!string.IsNullOrEmpty(authConfig.AuthDefaultDomain))
            {
                // A string that is not a valid GUID throws FormatException. An empty setting
                // leaves m_DefaultDomain as it was.
                m_DefaultDomain = new Guid(authConfig.AuthDefaultDomain);
            }
            m_FindDefaultDomainByLogin = authConfig.AuthFindDefaultDomainByLogin;
            m_DefaultDomainBehaviour = m_FindDefaultDomainByLogin ? DefaultDomainBehaviour.FindDomainByAuthInfo : DefaultDomainBehaviour.UseDefaultDomainByConfig;

            m_ResetPwd_Subject = authConfig.AuthResetPwdSubject;
            // Any value other than exactly "html", including null, selects "txt".
            m_ResetPwd_ContentType = authConfig.AuthResetPwdContentType == "html" ? "html" : "txt";
            m_ResetPwd_Content = null;
            if (!string.IsNullOrEmpty(authConfig.AuthResetPwdContentFile))
            {
                // The path is resolved against the directory of the executing assembly; if the
                // file is missing, the content silently stays null.
                string fullPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), authConfig.AuthResetPwdContentFile);
                if (File.Exists(fullPath))
                {
                    m_ResetPwd_Content = File.ReadAllText(fullPath);
                    // The template must contain "{0}" or "{ResetCode}"; an empty file or one
                    // without either placeholder stops Initialize with a DomainException.
                    if (string.IsNullOrEmpty(m_ResetPwd_Content) || (!m_ResetPwd_Content.Contains("{0}") && !m_ResetPwd_Content.Contains("{ResetCode}")))
                    {
                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Cfg: Auth.ResetPwd.ContentFile is empty or hasn't '{0}' or '{ResetCode}' placeholder");
                    }
                }
            }
            m_ResetPwd_ResetLinkValidity = authConfig.AuthResetPwdResetLinkValidity;
            // A null prefix becomes an empty string, so later code can concatenate it without a
            // check.
            m_TokenPrefix = authConfig.AuthTokenPrefix ?? string.Empty;
            m_SmtpConfig = smtpConfig;

            m_AuthLibs = new SortedDictionary<Shared.DataModel.AuthInfo.AuthInfoKeys_Type, I_DS_API_InternalAuthModule>
                (new Helpers.ReverseComparer<Shared.DataModel.AuthInfo.AuthInfoKeys_Type>(Comparer<Shared.DataModel.AuthInfo.AuthInfoKeys_Type>.Default));
            foreach (var module in new[] { UsrPwd.ServiceAccount.AuthServiceAccount.GetInstance(), UsrPwd.Auth.GetInstance(), RfidSimple.AuthRfidSimple.GetInstance() })
            {
                module.Initialize(authModulesConfig, cacheConfig);
                // Each module is initialised before it is registered. Two modules reporting the
                // same auth type make Add throw ArgumentException.
                m_AuthLibs.Add(module.GetAuthType(), module);
            }
        }
    }
}
