using RALROVO.Core.JPath.Tokens;
using System;
using System.Collections.Generic;

namespace RALROVO.Core.JPath.Utility
{
    /// <summary>
    /// Manages serialization and deserialization of JPath tokens.
    /// </summary>
    public class JPathSerializerContext
    {
        /// <summary>
        /// Maps each token to its byte handle. The handles must fit in a byte, which is why
        /// registration stops at byte.MaxValue entries.
        /// </summary>
        private Dictionary<JPathTokenBase, byte> m_TokenToId;
        /// <summary>
        /// Holds tokens in registration order. TryGetToken indexes this list by handle, so list
        /// position and handle agree only while handles are registered as 0, 1, 2 and so on.
        /// </summary>
        private List<JPathTokenBase> m_Tokens;

        private List<Action<JPathSerializerContext>> m_PostLoadCallbacks;

        public JPathSerializerContext()
        {
            m_TokenToId = new Dictionary<JPathTokenBase, byte>();
            m_Tokens = new List<JPathTokenBase>();
            m_PostLoadCallbacks = new List<Action<JPathSerializerContext>>();
        }

        /// <summary>
        /// Registers a token that will be serialized to a registered handle. Tokens must be registered in the order that they will be serialized.
        /// </summary>
        /// <param name="token">Token to register.</param>
        /// <param name="tokenId">Receives the registered handle for the token.</param>
        public void RegisterTokenSerialization(JPathTokenBase token, out byte tokenId)
        {
            // A token that is already registered returns its existing handle, so registering it
            // again is harmless.
            if (!m_TokenToId.TryGetValue(token, out tokenId))
            {
                // Handles run from 0 to 254. Refusing the 256th token keeps the (byte) cast from
                // wrapping around to a handle already in use.
                if (m_TokenToId.Count >= byte.MaxValue)
                    throw new InvalidOperationException();

                // The new handle is simply the count of tokens registered so far, so registration
                // order fixes each handle.
                tokenId = (byte)m_TokenToId.Count;
                m_TokenToId[token] = tokenId;
                m_Tokens.Add(token);
            }
        }

        /// <summary>
        /// Registers a token that was deserialized, giving it a specified handle.
        /// Tokens must be registered in the same order and match the IDs that they were serialized with.
        /// </summary>
        /// <param name="token">Token to register the deserialized handle for.</param>
        /// <param name="tokenId">Unique handle that was serialized along with the token.</param>
        public void RegisterDeserializedToken(JPathTokenBase token, byte tokenId)
        {
            if (!m_TokenToId.TryGetValue(token, out byte registeredId))
            {
                // Cannot register a handle that has already been used
                foreach (var registeredToken in m_TokenToId)
                {
                    // Handles must be unique. Reusing one would map two tokens to one id and break
                    // the lookup.
                    if (registeredToken.Value == tokenId)
                        throw new InvalidOperationException();
                }

                // Register a new token with this handle
                m_TokenToId[token] = tokenId;
                // The list position is taken from arrival order, not from tokenId. TryGetToken
                // returns the right token only when deserialized ids arrive in ascending order
                // with no gaps.
                m_Tokens.Add(token);
            }
            else if (registeredId != tokenId)  // The token is already registered with a different handle
            {
                // A token may have only one handle. Finding it again under a different id throws
                // rather than silently remapping it.
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Looks up a registered token by it's ID.
        /// </summary>
        /// <param name="tokenId">Registered handle the token was registered with.</param>
        /// <param name="token">Receives the JPather Token with this handle.</param>
        /// <returns>Returns true if the token is registered for this handle.</returns>
        public bool TryGetToken(byte tokenId, out JPathTokenBase token)
        {
            // Lookup goes by list position, so an id at or beyond the token count reports failure
            // rather than throwing.
            if (tokenId < m_Tokens.Count)
            {
                token = m_Tokens[tokenId];
                return true;
            }

            token = null;
            return false;
        }

        /// <summary>
        /// Registers a callback to be run after all tokens are registered from a Buffer.
        /// This allows tokens to perform execution after all tokens are registered.
        /// </summary>
        /// <param name="callback">Callback to register.</param>
        public void RegisterLoadCallback(Action<JPathSerializerContext> callback)
        {
            m_PostLoadCallbacks.Add(callback);
        }

        /// <summary>
        /// Dispatches any post-load callbacks that were registered for tokens.
        /// Callbacks are all removed afterwards to prevent further registration and are suitable for one-call use only.
        /// </summary>
        public void DispatchLoadCallbacks()
        {
            // Callbacks are copied out first, so callbacks that run can neither change the set
            // being dispatched nor see it.
            var handlers = m_PostLoadCallbacks.ToArray();
            // Setting the list to null makes any later RegisterLoadCallback or second dispatch
            // throw, which enforces single use.
            m_PostLoadCallbacks = null;

            for (var i = 0; i < handlers.Length; i++)
            {
                handlers[i](this);
            }
        }

        public JPathTokenBase[] GetTokens() => m_Tokens.ToArray();
    }
}
