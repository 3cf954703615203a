/*
 * Kinds of validation failure, numbered from 1 so the default zero value matches no member.
 */
using System.Reflection;

using RALROVO.Core.Extensions;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.Core2.Rest.RemoteData {
    public enum ValidationProblem {
        Missing = 1,
        Empty = 2,
        TooShort = 3,
        TooLong = 4,
        TooLow = 5,
        TooHigh = 6,
        UnallowedChars = 7,
        UnknownEnum = 8,
        BadFormat = 9,
        Duplicated = 10
    }
}
