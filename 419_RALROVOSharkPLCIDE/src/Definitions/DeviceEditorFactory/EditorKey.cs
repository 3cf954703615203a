/*
 * Builds identity keys for editor factories. None means no editor, and Invariant is one shared
 * instance that equals only itself. Of wraps parts in a key that is compared part by part.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.DeviceEditorFactory;

// Identity key as returned by IDeviceEditorFactory.GetIdentityKey, the
// session compares keys with object.Equals. Of builds a key with value
// equality over several parts for multi-part editors.
public static class EditorKey
{
    public const object None = null;
    public static readonly object Invariant = new();

    public static object Of(params object[] values) => new CompositeKey(values);

    private sealed class CompositeKey : System.IEquatable<CompositeKey>
    {
        private readonly object[] m_Parts;
        private readonly int m_HashCode;

        public CompositeKey(object[] parts)
        {
            m_Parts = parts ?? System.Array.Empty<object>();

            // For parts (a, b) the hash is (17*31 + hash(a))*31 + hash(b). Null parts count as 0.
            int h = 17;
            foreach (var p in m_Parts)
                h = h * 31 + (p?.GetHashCode() ?? 0);
            m_HashCode = h;
        }

        public bool Equals(CompositeKey other)
        {
            if (ReferenceEquals(other, this)) return true;
            // Keys with different part counts never match, even if their shared parts are equal.
            if (other == null || other.m_Parts.Length != m_Parts.Length) return false;
            for (int i = 0; i < m_Parts.Length; i++)
                if (!Equals(m_Parts[i], other.m_Parts[i])) return false;
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as CompositeKey);
        public override int GetHashCode() => m_HashCode;
    }
}
