/*
 * Records one issued token: its owner, the authentication type that produced it, UTC creation and
 * expiry times, and custom data.
 */
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class TokenInfo : KVDataBase<TokenInfo, TokenInfo.TokenInfoKeys>
    {
        public enum TokenInfoKeys
        {
            Token = 0,
            User = 1,
            AuthType = 2,
            CreatedUtc = 3,
            ValidToUtc = 4,
            CustomData = 5
        }

        public string Token { get; set; }
        public Guid User { get; set; }

        /// <summary>
        /// Reuses the type enum nested in AuthInfo rather than defining its own.
        /// </summary>
        public AuthInfo.AuthInfoKeys_Type AuthType { get; set; }
        public DateTime CreatedUtc { get; set; }
        public DateTime ValidToUtc { get; set; }

        public string CustomData { get; set; }
    }
}
