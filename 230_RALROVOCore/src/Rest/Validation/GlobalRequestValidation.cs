/*
 * Validates the payload of a GlobalRequest, first replacing a null payload with a new default
 * instance so validation has an object to inspect. The generic overload works with a known T. The
 * object overload finds the Data property by reflection on any closed GlobalRequest<>, and returns
 * null for any other type. A null request throws NullReferenceException in both overloads.
 */
using RALROVO.Core.Rest.RemoteData;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RALROVO.Core.Rest.Validation
{
    public static class GlobalRequestValidation
    {
        public static List<string> Validate<T>(GlobalRequest<T> globalRequest)
            where T : new()
        {
            if (globalRequest.Data == null)
            {
                // This changes the caller's request, which keeps the new instance in Data after
                // the call.
                globalRequest.Data = new T();
            }

            return GetValidatedDataErrors(globalRequest.Data);
        }

        public static List<string> Validate(object globalRequest)
        {
            var t = globalRequest.GetType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(GlobalRequest<>))
            {
                var dataProperty = t.GetProperty("Data");
                if (dataProperty != null)
                {
                    var data = dataProperty == null ? null : dataProperty.GetValue(globalRequest);
                    if (data == null)
                    {
                        // If the instance can't be created, for example because the type has no
                        // parameterless constructor, the failure is swallowed, data stays null,
                        // and the method returns null.
                        try
                        {
                            data = Activator.CreateInstance(dataProperty.PropertyType);
                            dataProperty.SetValue(globalRequest, data);
                        }
                        catch
                        {
                        }
                    }

                    return GetValidatedDataErrors(data);
                }
            }

            return null;
        }

        /// <summary>
        /// Only IRalrovoValidatable data is validated. Anything else gives null, not an empty
        /// list.
        /// </summary>
        private static List<string> GetValidatedDataErrors(object obj)
        {
            if (obj is IRalrovoValidatable)
            {
                return RalrovoValidationContext.Validate<IRalrovoValidatable>("data", (IRalrovoValidatable)obj, true);
            }
            return null;
        }
    }
}
