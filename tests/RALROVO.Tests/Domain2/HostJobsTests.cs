using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using RALROVO.Domain2.Auth.RfidSimple.Shared.DataModel;
using RALROVO.Domain2.Auth.UsrPwd.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.JalmeDor.Domain.Client;
using Xunit;
using Xunit.Abstractions;
using static RALROVO.Tests.Domain2.Domain2HostFixture;

namespace RALROVO.Tests.Domain2
{
    /// <summary>
    /// The jobs of the ASP.NET Core Domain2 server (406 on 410, 267, 366, 384, 395/338/349/429),
    /// started as its Program with the shipped schema, through its own client (259).
    /// </summary>
    [Collection("DomainClient")]
    public class HostJobsTests : IClassFixture<Domain2HostFixture>
    {
        readonly Domain2HostFixture mHost;
        readonly ITestOutputHelper mOut;

        public HostJobsTests(Domain2HostFixture host, ITestOutputHelper output)
        {
            mHost = host;
            mOut = output;
        }

        bool Skipped()
        {
            if (mHost.Available) return false;
            mOut.WriteLine("skipped: " + mHost.Unavailable);
            return true;
        }

        SetUserResponse NewUser(string token, Guid domain, string login, string password, DomainInfoRole.DomainInfoRoleKeys_Role role = DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD)
        {
            var req = new SetUserRequest { AppId = AppId, Token = token, OperType = 0, Domain = domain };
            req.SetUserInfo(new UserInfoFull
            {
                UserInfoBase = new UserInfoBase
                {
                    DomainInfoRole = new DomainInfoRole { Role = role },
                    UserInfoBaseData = new UserInfoBaseData { Login = login, Name = login, Description = login + " user" },
                    UserInfoDetail = new UserInfoDetail { Mail = login + "@test.invalid" },
                },
                AuthInfo = new List<AuthInfo> { new AuthInfo { Type = AuthInfo.AuthInfoKeys_Type.USR_PWD, AuthData = new AuthData { Login = login, Password = password } } },
            });
            return mHost.Client.SetUserAsync(req).Result;
        }

        UserInfoBase User(string token, Guid domain, string login)
        {
            return mHost.Client.GetUserBaseInfoAsync(new GetUserBaseInfoRequest { AppId = AppId, Token = token, Domain = domain }).Result
                .GetUserInfo().Single(u => u.UserInfoBaseData.Login == login);
        }

        [Fact]
        public void Job1_TheHostSignsInTheSeededAdminAndRefusesAWrongPassword()
        {
            if (Skipped()) return;
            mHost.Check(() =>
            {
                var c = mHost.Client;
                var auth = mHost.SignIn("admin", "admin", "system");
                Assert.Equal((uint)DomainExceptionType.OK, Result(auth));
                Assert.False(string.IsNullOrEmpty(auth.Token));
                Assert.Equal("admin", auth.Login);
                Assert.Equal(SystemDomain, auth.Domain);

                Assert.True(c.PingAsync(new PingRequest { AppId = AppId, Token = auth.Token }).Result.IsOk);
                var info = c.GetTokenInfoAsync(new GetTokenInfoRequest { AppId = AppId, Token = auth.Token, ForeignToken = auth.Token }).Result;
                Assert.Equal((uint)DomainExceptionType.OK, Result(info));
                Assert.Equal("admin", info.GetUserBaseInfo().UserInfoBaseData.Login);
                // The last login read back is the sign-in time, not the store write's due time
                var me = c.GetUserFullInfoAsync(new GetUserFullInfoRequest { AppId = AppId, Token = auth.Token, Domain = SystemDomain, Guid = info.GetUserBaseInfo().Guid, IncludingAuthInfo = true }).Result;
                Assert.True(Assert.Single(me.GetUserInfoFull()).AuthInfo.Single(a => a.Type == AuthInfo.AuthInfoKeys_Type.USR_PWD).LastLogin <= DateTime.UtcNow);
                Assert.Contains(auth.Token, Query("select Token from t_token"));

                Assert.Equal((uint)DomainExceptionType.OK, Result(c.LogoutAsync(new LogoutRequest { AppId = AppId, Token = auth.Token }).Result));
                Assert.NotEqual((uint)DomainExceptionType.OK, Result(c.GetTokenInfoAsync(new GetTokenInfoRequest { AppId = AppId, Token = auth.Token, ForeignToken = auth.Token }).Result));

                var wrong = mHost.SignIn("admin", "not-the-password", "system");
                Assert.NotEqual((uint)DomainExceptionType.OK, Result(wrong));
                Assert.Null(wrong.Token);
            });
        }

        [Fact]
        public void Job2_DomainsUsersAndGroupsAreMadeReadChangedAndDeletedInMariaDb()
        {
            if (Skipped()) return;
            mHost.Check(() =>
            {
                var c = mHost.Client;
                var t = mHost.Token("admin", "admin", "system");

                // a domain with its administrator
                var sd = new SetDomainRequest { AppId = AppId, Token = t, OperType = 0 };
                sd.SetDomainInfo(new DomainInfoFull
                {
                    DomainInfoDetail = new DomainInfoDetail { Name = "Acme", DomainName = "acme" },
                    AdminInfo = new List<UserInfoFull> { new UserInfoFull {
                        UserInfoBase = new UserInfoBase { DomainInfoRole = new DomainInfoRole { Role = DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN },
                            UserInfoBaseData = new UserInfoBaseData { Login = "boss", Name = "Boss" }, UserInfoDetail = new UserInfoDetail { Mail = "boss@acme.invalid" } },
                        AuthInfo = new List<AuthInfo> { new AuthInfo { Type = AuthInfo.AuthInfoKeys_Type.USR_PWD, AuthData = new AuthData { Login = "boss", Password = "boss-pw1" } } } } },
                });
                Assert.Equal((uint)DomainExceptionType.OK, Result(c.SetDomainAsync(sd).Result));
                var found = c.GetDomainInfoAsync(new GetDomainInfoRequest { AppId = AppId, Token = t, Filter = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("DomainInfoDetail.DomainName", "acme") } }).Result.GetDomainInfo();
                var dom = Assert.Single(found).DomainInfoDetail.Guid.Value;
                Assert.Equal(new[] { "Acme" }, Query("select Name from t_domain where DomainName = @n", Arg("@n", "acme")));
                mHost.Token("boss", "boss-pw1", "acme");

                var su = new SetDomainRequest { AppId = AppId, Token = t, OperType = 1, Guid = dom };
                su.SetDomainInfo(new DomainInfoFull { DomainInfoDetail = new DomainInfoDetail { Guid = dom, Name = "Acme Ltd" } });
                Assert.Equal((uint)DomainExceptionType.OK, Result(c.SetDomainAsync(su).Result));
                Assert.Equal(new[] { "Acme Ltd" }, Query("select Name from t_domain where DomainName = @n", Arg("@n", "acme")));

                // a user
                Assert.Equal((uint)DomainExceptionType.OK, Result(NewUser(t, dom, "jan", "jan-pw1")));
                var jan = User(t, dom, "jan");
                Assert.Equal(new[] { "jan" }, Query("select Login from t_user where Guid = @g", Arg("@g", jan.Guid.Value.ToByteArray())));
                mHost.Token("jan", "jan-pw1", "acme");
                var uu = new SetUserRequest { AppId = AppId, Token = t, OperType = 1, Domain = dom, Guid = jan.Guid };
                uu.SetUserInfo(new UserInfoFull { UserInfoBase = new UserInfoBase { Guid = jan.Guid, UserInfoBaseData = new UserInfoBaseData { Guid = jan.Guid, Name = "Jan Novak" } } });
                Assert.Equal((uint)DomainExceptionType.OK, Result(c.SetUserAsync(uu).Result));
                Assert.Equal(new[] { "Jan Novak" }, Query("select Name from t_user where Guid = @g", Arg("@g", jan.Guid.Value.ToByteArray())));

                // a group
                var gid = Guid.NewGuid();
                var sg = new SetGroupRequest { AppId = AppId, Token = t, OperType = 0, Domain = dom };
                sg.SetGroupInfo(new GroupInfo { Guid = gid, DomainInfoRole = new DomainInfoRole { Role = DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD }, GroupDetail = new GroupDetail { Guid = gid, Name = "Operators" } });
                Assert.Equal((uint)DomainExceptionType.OK, Result(c.SetGroupAsync(sg).Result));
                var grp = Assert.Single(c.GetGroupInfoAsync(new GetGroupInfoRequest { AppId = AppId, Token = t, Domain = dom }).Result.GetGroupInfo());
                Assert.Equal("Operators", grp.GroupDetail.Name);
                var beforeUpdate = DateTime.UtcNow;
                var ug = new SetGroupRequest { AppId = AppId, Token = t, OperType = 1, Domain = dom, Guid = grp.Guid };
                ug.SetGroupInfo(new GroupInfo { Guid = grp.Guid, GroupDetail = new GroupDetail { Guid = grp.Guid, Name = "PlantOperators" } });
                Assert.Equal((uint)DomainExceptionType.OK, Result(c.SetGroupAsync(ug).Result));
                // The change is recorded under the group's own id
                Assert.True(c.GetIsChangeAsync(new GetIsChangeRequest { AppId = AppId, Token = t, From = beforeUpdate, DomainId = dom, GroupId = grp.Guid }).Result.IsChange);
                Assert.Equal(new[] { "PlantOperators" }, Query("select Name from t_group where Guid = @g", Arg("@g", grp.Guid.Value.ToByteArray())));

                // and away again
                Assert.Equal((uint)DomainExceptionType.OK, Result(c.DeleteGroupAsync(new DeleteGroupRequest { AppId = AppId, Token = t, Domain = dom, Guid = grp.Guid.Value }).Result));
                Assert.Empty(Query("select Name from t_group where Guid = @g and State <> @deleted", Arg("@g", grp.Guid.Value.ToByteArray()), Arg("@deleted", 2)));
                Assert.Equal((uint)DomainExceptionType.OK, Result(c.DeleteUserAsync(new DeleteUserRequest { AppId = AppId, Token = t, Domain = dom, Guid = jan.Guid.Value }).Result));
                Assert.Empty(Query("select Login from t_user where Guid = @g and State <> @deleted", Arg("@g", jan.Guid.Value.ToByteArray()), Arg("@deleted", 2)));
                Assert.Equal((uint)DomainExceptionType.OK, Result(c.DeleteDomainAsync(new DeleteDomainRequest { AppId = AppId, Token = t, Guid = dom }).Result));
                // the domain waits for the store's clean-up (PreparedToDelete, DeleteAfter set)
                Assert.Equal(new[] { ((int)DomainInfoDetail.DomainInfoDetailKeys_State.PreparedToDelete).ToString() }, Query("select State from t_domain where DomainName = @n", Arg("@n", "acme")));
            });
        }

        [Fact]
        public void Job3_APermissionGrantedLetsTheUserActAndRevokedRefusesHim()
        {
            if (Skipped()) return;
            mHost.Check(() =>
            {
                var c = mHost.Client;
                var t = mHost.Token("admin", "admin", "system");
                Assert.Equal((uint)DomainExceptionType.OK, Result(NewUser(t, SystemDomain, "eva", "eva-pw1")));
                var eva = User(t, SystemDomain, "eva");
                var createUser = AllPermissionDataBase.GetPermissionDatabase().Single(p => p.Key == PermissionDataKeys.PermissionKeys.Domain_CreateUser).Guid;

                // a standard user may not make users
                Assert.Equal((uint)DomainExceptionType.USR_NO_DATA_RIGHT, Result(NewUser(mHost.Token("eva", "eva-pw1", "system"), SystemDomain, "evas1", "evas-pw1")));

                Assert.Equal((uint)DomainExceptionType.OK, Result(c.AddUserPermissionAsync(new AddUserPermissionRequest { AppId = AppId, Token = t, User = eva.Guid.Value, Domain = SystemDomain, Permissions = new[] { createUser } }).Result));
                var held = c.GetUserBaseInfoAsync(new GetUserBaseInfoRequest { AppId = AppId, Token = t, Guid = eva.Guid, IncludingPermissionInfo = true }).Result.GetUserInfo().Single();
                Assert.Contains(held.PermissionInfo_Effective, p => p.Guid == createUser);
                Assert.Equal(1, Query("select count(*) from t_user_permissions_diff where User = @u and Permission = @p",
                    Arg("@u", eva.Guid.Value.ToByteArray()), Arg("@p", createUser.ToByteArray())).Select(int.Parse).Single());
                Assert.Equal((uint)DomainExceptionType.OK, Result(NewUser(mHost.Token("eva", "eva-pw1", "system"), SystemDomain, "evas2", "evas-pw2")));

                Assert.Equal((uint)DomainExceptionType.OK, Result(c.RemoveUserPermissionAsync(new RemoveUserPermissionRequest { AppId = AppId, Token = t, User = eva.Guid.Value, Domain = SystemDomain, Permissions = new[] { createUser } }).Result));
                Assert.Equal((uint)DomainExceptionType.USR_NO_DATA_RIGHT, Result(NewUser(mHost.Token("eva", "eva-pw1", "system"), SystemDomain, "evas3", "evas-pw3")));
            });
        }

        [Fact]
        public void Job4_RegistrationAndPasswordResetCodesComeByMailAndCompleteTheStep()
        {
            if (Skipped()) return;
            mHost.Check(() =>
            {
                var c = mHost.Client;
                var t = mHost.Token("admin", "admin", "system");

                var r1 = new RegisterDomain_phase1_Request { AppId = AppId, Token = t };
                r1.SetDomainInfo(new DomainInfoFull
                {
                    DomainInfoDetail = new DomainInfoDetail { Name = "Beta", DomainName = "beta" },
                    AdminInfo = new List<UserInfoFull> { new UserInfoFull {
                        UserInfoBase = new UserInfoBase { DomainInfoRole = new DomainInfoRole { Role = DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN },
                            UserInfoBaseData = new UserInfoBaseData { Login = "chief", Name = "Chief" }, UserInfoDetail = new UserInfoDetail { Mail = "chief@beta.invalid" } } } },
                });
                var p1 = c.RegisterDomain_phase1_Async(r1).Result;
                Assert.Equal((uint)DomainExceptionType.OK, Result(p1));
                Assert.True(p1.LinkValidTo > DateTime.UtcNow);
                Assert.Equal(new[] { "3" }, Query("select State from t_domain where DomainName = @n", Arg("@n", "beta"))); // REGISTRATION
                var mail = mHost.Smtp.WaitFor("chief@beta.invalid");
                var code = Regex.Match(mail, @"registration code: (\S+)").Groups[1].Value;
                Assert.NotEmpty(code);

                var r2 = new RegisterDomain_phase2_Request { AppId = AppId, Token = t, Code = code };
                r2.SetDomainAdminNewAuthInfo(new AuthInfo { Type = AuthInfo.AuthInfoKeys_Type.USR_PWD, AuthData = new AuthData { Login = "chief", Password = "chief-pw1" } });
                Assert.Equal((uint)DomainExceptionType.OK, Result(c.RegisterDomain_phase2_Async(r2).Result));
                Assert.Equal(new[] { "0" }, Query("select State from t_domain where DomainName = @n", Arg("@n", "beta"))); // OPENED
                mHost.Token("chief", "chief-pw1", "beta");
                // the code is spent
                Assert.NotEqual((uint)DomainExceptionType.OK, Result(c.RegisterDomain_phase2_Async(r2).Result));

                Assert.Equal((uint)DomainExceptionType.OK, Result(c.ResetPassword_phase1_Async(new ResetPassword_phase1_Request { AppId = AppId, Token = t, Login = "chief", FullyQualifiedName = "chief@beta", UrlBase = "http://127.0.0.1/reset" }).Result));
                var resetMail = mHost.Smtp.WaitFor("resetCode=");
                var resetCode = Uri.UnescapeDataString(Regex.Match(resetMail, @"resetCode=([^\s&]+)").Groups[1].Value);
                var p2 = new ResetPassword_phase2_Request { AppId = AppId, Token = t, Code = resetCode };
                p2.SetUserNewAuthInfo(new AuthInfo { Type = AuthInfo.AuthInfoKeys_Type.USR_PWD, AuthData = new AuthData { Password = "chief-pw2" } });
                Assert.Equal((uint)DomainExceptionType.OK, Result(c.ResetPassword_phase2_Async(p2).Result));
                mHost.Token("chief", "chief-pw2", "beta");
                Assert.NotEqual((uint)DomainExceptionType.OK, Result(mHost.SignIn("chief", "chief-pw1", "beta")));
            });
        }

        [Fact]
        public void Job5_TheBridgeServesTheOldDomainApiFromThisServer()
        {
            if (Skipped()) return;
            mHost.Check(() =>
            {
                var c = mHost.Client;
                var t = mHost.Token("admin", "admin", "system");
                Assert.Equal((uint)DomainExceptionType.OK, Result(NewUser(t, SystemDomain, "oskar", "oskar-pw1")));
                var oskar = User(t, SystemDomain, "oskar");
                var gid = Guid.NewGuid();
                var sg = new SetGroupRequest { AppId = AppId, Token = t, OperType = 0, Domain = SystemDomain };
                sg.SetGroupInfo(new GroupInfo { Guid = gid, DomainInfoRole = new DomainInfoRole { Role = DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD }, GroupDetail = new GroupDetail { Guid = gid, Name = "Shift", Description = "shift operators" } });
                Assert.Equal((uint)DomainExceptionType.OK, Result(c.SetGroupAsync(sg).Result));
                var shift = c.GetGroupInfoAsync(new GetGroupInfoRequest { AppId = AppId, Token = t, Domain = SystemDomain }).Result.GetGroupInfo().Single(g => g.GroupDetail.Name == "Shift");
                Assert.Equal((uint)DomainExceptionType.OK, Result(c.AssignUserToGroupAsync(new AssignUserToGroupRequest { AppId = AppId, Token = t, User = oskar.Guid, Group = shift.Guid.Value }).Result));

                using (var bridge = new BridgeProcess(mHost.Port))
                    bridge.Check(() =>
                    {
                        var user = DomainServerClient.AuthenticateUser(bridge.DomainUri, "oskar", "oskar-pw1", true, out var groups, out _);
                        Assert.Equal(oskar.Guid.Value, user.Id);
                        Assert.Equal("oskar", user.Name);
                        Assert.Contains(groups, g => g.Name == "Shift");
                        Assert.Null(DomainServerClient.AuthenticateUser(bridge.DomainUri, "oskar", "wrong", false, out groups, out _));

                        var editor = new DomainEditorClient(new NetTcpBinding(SecurityMode.None), new EndpointAddress(bridge.EditorUri));
                        Assert.False(editor.Login("admin", "wrong"));
                        Assert.True(editor.Login("admin", "admin"));
                        Assert.Contains("oskar", editor.GetAllUsers().Select(u => u.Name));
                        var shiftOld = editor.GetAllGroups(true).Single(g => g.Name == "Shift");
                        Assert.Equal("oskar", Assert.Single(shiftOld.Members).Name);
                        editor.Logout();
                        editor.Close();
                        // see BridgeTests: Mono's net.tcp client leaves an ambient transaction on the thread
                        System.Transactions.Transaction.Current = null;
                    });
            });
        }

        [Fact]
        public void Job6_ASystemLimitsRequestThatFailsChangesNoLimit()
        {
            if (Skipped()) return;
            mHost.Check(() =>
            {
                // The second item has no key, so the request fails, and the first item's change is undone with it
                var req = new SetSystemLimitsRequest { AppId = AppId, Token = mHost.Token("admin", "admin", "system") };
                req.SetSystemimitation(new[] { new SystemLimitation { Key = SystemLimitation.SystemLimitationKeys_Key.Domains, Value = "5" }, new SystemLimitation { Value = "7" } });
                Assert.NotEqual((uint)DomainExceptionType.OK, Result(mHost.Client.SetSystemLimitsAsync(req).Result));
                Assert.Equal(new[] { "1000" }, Query("select Value from c_limitation_default where Type = 'system'"));
            });
        }

        [Fact]
        public void Job7_APermissionChangeNamingAnUnknownPermissionIsRefusedWhole()
        {
            if (Skipped()) return;
            mHost.Check(() =>
            {
                // The enable list names a permission that does not exist, the disable list a valid one
                var t = mHost.Token("admin", "admin", "system");
                Assert.Equal((uint)DomainExceptionType.OK, Result(NewUser(t, SystemDomain, "ida", "ida-pw1")));
                var ida = User(t, SystemDomain, "ida");
                var createUser = AllPermissionDataBase.GetPermissionDatabase().Single(p => p.Key == PermissionDataKeys.PermissionKeys.Domain_CreateUser).Guid;
                Assert.Equal((uint)DomainExceptionType.INPUT_ERROR, Result(mHost.Client.ChangeUsersPermissionAsync(new ChangeUsersPermissionRequest
                {
                    AppId = AppId, Token = t, Users = new[] { ida.Guid.Value },
                    PermissionsToEnable = new[] { new ChangeUsersPermissionRequestItem { Permission = Guid.NewGuid(), Domain = SystemDomain } },
                    PermissionsToDisable = new[] { new ChangeUsersPermissionRequestItem { Permission = createUser, Domain = SystemDomain } },
                }).Result));
                Assert.Equal(0, Query("select count(*) from t_user_permissions_diff where User = @u", Arg("@u", ida.Guid.Value.ToByteArray())).Select(int.Parse).Single());
            });
        }

        [Fact]
        public void Job8_AnRfidChipSignsItsUserIn()
        {
            if (Skipped()) return;
            mHost.Check(() =>
            {
                // The chip's credential is found by a query with no user
                var t = mHost.Token("admin", "admin", "system");
                var req = new SetUserRequest { AppId = AppId, Token = t, OperType = 0, Domain = SystemDomain };
                req.SetUserInfo(new UserInfoFull
                {
                    UserInfoBase = new UserInfoBase { DomainInfoRole = new DomainInfoRole { Role = DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD },
                        UserInfoBaseData = new UserInfoBaseData { Login = "rita", Name = "rita" }, UserInfoDetail = new UserInfoDetail { Mail = "rita@test.invalid" } },
                    AuthInfo = new List<AuthInfo> { new AuthInfo { Type = AuthInfo.AuthInfoKeys_Type.RFID_SIMPLE, AuthData = new AuthDataRfidSimple { ChipNumber = "0042" } } },
                });
                Assert.Equal((uint)DomainExceptionType.OK, Result(mHost.Client.SetUserAsync(req).Result));
                var auth = new AuthRequest { AppId = AppId };
                auth.SetAuthInfo(new AuthInfo { Type = AuthInfo.AuthInfoKeys_Type.RFID_SIMPLE, AuthData = new AuthDataRfidSimple { ChipNumber = "0042", Domain = "system" } });
                var resp = mHost.Client.AuthenticateAsync(auth).Result;
                Assert.Equal((uint)DomainExceptionType.OK, Result(resp));
                Assert.Equal("rita", resp.Login);
            });
        }

        [Fact]
        public void Job9_ANewPasswordIsNotKeptAsOneFastHash()
        {
            if (Skipped()) return;
            mHost.Check(() =>
            {
                // The record holds more than the SHA-256 of pepper, password and salt, and the user still signs in with it
                var t = mHost.Token("admin", "admin", "system");
                Assert.Equal((uint)DomainExceptionType.OK, Result(NewUser(t, SystemDomain, "ola", "ola-pw1")));
                var ola = User(t, SystemDomain, "ola");
                var user = Arg("@u", ola.Guid.Value.ToByteArray());
                string salt = Query("select CONVERT(AuthData1 USING utf8) from t_user_auth where User = @u and Type = 0", user).Single();
                string hash = Query("select HEX(AuthData2) from t_user_auth where User = @u and Type = 0", user).Single();
                string pepper = Regex.Match(File.ReadAllText(Path.Combine(HostDir, "appsettings.json")), "\"AuthUsrPwdPepper\": *\"([^\"]*)\"").Groups[1].Value;
                using (var sha = System.Security.Cryptography.SHA256.Create())
                    Assert.NotEqual(BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(pepper + "ola-pw1" + salt))).Replace("-", ""), hash);
                mHost.Token("ola", "ola-pw1", "system");
            });
        }

        /// <summary>The bridge 299 (with 365) started with its shipped config pointed at this server's system domain.</summary>
        sealed class BridgeProcess : IDisposable
        {
            static readonly string BinDir = Path.Combine(Root, "299_RALROVODomain2Domain1BridgeHost", "bin", "Debug", "net48");
            const string Exe = "RALROVO.Domain2.Domain1Bridge.Host.exe";
            readonly int mDomainPort = FreePort(), mEditorPort = FreePort();
            readonly string mDir = Path.Combine(Path.GetTempPath(), "ralrovo-bridge-" + Guid.NewGuid().ToString("N"));
            readonly List<string> mLines = new List<string>();
            readonly Process mProcess;

            public BridgeProcess(int ds2Port)
            {
                Directory.CreateDirectory(mDir);
                File.Copy(Path.Combine(BinDir, Exe), Path.Combine(mDir, Exe));
                File.WriteAllText(Path.Combine(mDir, Exe + ".config"), File.ReadAllText(Path.Combine(BinDir, Exe + ".config"))
                    .Replace("127.0.0.1:8710", "127.0.0.1:" + ds2Port).Replace("127.0.0.1:8711", "127.0.0.1:" + mDomainPort).Replace("127.0.0.1:8712", "127.0.0.1:" + mEditorPort)
                    .Replace("11111111-1111-1111-1111-111111111111", SystemDomain.ToString())
                    .Replace("key=\"Bridge.Engine.DS2DomainName\" value=\"main\"", "key=\"Bridge.Engine.DS2DomainName\" value=\"system\"")
                    .Replace("key=\"Bridge.Engine.PersistentTokens.DS2Passsword\" value=\"CHANGE_ME\"", "key=\"Bridge.Engine.PersistentTokens.DS2Passsword\" value=\"admin\""));
                var psi = new ProcessStartInfo("mono", Exe) { WorkingDirectory = mDir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
                psi.EnvironmentVariables["MONO_PATH"] = BinDir;
                mProcess = Process.Start(psi);
                DataReceivedEventHandler add = (s, e) => { if (e.Data != null) lock (mLines) mLines.Add(e.Data); };
                mProcess.OutputDataReceived += add;
                mProcess.ErrorDataReceived += add;
                mProcess.BeginOutputReadLine();
                mProcess.BeginErrorReadLine();
                var until = DateTime.UtcNow.AddSeconds(30);
                while (DateTime.UtcNow < until && !Output.Any(l => l.Contains("Bridge is running") || l.Contains("cannot be started")))
                    Thread.Sleep(100);
            }

            string[] Output { get { lock (mLines) return mLines.ToArray(); } }
            public string DomainUri { get { return "http://127.0.0.1:" + mDomainPort + "/domain"; } }
            public string EditorUri { get { return "net.tcp://127.0.0.1:" + mEditorPort + "/domainEditor"; } }

            public void Check(Action checks)
            {
                try
                {
                    Assert.Contains(Output, l => l.Contains("Bridge is running"));
                    checks();
                }
                catch (Exception ex) { throw new Exception("bridge output:\n" + string.Join("\n", Output), ex); }
            }

            public void Dispose()
            {
                if (!mProcess.HasExited) { mProcess.Kill(); mProcess.WaitForExit(5000); }
                mProcess.Dispose();
                try { Directory.Delete(mDir, true); } catch (IOException) { }
            }
        }
    }
}
