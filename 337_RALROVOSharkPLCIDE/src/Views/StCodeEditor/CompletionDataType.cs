/*
 * Defines the seven categories that a completion entry can be tagged with.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Views.StCodeEditor
{
    public enum CompletionDataType
    {
        Keyword,
        Type,
        Namespace,
        Function,
        Method,
        Program,
        Variable,
    }
}
