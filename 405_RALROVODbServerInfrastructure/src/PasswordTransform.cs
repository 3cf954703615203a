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

        // The names the engine (289) and User read the transforms by.
        Text = ClearText,
        Standard = SHA1
    }
}
