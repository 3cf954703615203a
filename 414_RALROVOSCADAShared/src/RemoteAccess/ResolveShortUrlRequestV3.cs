namespace RALROVO.SCADA.Shared.RemoteAccess
{
    using RALROVO.Core2.Rest.RemoteData;
    /// <summary>
    /// The request to resolve short url stored in SCADA back-end.
    /// </summary>
    public class ResolveShortUrlRequestV3 : BaseRequestDataV3, ISimpleValidatable
    {
        /// <summary>
        /// Short URL key to be resolved.
        /// </summary>
        public string Key;

        /// <inheritdoc />
        public void SimpleValidate(string path, SimpleValidator validator)
        {
            // Whitespace-only keys are rejected the same as empty ones.
            if (string.IsNullOrWhiteSpace(Key))
            {
                validator.Add("Key cannot be empty.");
            }
        }
    }
}
