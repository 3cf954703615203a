/*
 * Minimal IIdentity that holds only the user name passed in, always reports itself as
 * authenticated and returns a fixed authentication type string.
 */
using System;

using System.Security.Principal;

namespace RALROVO.Core.Access.Authentication
{
  public class Identity : IIdentity
  {
    private String m_Name;

    public Identity(String userName)
    {
      m_Name = userName;
    }

    #region IIdentity Members

    public string AuthenticationType
    {
      get { return "JalmeDorUserDomain"; }
    }

    public bool IsAuthenticated
    {
      get { return true; }
    }

    public string Name
    {
      get { return m_Name; }
    }

    #endregion
  }
}
