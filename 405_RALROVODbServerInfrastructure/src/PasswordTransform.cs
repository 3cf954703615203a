namespace RALROVO.Db.Server.Infrastructure
{
    /// <summary>
    /// Represents one-way transforms that can be applied on a user's password.
    /// </summary>
    public enum PasswordTransform
    {
        /// <summary>
        /// No transform.
        /// </summary>
        ClearText = 0,

        /// <summary>
        /// Apply SHA1 transform.
        /// </summary>
        SHA1 = 1,

        /// <summary>
        /// Apply PBKDF2 (HMAC-SHA256) with a random salt; the salt heads the stored value.
        /// </summary>
        PBKDF2 = 2,

        // The names the engine (289) and User read the transforms by.
        Text = ClearText,
        Standard = PBKDF2
    }
}
