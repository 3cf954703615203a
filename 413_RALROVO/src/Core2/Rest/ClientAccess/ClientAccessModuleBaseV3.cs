using System;

namespace RALROVO.Core2.Rest.ClientAccess
{
    /// <summary>
    /// A base class for ClientAccess modules, e.g.
    /// RestRidlBaseModule. Provides ClientAccess property and initializes it in constructor.
    /// </summary>
    public abstract class ClientAccessModuleBaseV3 : IDisposable
    {
        /// <summary>
        /// Creates a ClientAccess object.
        /// </summary>
        /// <param name="baseUri">A base URI</param>
        /// <returns>The client access object</returns>
        public abstract IClientAccessV3 ClientAccessCreatorV3(Uri baseUri);

        /// <summary>
        /// Provides access to the client access object.
        /// </summary>
        protected IClientAccessV3 ClientAccess
        {
            get;
        }

        /// <summary>
        /// Initializes the module instance with the client access
        /// object.
        /// </summary>
        /// <param name="baseUri">A base URI</param>
        /// <param name="throwExceptionIfServerDoesNotListen">Throw an expection if the server does not listen on specified port</param>
        public ClientAccessModuleBaseV3(Uri baseUri, bool throwExceptionIfServerDoesNotListen = true)
        {
            // A virtual abstract method is called from the constructor, so the derived override
            // runs before the derived constructor body and must not depend on its fields.
            ClientAccess = ClientAccessCreatorV3(baseUri);

            if (throwExceptionIfServerDoesNotListen)
            {
                // The check opens a plain TCP connection to the host and port; it does not send an
                // HTTP request.
                if (!ClientAccess.CheckServerListens())
                {
                    throw new Exception(string.Format("Server of client {0} does not listen on uri {1}", GetType().FullName, baseUri));
                }
            }
        }

        /// <summary>
        /// Performs an explicit disposal of the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Performs actual object disposal.
        /// </summary>
        /// <param name="disposing">Indicates whether the method is called from Dispose() or from the finalizer.</param>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the module also disposes the client access object it created.
                ClientAccess.Dispose();
            }
        }
    }
}
