namespace RALROVO.SharkPLC.IDE.CloudAccess.Resources
{
  using RALROVO.Core;
  using RALROVO.Core.Gettext;

  public static class Strings
  {
    #region Methods

    #region localization

    public static string ChannelId
    {
      get
      {
        return GT._("Channel Id");
      }
    }
    
    public static string Add
    {
      get
      {
        return GT._("Add");
      }
    }

    public static string Remove
    {
      get
      {
        return GT._("Remove");
      }
    }

    public static string MoveUp
    {
      get
      {
        return GT._("Move Up");
      }
    }

    public static string MoveDown
    {
      get
      {
        return GT._("Move Down");
      }
    }

    public static string EnableColon
    {
      get
      {
        return GT._("Enable:");
      }
    }

    public static string ChannelIdColon
    {
      get
      {
        return GT._("Channel Id:");
      }
    }

    public static string Name
    {
      get
      {
        return GT._("Name");
      }
    }

    public static string NameOptionalColon
    {
      get
      {
        return GT._("Name (optional):");
      }
    }


    public static string UserColon
    {
      get
      {
        return GT._("User:");
      }
    }

    public static string PasswordColon
    {
      get
      {
        return GT._("Password:");
      }
    }

    public static string AddressColon
    {
      get
      {
        return GT._("Address:");
      }
    }

    public static string PortColon
    {
      get
      {
        return GT._("Port:");
      }
    }

    public static string TimeoutColon
    {
      get
      {
        return GT._("Timeout:");
      }
    }

    #endregion

    #endregion
  }
}
