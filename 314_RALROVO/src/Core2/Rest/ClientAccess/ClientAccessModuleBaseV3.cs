/*
 * Base for modules that own one V3 client access object: the constructor gets it from the abstract
 * factory, can probe the server, and Dispose releases it. The factory runs before the derived
 * constructor body, so overrides must not rely on state that body sets.
 */
using System;



namespace RALROVO.Core2.Rest.ClientAccess
{
  public abstract class ClientAccessModuleBaseV3
    : IDisposable
  {
    public abstract IClientAccessV3 ClientAccessCreatorV3 (Uri baseUri);


    protected IClientAccessV3 ClientAccess { get; }



    public ClientAccessModuleBaseV3 (Uri baseUri, bool throwExceptionIfServerDoesNotListen = false)
    {
      ClientAccess = ClientAccessCreatorV3 (baseUri);
      if (throwExceptionIfServerDoesNotListen && !ClientAccess.CheckServerListens ())
        throw new Exception (string.Format ("Server of client {0} does not listen on uri {1}", GetType ().FullName, baseUri));
    }



    public void Dispose ()
    {
      Dispose (true);
    }



    protected void Dispose (bool disposing)
    {
      if (disposing)
        ClientAccess.Dispose ();
    }
  }
}
