namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// An editing or GUI mode, known by its key (modules export the modes they define); equal
    /// when the keys are.
    /// </summary>
    public class ModeIdentity
    {
        public ModeIdentity(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as ModeIdentity;
            return other != null && other.Key == Key;
        }

        public override int GetHashCode()
        {
            return Key == null ? 0 : Key.GetHashCode();
        }

        public override string ToString()
        {
            return Key;
        }
    }
}
