/*
 * Base for modules that own one client access object: the constructor gets it from the abstract
 * factory method, can probe the server, and Dispose releases it. The factory runs inside the base
 * constructor, before the derived constructor body, so an override must not depend on state that
 * body sets.
 */
using System;



namespace RALROVO.Core.Rest.ClientAccess
{
  public abstract class ClientAccessModuleBase
    : IDisposable
  {
    public abstract IClientAccess ClientAccessCreator (Uri baseUri);


    protected IClientAccess ClientAccess { get; }



    public ClientAccessModuleBase (Uri baseUri, bool throwExceptionIfServerDoesNotListen = false)
    {
      ClientAccess = ClientAccessCreator (baseUri);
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
