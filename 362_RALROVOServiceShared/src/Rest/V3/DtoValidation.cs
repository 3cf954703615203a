using System.Text.Json;

namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Validation of request by attributes or defined methods of request
    /// </summary>
    public enum ValidationProblem
    {
        /// <summary>
        /// Value is missing
        /// </summary>
        Missing = 1,
        /// <summary>
        /// Value is empty
        /// </summary>
        Empty = 2,
        /// <summary>
        /// Value is too short.
        /// </summary>
        TooShort = 3,
        /// <summary>
        /// Value is too long.
        /// </summary>
        TooLong = 4,
        /// <summary>
        /// Value is too small number
        /// </summary>
        TooLow = 5,
        /// <summary>
        /// Value is too large number
        /// </summary>
        TooHigh = 6,
        /// <summary>
        /// Value has unallowed chars.
        /// </summary>
        UnallowedChars = 7,
        /// <summary>
        /// Value doesn't match with enumaration.
        /// </summary>
        UnknownEnum = 8,
        /// <summary>
        /// Value has bad format.
        /// </summary>
        BadFormat = 9,
        /// <summary>
        /// Value is duplicated.
        /// </summary>
        Duplicated = 10
    }

    /// <summary>
    /// Validation of request by method DefineValidations()
    /// </summary>
    /// <param name="ctx">Validation context</param>
    public delegate void DCustomRegisterValidators(RalrovoValidationContext ctx);
    /// <summary>
    /// Validation of request by method Validate()
    /// </summary>
    /// <param name="ctx">Validation context</param>
    /// <param name="request">Validation context - supplementary parametr</param>
    public delegate void DCustomValidate<TReq>(RalrovoValidationContext ctx, TReq request);
}
