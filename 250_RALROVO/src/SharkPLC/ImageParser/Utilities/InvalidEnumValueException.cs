/*
 * Exception that records a path, a type and the value for an invalid enum value.
 */
using System;
using RALROVO.SharkPLC.Compiler.STLib;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.ImageParser.Utilities
{
    public class InvalidEnumValueException : Exception
    {
        public string Path { get; internal set; }
        public Type Type { get; internal set; }
        public Value InvalidValue { get; internal set; }

        /// <summary>
        /// The base Exception constructor gets no message, so the details live only in the three
        /// properties.
        /// </summary>
        public InvalidEnumValueException(string path, Type type, Value invalidValue)
        {
            this.Path = path;
            this.Type = type;
            this.InvalidValue = invalidValue;
        }
    }
}
