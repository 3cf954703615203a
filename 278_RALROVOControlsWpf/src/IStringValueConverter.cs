/*
 * Converts values of T to and from text, exposing an Error string.
 */
namespace RALROVO.Controls.Wpf
{
    public interface IStringValueConverter<T>
    {
        string Error { get; }
        string ToString(T value);
        T FromString(string value);
    }
}
