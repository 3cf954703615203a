/*
 * Validates a RequestV3 wrapper with options supplied by the caller, after creating a default
 * inner Request when it is null. Unlike the older validator, both overloads hand the whole
 * wrapper, not its inner request, to RalrovoValidationContext. They do so only when the wrapper
 * itself implements IRalrovoValidatable.
 */
using RALROVO.Core.Rest.Validation;
using RALROVO.Core2.Rest;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RALROVO.Core.Rest.ValidationV3
{
    public static class GlobalRequestValidationV3
    {
        public static List<string> Validate<T>(RequestV3<T> globalRequest, ValidationOptionsV3 options)
            where T : BaseRequestDataV3, new()
        {
            // With CreateDefaultRequestIfNull off, a null Request stays null, and the wrapper is
            // still validated.
            if (globalRequest.Request == null && options.CreateDefaultRequestIfNull)
            {
                globalRequest.Request = new T();
            }

            return GetValidatedDataErrors(globalRequest, options);
        }

        public static List<string> Validate(object globalRequest, ValidationOptionsV3 options)
        {
            var t = globalRequest.GetType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(RequestV3<>))
            {
                var dataProperty = t.GetProperty("Request");
                if (dataProperty != null)
                {
                    var data = dataProperty == null ? null : dataProperty.GetValue(globalRequest);
                    if (data == null)
                    {
                        // A failed creation is swallowed and Request stays null.
                        try
                        {
                            data = Activator.CreateInstance(dataProperty.PropertyType);
                            dataProperty.SetValue(globalRequest, data);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // This runs for any object passed in, not only for RequestV3 instances.
            return GetValidatedDataErrors(globalRequest, options);
        }

        private static List<string> GetValidatedDataErrors(object obj, ValidationOptionsV3 options)
        {
            if (obj is IRalrovoValidatable)
            {
                // No name is passed here, whereas the older validator passes "data".
                return RalrovoValidationContext.ValidateWithOptions<IRalrovoValidatable>(options, null, (IRalrovoValidatable)obj, true);
            }
            return null;
        }
    }
}
