/*
 * Holds one key in converted form: whether it is an id key, the key's integer id from the name
 * cache and its string value.
 */
namespace RALROVO.Db.Server.Infrastructure.Variables
{
    public struct KeyIdValue
    {
        // Do not cache string Key that would copy the whole structure reference and make it very slow.

        private int m_IsId;

        private int m_KeyId;

        private string m_Value;

        public KeyIdValue(bool isId, int keyId, string value)
        {
            // The flag is kept as 1 or 0, and IsId reads any positive value as true.
            m_IsId = isId ? 1 : 0;
            m_KeyId = keyId;
            m_Value = value;
        }

        public bool IsId
        {
            get { return m_IsId > 0; }
        }

        public int KeyId
        {
            get { return m_KeyId; }
        }

        public string Value
        {
            get { return m_Value; }
        }
    }
}
