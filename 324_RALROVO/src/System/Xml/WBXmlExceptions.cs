/*
 * Defines the exception types for binary XML reading and writing, all derived from WBXmlException
 * so a caller can catch every one of them with a single handler. Most of them take a message from
 * the thrower. The missing code page, version, redefinition and missing definition exceptions
 * build their own text from their arguments, such as the token kind, token id and code page.
 */
namespace System.Xml
{
    // The errors WBXMLDocument throws while reading or writing binary XML.
    public class WBXmlException : Exception
    {
        public WBXmlException(string message) : base(message) { }
    }

    public class WBXmlLengthExceededException : WBXmlException
    {
        /// <summary>
        /// Name of the field whose length limit was exceeded, kept so a handler can report it
        /// without parsing the message.
        /// </summary>
        public string FieldName { get; }

        public WBXmlLengthExceededException(string fieldName, string message) : base(message) { FieldName = fieldName; }
    }

    public class WBXmlCodePageOutOfRangeException : WBXmlException
    {
        public WBXmlCodePageOutOfRangeException(string message) : base(message) { }
    }

    public class WBXmlCodePageMissingException : WBXmlException
    {
        public WBXmlCodePageMissingException(int codePage) : base($"Code page {codePage} is not defined") { }
    }

    public class WBXmlPINotSupported : WBXmlException
    {
        public WBXmlPINotSupported(string message) : base(message) { }
    }

    public class WBXmlInvalidVersionException : WBXmlException
    {
        public WBXmlInvalidVersionException() : base("Unsupported WBXML version") { }
    }

    public class WBXmlRedefinitionException : WBXmlException
    {
        public WBXmlRedefinitionException() : base("Token is already defined") { }
    }

    public class WBXmlDefinitionMissing : WBXmlException
    {
        public WBXmlDefinitionMissing(string name, WBXmlDocument.TokenKind kind) : base($"No {kind} token is defined for '{name}'") { }

        public WBXmlDefinitionMissing(int codePage, int tokenId, WBXmlDocument.TokenKind kind) : base($"No {kind} is defined for token {tokenId} in code page {codePage}") { }
    }
}
