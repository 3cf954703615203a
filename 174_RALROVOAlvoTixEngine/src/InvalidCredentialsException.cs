namespace RALROVO.AlvoTix.Engine
{
    /// <summary>The AlvoTix proxy refused the session's user name and password.</summary>
    internal class InvalidCredentialsException : System.Exception
    {
    }
}
