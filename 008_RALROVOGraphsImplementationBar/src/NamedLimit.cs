/*
 * Pairs a numeric limit with an optional label; ToString shows "name: value", or only the value
 * when the name is an empty string.
 */
namespace RALROVO.Graphs.Implementation.Bar
{
    public struct NamedLimit
    {
        public double Value;
        public string Name;
        public NamedLimit(string name, double value)
        {
            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            if (Name != "")
                return Name + ": " + Value.ToString();
            else
                return Value.ToString();
        }
    }
}
