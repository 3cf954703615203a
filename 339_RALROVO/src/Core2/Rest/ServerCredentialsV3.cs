using RALROVO.Core.Rest.Validation;
using System;
using System.Linq;

namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// Either a token alone, or a name and password with a domain taken from the name, the Domain
    /// property or DefaultDomain. Validate normalizes Domain and Name in place.
    /// </summary>
    public class ServerCredentialsV3 : IRalrovoValidatable
    {
        /// <summary>
        /// Login of the server user.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Password of the server user.
        /// </summary>
        /// 
        public string Password { get; set; }

        /// <summary>
        /// Secure token for authentication, which contains login and password. Server respond with 'Unauthorized (3)' desskope message if not Valid.
        /// In this case liginToken can be taken by value.
        /// If server respond with 'Unauthorized (3)' desskope message after 3 repeated get token - it means that server is problematies.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Domain where lies user. Can be lieft empty then login/password/token are used as is against default domain,
        /// specified in RALROVO config file.
        /// </summary>
        public string Domain { get; set; }


        /// <summary>
        /// STATIC field use for correct validation for credentials without domain. RALROVO.Server fill this static field from config file.
        /// </summary>
        public static string DefaultDomain { get; set; } = "GlobalDomain";

        /// <summary>
        /// Gets the full name of the user on this server (without specifying the machine name).
        /// </summary>
        /// <returns></returns>
        public string GetFullName()
        {
            // For example, Domain "corp" and Name "bob" give "corp\bob"; with a blank domain the
            // name comes back unchanged.
            return string.IsNullOrWhiteSpace(Domain) ? Name : $"{Domain}\\{Name}";
        }

        /// <summary>
        /// Registers the validators on this object.
        /// </summary>
        /// <param name="ctx">Specific validation context.</param>
        public void RegisterValidators(RalrovoValidationContext ctx)
        {
            // No specific stuff here.
        }

        /// <summary>
        /// Validates this object.
        /// </summary>
        /// <param name="ctx">Specific validation context.</param>
        public void Validate(RalrovoValidationContext ctx)
        {
            //if token do not exist login/name and domain must be assigned 
            if (string.IsNullOrEmpty(Token)) //no token present
            {
                // Item1 is the domain and Item2 the login; Item1 is empty when Name holds no
                // unescaped backslash.
                var domainAndLogintFromName = GetDomainAndLoginFromFullName(Name); //read domain and login from property Name

                //when property Name contains a domain, Domain property must be empty or the same
                //when property Name do not contains domain name, Domain and Name properties are ok, no need more validation
                if (!string.IsNullOrEmpty(domainAndLogintFromName.Item1) && domainAndLogintFromName.Item1 != Domain && !string.IsNullOrEmpty(Domain))
                {
                    // The conflict is reported, but the code below still replaces Domain with the
                    // one taken from Name.
                    ctx.AddInvalidMessage(null, "Bad credentials. When 'name' property contains fullname with domain, in 'domain' property cannot be different domain.");
                }
                if (!string.IsNullOrEmpty(domainAndLogintFromName.Item1))
                {
                    // This mutates the object, so after validation Name holds the bare login.
                    Domain = domainAndLogintFromName.Item1;
                    Name = domainAndLogintFromName.Item2;
                }

                //Both Domain and Name properties cannot start and end with \ char.
                Domain = Domain == null ? null : Domain.Trim(new char[] { '\\', ' ' });
                // Trimming runs after the split, so "\\bob\\" becomes "bob"; backslashes inside
                // the name stay.
                Name = Name == null ? null : Name.Trim(new char[] { '\\', ' ' });

                //if domain is missing then should be used default.
                if (string.IsNullOrWhiteSpace(Domain))
                {
                    // Applied before the missing-credentials check, so a non-empty DefaultDomain
                    // always satisfies the domain requirement.
                    Domain = DefaultDomain;
                }


                //name, password, and domain must not be null
                if (string.IsNullOrEmpty(Domain) || string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Password))
                {
                    ctx.AddInvalidMessage(null, "Missing credentials (token or domain+name+password).");
                }
            }
            else //when there is token, property name and domain must be empty to prevent confussion
            {
                // A token cannot be mixed with anything else; even a password on its own is
                // rejected.
                if (!string.IsNullOrEmpty(Domain) || !string.IsNullOrEmpty(Name) || !string.IsNullOrEmpty(Password))
                {
                    ctx.AddInvalidMessage(null, "Bad credentials. Cannot use a token with other credentials properties");//if user use token and fill some credentials property
                }
            }
        }

        /// <summary>
        /// Gets the domain and login from full name (the inverse method to GetFullName).
        /// </summary>
        /// <param name="fullName">Full name with domain</param>
        public static Tuple<string, string> GetDomainAndLoginFromFullName(string fullName)
        {
            string computedDomain = string.Empty;
            string computedLogin = string.Empty;

            if (!string.IsNullOrEmpty(fullName))
            {
                //when login doesnt contains domain its equal to logic GetFullName mentioned in this class above, with Domain property will be empty so GetFullName will return login again
                string[] values = fullName.Split(ServerCredentialsV3.DataModelConstants.DELIMITER_DOMAIN);
                // With no delimiter there is one segment, and the whole string is treated as the
                // login below.
                if (values.Length > 1)
                {
                    bool afterDomain = false;
                    for (var i = 0; i < values.Length; i++)
                    {
                        string result = values[i]; //i-th element of fullname

                        if (afterDomain)
                        {
                            // Delimiters after the domain are dropped: "d\x\y" gives login "xy".
                            computedLogin += result;
                        }
                        else
                        {
                            // A segment ending in '/' escapes the next backslash, so "a/\b\bob"
                            // yields domain "a/\b" and login "bob".
                            if (result.EndsWith(ServerCredentialsV3.DataModelConstants.ESCAPE_CHAR.ToString()))
                            {
                                computedDomain += result + ServerCredentialsV3.DataModelConstants.DELIMITER_DOMAIN;
                            }
                            else
                            {
                                computedDomain += result;
                                afterDomain = true;
                            }
                        }
                    }
                }
            }

            //when there is no domian in fullname then fullname is unquealified login
            if (string.IsNullOrEmpty(computedLogin))
            {
                // Also covers a trailing delimiter such as "dom\", where the login would be empty:
                // the whole input becomes the login with no domain.
                computedLogin = fullName;
                computedDomain = string.Empty;
            }

            return new Tuple<string, string>(computedDomain, computedLogin);
        }

        /// <summary>
        /// Internal data model constants to avoid magic strings.
        /// </summary>
        public static class DataModelConstants
        {
            /// <summary>
            /// Escapace char.
            /// </summary>
            public const char ESCAPE_CHAR = '/';

            /// <summary>
            /// Delimiter between domain and login.
            /// </summary>
            public const char DELIMITER_DOMAIN = '\\';
        }
    }
}
