/*
 * Defines callback shapes for supplying login credentials on demand and for reporting progress as
 * a percentage.
 */
using RALROVO.Core.Access.Server;

namespace RALROVO.SCADA.ServerAccess;

public delegate LoginData LoginDataProviderDelegate();

public struct LoginData
{
    public string Token;
    public string UserName;
    public PasswordEntry Password;
}

public delegate void ProgressDelegate(ProgressData progressInfo);

public struct ProgressData
{
    public int PercentDone;
}
