namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// A value as a user typed it: the converted value, the raw input it came from, and whether
    /// the conversion gave a valid value (the default is an empty, invalid value).
    /// </summary>
    public struct UIValue<T>
    {
        public UIValue(object uncastedValue)
            : this(default(T), uncastedValue, false)
        {
        }

        public UIValue(T value, object uncastedValue)
            : this(value, uncastedValue, true)
        {
        }

        public UIValue(T value, object uncastedValue, bool isValid)
        {
            Value = value;
            UncastedValue = uncastedValue;
            IsValid = isValid;
        }

        public T Value { get; private set; }

        public object UncastedValue { get; private set; }

        public bool IsValid { get; private set; }

        public override string ToString()
        {
            return UncastedValue == null ? string.Empty : UncastedValue.ToString();
        }
    }
}
