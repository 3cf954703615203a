/*
 * Key/value model of an issued token: the token string, the owning user Guid, the auth type, and
 * UTC creation and expiry times. Only the strings are nullable, so unset dates read
 * DateTime.MinValue.
 */
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class TokenInfo : KVDataBase<TokenInfo, TokenInfo.TokenInfoKeys>
    {
        public enum TokenInfoKeys
        {
            Token,
            User,
            AuthType,
            CreatedUtc,
            ValidToUtc,
            CustomData
        }

        public string Token { get; set; }
        public Guid User { get; set; }
        public AuthInfo.AuthInfoKeys_Type AuthType { get; set; }
        public DateTime CreatedUtc { get; set; }
        public DateTime ValidToUtc { get; set; }
        public string CustomData { get; set; }

        public TokenInfo() : base()
        {
        }
    }
}
