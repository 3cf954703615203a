using System;

namespace RALROVO.Core.Rest.ClientAccess
{
    /// <summary>
    /// Base clas for client access classes. Defines what is the Client access provider i.e. HttpProvider, TcpProvide,...
    /// </summary>
    public abstract class ClientAccessModuleBase : IDisposable
    {
        /// <summary>
        /// Called within constructor of base class.
        /// Creates the instance of client access object that derived type wil use.
        /// </summary>
        public abstract IClientAccess ClientAccessCreator(Uri baseUri);

        protected IClientAccess ClientAccess { get; }

        /// <param name="throwExceptionIfServerDoesNotListen">
        /// If true exception will be thrown if client implementation returns false for 
        /// <see cref="IClientAccess.CheckServerListens"/>
        /// </param>
        public ClientAccessModuleBase(Uri baseUri, bool throwExceptionIfServerDoesNotListen = true)
        {
            // A virtual call made from the base constructor, so a derived override runs before the
            // derived constructor body; it must not rely on derived fields.
            ClientAccess = ClientAccessCreator(baseUri);

            if(throwExceptionIfServerDoesNotListen)
            {
                // Opens a real TCP connection on the calling thread during construction, so
                // building the module can block.
                if(!ClientAccess.CheckServerListens())
                {
                    // The exception leaves the object unconstructed, so the created client access
                    // is never disposed by this class.
                    throw new Exception($"Server of client {GetType().FullName} does not listen on uri {baseUri}");
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the managed client access is released; there is no finalizer, so the bool flag has
        /// no other path.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClientAccess.Dispose();
            }                      
        }
    }
}
