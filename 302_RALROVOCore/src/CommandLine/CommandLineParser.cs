using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CommandLine
{
    public class CommandLineParser : ICommandLineParser
    {
        public bool ParseArguments(string[] args, object options) => ParseArguments(args, options, null);

        /// <summary>
        /// Fills the [Option] properties of options from args. Returns false, after writing the
        /// [HelpOption] text to helpWriter, when help is asked for or an argument is wrong.
        /// </summary>
        public bool ParseArguments(string[] args, object options, TextWriter helpWriter)
        {
            Assumes.NotNull(args, "args");
            Assumes.NotNull(options, "options");

            var state = new PostParsingState();
            var optionsBase = options as CommandLineOptionsBase;
            if (optionsBase != null)
                optionsBase.LastPostParsingState = state;

            var type = options.GetType();
            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(p => (Property: p, Attribute: p.GetCustomAttribute<OptionAttribute>(true)))
                .Where(p => p.Attribute != null).ToList();
            var helpMethod = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(m => (Method: m, Attribute: m.GetCustomAttribute<HelpOptionAttribute>(true)))
                .FirstOrDefault(m => m.Attribute != null);
            var seen = new HashSet<PropertyInfo>();
            var helpRequested = false;

            using (IArgumentEnumerator arguments = new StringArrayEnumerator(args))
            {
                while (arguments.MoveNext())
                {
                    if (!TryGetName(arguments.Current, out var name, out var isLong, out var inlineValue))
                    {
                        state.Errors.Add(Error(null, arguments.Current, e => e.UnknownOption = true));
                        continue;
                    }
                    if (helpMethod.Attribute != null && Matches(helpMethod.Attribute, name, isLong))
                    {
                        helpRequested = true;
                        continue;
                    }
                    var option = properties.FirstOrDefault(p => Matches(p.Attribute, name, isLong));
                    if (option.Property == null)
                    {
                        state.Errors.Add(Error(isLong ? null : name, isLong ? name : null, e => e.UnknownOption = true));
                        continue;
                    }
                    seen.Add(option.Property);
                    if ((ParseValue(options, option.Property, inlineValue, arguments) & ParserState.Failure) == ParserState.Failure)
                        state.Errors.Add(Error(option.Attribute.ShortName, option.Attribute.LongName, e => e.ViolatesFormat = true));
                }
            }

            foreach (var option in properties.Where(p => p.Attribute.Required && !seen.Contains(p.Property)))
                state.Errors.Add(Error(option.Attribute.ShortName, option.Attribute.LongName, e => e.ViolatesRequired = true));

            if (!helpRequested && state.Errors.Count == 0)
                return true;
            if (helpWriter != null && helpMethod.Method != null)
                helpWriter.Write(helpMethod.Method.Invoke(options, null));
            return false;
        }

        private static ParsingError Error(string shortName, string longName, Action<ParsingError> kind)
        {
            var error = new ParsingError();
            error.BadOption.ShortName = shortName;
            error.BadOption.LongName = longName;
            kind(error);
            return error;
        }

        private static bool TryGetName(string argument, out string name, out bool isLong, out string inlineValue)
        {
            inlineValue = null;
            isLong = argument.StartsWith("--", StringComparison.Ordinal);
            name = isLong ? argument.Substring(2) : (argument.StartsWith("-", StringComparison.Ordinal) ? argument.Substring(1) : null);
            if (string.IsNullOrEmpty(name))
                return false;
            var equals = name.IndexOf('=');
            if (equals > 0)
            {
                inlineValue = name.Substring(equals + 1);
                name = name.Substring(0, equals);
            }
            return true;
        }

        private static bool Matches(BaseOptionAttribute option, string name, bool isLong)
            => string.Equals(isLong ? option.LongName : option.ShortName, name, StringComparison.Ordinal);

        private static ParserState ParseValue(object options, PropertyInfo property, string value, IArgumentEnumerator arguments)
        {
            if (property.PropertyType == typeof(bool) && value == null)
            {
                property.SetValue(options, true);
                return ParserState.Success;
            }
            var state = ParserState.Success;
            if (value == null)
            {
                if (arguments.IsLast || arguments.Next.StartsWith("-", StringComparison.Ordinal))
                    return ParserState.Failure;
                value = arguments.Next;
                state |= ParserState.MoveOnNextElement;
            }
            try
            {
                var target = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property.SetValue(options, target.IsEnum ? Enum.Parse(target, value, true) : Convert.ChangeType(value, target, CultureInfo.InvariantCulture));
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
            {
                return ParserState.Failure;
            }
            if ((state & ParserState.MoveOnNextElement) == ParserState.MoveOnNextElement)
                arguments.MoveNext();
            return state;
        }

        private sealed class StringArrayEnumerator : IArgumentEnumerator
        {
            private readonly string[] m_Data;
            private int m_Index = -1;

            public StringArrayEnumerator(string[] data)
            {
                m_Data = data;
            }

            public string Current => m_Data[m_Index];
            public string Next => IsLast ? null : m_Data[m_Index + 1];
            public bool IsLast => m_Index >= m_Data.Length - 1;
            public string GetRemainingFromNext() => string.Join(" ", m_Data.Skip(m_Index + 1));
            public bool MoveNext() => ++m_Index < m_Data.Length;
            public bool MovePrevious() => --m_Index >= 0;
            public void Dispose() { }
        }
    }
}
