/*
 * Converts version 3 credentials: a non-empty token takes precedence and gives token credentials;
 * otherwise name, password and domain are used, with the password marked as not encoded.
 */
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using RALROVO.Core2.Rest;

namespace RALROVO.SCADA.Shared.UserManagement
{
	public static class CredentialsUtilities
	{
		public static ServerCredentials ConvertV3Credentils(ServerCredentialsV3 serverCredentialsV3)
		{
			if (!string.IsNullOrEmpty(serverCredentialsV3.Token))
			{
				return new ServerCredentials(serverCredentialsV3.Token);
			}
			return new ServerCredentials(serverCredentialsV3.Name, new PasswordEntry(PasswordEncoding.NotEncoded, serverCredentialsV3.Password), serverCredentialsV3.Domain);
		}
	}
}
