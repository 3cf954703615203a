namespace RALROVO.Core.Rest.ClientAccess
{
	/// <summary>
	/// Ideální možnost pro vytvoreni klienta.
	/// </summary>
	public abstract class ClientAccessModuleBase : System.IDisposable
	{

		/// <summary>
		/// Tato metoda se běžně volá s těmito parametry:
		/// 'new RestClientAccess(baseUri)'.
		/// </summary>
		public abstract IClientAccess ClientAccessCreator(System.Uri baseUri);

		protected IClientAccess ClientAccess { get; }

		/// <summary>
		/// Ideální možnost pro vytvoreni klienta.
		/// </summary>
		public ClientAccessModuleBase(System.Uri baseUri, bool throwExceptionIfServerDoesNotListen = true)
		{
			// The abstract creator runs before the derived constructor body, so an override cannot
			// rely on fields that constructor sets.
			ClientAccess = ClientAccessCreator(baseUri);
			// With the flag set, construction fails unless the server answers CheckServerListens.
			if(throwExceptionIfServerDoesNotListen && !ClientAccess.CheckServerListens())
			{
				throw new System.Exception($"Server of client {GetType().FullName} does not listen on uri {baseUri}");
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected void Dispose(bool disposing)
		{
			if (disposing)
			{
				ClientAccess.Dispose();
			}
		}
	}
}
