using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;

namespace RALROVO.Domain2.Engine
{
    /// <summary>
    /// The first step of the two-step domain registration, written from its callers: the
    /// route (Domain2ApiImpl.DomainRoutes.cs, "/admin/json/set/registerDomain_phase1"), the second step
    /// (Domain2ApiImpl.DomainRegistrationAndSettings.cs: it reads the registration link by code, wants the domain in state
    /// REGISTRATION and its administrator named by the link's User, and activates both) and the
    /// engine's start-up (Domain2ApiImpl.ConstructionAndDevices.cs reads the mail template with a {RegistrationCode}
    /// placeholder). Nothing in the tree held a body for it (23.cs calls a RegisterDomain_phase1_Int
    /// no part declares).
    /// The domain and its one administrator are created as SetDomain creates them (Domain2ApiImpl.domain.cs),
    /// but both in state REGISTRATION; a registration link with a random code is stored and the code
    /// is mailed to the administrator (UserInfoDetail.Mail) over the configured SMTP server.
    /// Domain2StepsRegistration_MessageValidity is taken in seconds.
    /// </summary>
    public partial class Domain2ApiImpl : IDisposable
    {
        public async Task<RegisterDomain_phase1_Response> RegisterDomain_phase1_Async(RegisterDomain_phase1_Request phase1Request,
            DebugDiagnostic debugDiagnostic)
        {
            var permissionCtx = PermissionContext.RegisterDomain_phase1;

            return await EngineExtensions.BaseResponseCreator(phase1Request, Logger, permissionCtx, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    var permissionType = PermissionTypes.CREATE;
                    auditMessageCtx.PermType = permissionType;

                    EngineExtensions.CheckInputValue(req.GetDomainInfoRaw(), "domainInfo");
                    await req.CheckGetAppInfoAsync(null, auditMessageCtx);

                    var domainInfo = req.GetDomainInfo_CheckPermission(authUser, permissionType, permissionCtx);
                    if (domainInfo?.DomainInfoDetail == null)
                        throw new DomainException(DomainExceptionType.INPUT_ERROR, "DomainInfoDetail");
                    domainInfo.DomainInfoDetail.CheckInputsToNullAnToStringEmpty(DomainInfoDetail.DomainInfoDetailKeys.Name);

                    if (domainInfo.AdminInfo == null || domainInfo.AdminInfo.Count != 1)
                        throw new DomainException(DomainExceptionType.INPUT_ERROR, "Domain registration needs exactly one domain admin");
                    var admin = domainInfo.AdminInfo[0];
                    admin.CheckInputsToNull(UserInfoFull.UserInfoFullKeys.UserInfoBase);
                    if (admin.UserInfoBase.PermissionInfo_Diff != null && admin.UserInfoBase.PermissionInfo_Diff.Count > 0)
                        throw new DomainException(DomainExceptionType.INPUT_ERROR, "Can't set admins permissions here");
                    admin.UserInfoBase.CheckInputsToNull(UserInfoBase.UserInfoBaseKeys.DomainInfoRole, UserInfoBase.UserInfoBaseKeys.UserInfoBaseData);
                    admin.UserInfoBase.UserInfoBaseData.CheckInputsToNullAnToStringEmpty(UserInfoBaseData.UserInfoBaseDataKeys.Login);
                    if (admin.UserInfoBase.DomainInfoRole.Role != DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN)
                        throw new DomainException(DomainExceptionType.INPUT_ERROR, "UserRole has to be DOMAIN_ADMIN");
                    if (admin.UserInfoBase.UserInfoBaseData.IsTemporary == true)
                        throw new DomainException(DomainExceptionType.INPUT_ERROR, "User cann't be temporary");
                    var mail = admin.UserInfoBase.UserInfoDetail?.Mail;
                    if (string.IsNullOrEmpty(mail))
                        throw new DomainException(DomainExceptionType.INPUT_ERROR, "Domain admin hasn't mail");
                    if (domainInfo.AuthTypePolicyInfo != null && domainInfo.AuthTypePolicyInfo.Count > 0)
                        throw new DomainException(DomainExceptionType.INPUT_ERROR, "Can't update password policy here");
                    if (string.IsNullOrEmpty(req.MessageBody) && string.IsNullOrEmpty(m_Domain2StepsRegistration_MessageContent))
                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Cfg: Engine.Domain2StepsRegistration_MessageContentFile is empty or not found, see log when service started");

                    // The admin's login data, when sent, is parsed from the raw request (the admin's whole entry).
                    if (admin.AuthInfo != null && admin.AuthInfo.Count > 0)
                    {
                        var adminAuthInfo = req.GetDomainInfoRaw().GetFirstValueAsArrayOfKVP(DomainInfoFull.DomainInfoFullKeys.AdminInfo.ToString());
                        if (!(adminAuthInfo?.Length > 0))
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, "System couldn't parse adminsInfo");
                        EngineExtensions.FillAuthDataFromKVData(admin.AuthInfo, adminAuthInfo[0]);

                    }

                    var utcNow = DateTime.UtcNow;
                    var validTo = utcNow.AddSeconds(m_EngineConfig.Domain2StepsRegistration_MessageValidity > 0 ? m_EngineConfig.Domain2StepsRegistration_MessageValidity : 3600);
                    string code;
                    using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                    {
                        var bytes = new byte[24];
                        rng.GetBytes(bytes);
                        // URL-safe, so the code can travel in a link as it is
                        code = Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_');
                    }

                    var store = Store.Store.GetInstance();
                    var transactionName = "API_RegisterDomain_phase1_" + Guid.NewGuid();
                    store.StartTransaction(transactionName);
                    try
                    {
                        domainInfo.DomainInfoDetail.ValidFrom = utcNow;
                        domainInfo.DomainInfoDetail.State = DomainInfoDetail.DomainInfoDetailKeys_State.REGISTRATION;
                        // a registration never completed leaves a domain the store may remove
                        domainInfo.DomainInfoDetail.DeleteAfter = validTo;
                        var newDomainGuid = await store.InsertDomainAsync(domainInfo.DomainInfoDetail, transactionName, auditMessageCtx);
                        domainInfo.OwnerContext_Domain = newDomainGuid;
                        domainInfo.DomainInfoDetail.Guid = newDomainGuid;

                        admin.UserInfoBase.DomainInfoRole.DomainInfo = domainInfo.DomainInfoDetail;
                        admin.UserInfoBase.UserInfoBaseData.IsTemporary = false;
                        admin.UserInfoBase.UserInfoBaseData.State = UserInfoBaseData.UserInfoBaseDataKeys_State.REGISTRATION;
                        admin.UserInfoBase.UserInfoDetail.ValidFrom = utcNow;
                        admin.UserInfoBase.UserInfoDetail.Created = utcNow;
                        var adminGuid = await store.InsertUserAsync(admin.UserInfoBase, transactionName, auditMessageCtx);
                        admin.UserInfoBase.Guid = adminGuid;

                        // Login data may come now or in the second step (phase 2 accepts either).
                        if (admin.AuthInfo != null)
                            foreach (var authInfo in admin.AuthInfo)
                                await AuthProvider.GetInstance().CreateNewAuthAsync(authInfo, admin.UserInfoBase, transactionName, auditMessageCtx);

                        if (domainInfo.ContactInfo != null)
                            await UpdateContactAsync(domainInfo.ContactInfo, newDomainGuid, authUser, permissionType, permissionCtx, (uint)DB.OperType.CreateUpdate, transactionName, auditMessageCtx);
                        if (domainInfo.AddressInfo != null)
                            await UpdateAddressAsync(domainInfo.AddressInfo, newDomainGuid, authUser, permissionType, permissionCtx, (uint)DB.OperType.CreateUpdate, transactionName, auditMessageCtx);

                        await store.InsertRegistrationLinkAsync(new RegistrationLink
                        {
                            Code = code,
                            User = adminGuid,
                            Domain = newDomainGuid,
                            ValidTo = validTo,
                            Type = "RegisterDomain",
                        }, transactionName, auditMessageCtx);

                        // The mail goes last: a failure to send rolls the registration back.
                        SendRegistrationMail(mail, code, req);

                        store.CommitTransaction(transactionName);
                    }
                    catch
                    {
                        store.RollbackTransaction(transactionName);
                        throw;
                    }

                    return new RegisterDomain_phase1_Response { LinkValidTo = validTo };
                });
        }

        /// <summary>
        /// The request's own subject/body/type win over the configured ones, as for the password
        /// reset mail (AuthProvider.ResetPassword_Phase1GenerateMessage_Async). {RegistrationCode} is
        /// replaced by the code, or by UrlBase with registrationCode=code added when a UrlBase is
        /// sent; a "{0}" template goes through string.Format the same way.
        /// </summary>
        private void SendRegistrationMail(string mail, string code, RegisterDomain_phase1_Request req)
        {
            var template = string.IsNullOrEmpty(req.MessageBody) ? m_Domain2StepsRegistration_MessageContent : req.MessageBody;
            var value = code;
            if (!string.IsNullOrEmpty(req.UrlBase))
            {
                var uriBuilder = new UriBuilder(req.UrlBase);
                var query = System.Web.HttpUtility.ParseQueryString(uriBuilder.Query);
                query.Add("registrationCode", code);
                uriBuilder.Query = query.ToString();
                value = uriBuilder.ToString();
            }
            var content = template.Contains("{RegistrationCode}") ? template.Replace("{RegistrationCode}", value) : string.Format(template, value);
            var subject = string.IsNullOrEmpty(req.MessageSubject) ? m_EngineConfig.Domain2StepsRegistration_MessageSubject : req.MessageSubject;
            var type = string.IsNullOrEmpty(req.MessageBody) ? m_EngineConfig.Domain2StepsRegistration_MessageType : req.MessageType;

            using (var smtpClient = new SmtpClient())
            {
                smtpClient.Host = m_SmtpConfig.Host;
                smtpClient.Port = m_SmtpConfig.Port;
                smtpClient.UseDefaultCredentials = false;
                if ("ssl".Equals(m_SmtpConfig.SecureConnection, StringComparison.InvariantCultureIgnoreCase))
                    smtpClient.EnableSsl = true;
                if (!string.IsNullOrEmpty(m_SmtpConfig.Username))
                    smtpClient.Credentials = new NetworkCredential(m_SmtpConfig.Username, m_SmtpConfig.Password);
                using (var message = new MailMessage(m_SmtpConfig.Sender, mail, subject ?? string.Empty, content))
                {
                    message.IsBodyHtml = type == "html";
                    smtpClient.Send(message);
                }
            }
        }
    }
}
