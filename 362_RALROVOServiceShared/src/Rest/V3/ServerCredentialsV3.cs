/*
 * Login data for a V3 request: name, password, token and domain, plus user and domain ids that are
 * kept out of JSON. Validate passes the four strings to CredentialsHelper.CanonizeCredentials. On
 * success it overwrites them with the returned values, and on failure it records the helper's
 * error message. Static helpers split a "domain\name" string into its two parts.
 */
using System;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.Service.Shared.Rest.V3
{
	public class ServerCredentialsV3 : IRalrovoValidatable
	{
		public string Name { get; set; }

		public string Password { get; set; }

		public string Token { get; set; }

		public string Domain { get; set; }

		[System.Text.Json.Serialization.JsonIgnore]
		public Guid? UserId { get; set; }

		[System.Text.Json.Serialization.JsonIgnore]
		public Guid? DomainId { get; set; }

		public string GetFullName()
		{
			if (!string.IsNullOrWhiteSpace(Domain))
			{
				return $"{Domain}\\{Name}";
			}

			return Name;
		}

		public void RegisterValidators(RalrovoValidationContext ctx)
		{
		}

		public void Validate(RalrovoValidationContext ctx)
		{
			var options = ctx.Options as ValidationOptionsV3;
			var credentials = new CredentialsItems { Token = Token, Domain = Domain, Login = Name, Password = Password };
			var result = CredentialsHelper.CanonizeCredentials(credentials,
				options?.CredentialsOptions);

			if (result.Ok)
			{
				this.Token = result.Credentials.Token;
				this.Domain = result.Credentials.Domain;
				this.Name = result.Credentials.Login;
				this.Password = result.Credentials.Password;
			}
			else
			{
				// The error is recorded with null as the item name.
				ctx.AddInvalidMessage(null, result.ErrorMessage);
			}
		}

		public bool HasToken()
		{
			return
				 !string.IsNullOrEmpty(Token);
		}

		public bool HasCredentials()
		{
			// && binds tighter than ||, so a token alone is enough. Without one, the name must be
			// non-empty and the password non-null, and an empty password still counts.
			return
				 !string.IsNullOrEmpty(Token) ||
				 !string.IsNullOrEmpty(Name) && Password != null;
		}

		public static string GetLoginFromFullName(string userFullName)
		{
			if (!string.IsNullOrEmpty(userFullName))
			{
				var userFullNameArr = userFullName.Split('\\');
				if (userFullNameArr.Length == 2)
				{
					return userFullNameArr[1];
				}
			}

			return string.Empty;
		}

		public static string GetDomainNameFromFullName(string userFullName)
		{
			if (!string.IsNullOrEmpty(userFullName))
			{
				var userFullNameArr = userFullName.Split('\\');
				if (userFullNameArr.Length == 2)
				{
					return userFullNameArr[0];
				}
			}

			return string.Empty;
		}
	}
}
