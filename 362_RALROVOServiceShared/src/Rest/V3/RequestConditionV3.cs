/*
 * Turns a JSON request condition into one of several concrete condition classes with
 * System.Text.Json. The converter first reads the whole object into the flat
 * RequestConditionV3_ForDeserializationOnly. It then tries the 'operator' text against four
 * operator enums in turn and builds a logic, scalar-with-scalar, scalar-with-scalars or
 * scalars-with-scalars condition from the fields that kind needs. Missing or malformed fields
 * raise input-error ApiExceptionV3 instances. Writing uses the runtime type of the condition, and
 * logic conditions nest further conditions of the abstract type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

#pragma warning disable CA1707        // Identifiers should not contain underscores

// Nomenclature:
//      scalar ........ int, string, bool, date and time, etc
//      false ......... false
//      others ........ vector, class, yaml elements, other unknown types, ...

namespace RALROVO.Service.Shared.Rest.V3
{
    // https://www.newtonsoft.com/json/help/html/T_Newtonsoft_Json_JsonConverter.htm

    // https://docs.microsoft.com/en-us/dotnet/standard/serialization/system-text-json-converters-how-to

    // https://docs.microsoft.com/en-us/dotnet/standard/serialization/system-text-json-migrate-from-newtonsoft-how-to

    // thx to:  https://codingsight.com/inheritance-with-basejsonconverter-using-system-text-json/


    public class RequestConditionV3Converter : JsonConverter<RequestConditionV3>
    {

        public override void Write (Utf8JsonWriter writer, RequestConditionV3 value, JsonSerializerOptions options)
        {
            // Serializing with value.GetType() writes the properties of the concrete subclass, not
            // only the Options of the abstract base.
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }

        public override RequestConditionV3? Read (ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
        {
            // The flat type accepts every field any condition kind may carry, so one pass reads
            // them all whatever the operator is; nested 'condition' and 'conditions' are of the
            // abstract type and come back through this converter when it is registered in the
            // options.
            var abstractCondition = JsonSerializer.Deserialize<RequestConditionV3_ForDeserializationOnly>(ref reader, options);
            return CreateConcreteConditionV3(ref reader, options, abstractCondition!);
        }



        private RequestConditionV3 CreateConcreteConditionV3 (ref Utf8JsonReader reader, JsonSerializerOptions options, RequestConditionV3_ForDeserializationOnly abstractCondition)
        {
            RequestConditionV3 condition;

            var op = abstractCondition.Operator;

            // The operator is matched ignoring case, first against the logic operators and then
            // against the three scalar kinds; the first enum that parses decides.
            if (Enum.TryParse<RequestConditionOperatorLogicV3>(op, true, out var operatorLogic))
            {
                condition = CreateConditionLogic(ref reader, options, operatorLogic, abstractCondition);
            }
            else if (Enum.TryParse<RequestConditionOperatorScalarWithScalarV3>(op, true, out var operatorScalar))
            {
                condition = CreateConditionScalarWithScalar(ref reader, options, operatorScalar, abstractCondition);
            }
            else if (Enum.TryParse<RequestConditionOperatorScalarWithScalarsV3>(op, true, out var operatorScalars))
            {
                condition = CreateConditionScalarWithScalars(ref reader, options, operatorScalars, abstractCondition);
            }
            else if (Enum.TryParse<RequestConditionOperatorScalarsWithScalarsV3>(op, true, out var operatorScalarsWithScalars))
            {
                condition = CreateConditionScalarsWithScalars(ref reader, options, operatorScalarsWithScalars, abstractCondition);
            }
            else
            {
                // A missing operator fails every TryParse as well and ends here, with the operator
                // shown as empty text.
                throw ApiExceptionV3.CreateInputErrorException("Unknown operator '{0}'.", op);
            }

            return condition;
        }


        private RequestConditionLogicV3 CreateConditionLogic (ref Utf8JsonReader reader, JsonSerializerOptions options, RequestConditionOperatorLogicV3 operatorLogic, RequestConditionV3_ForDeserializationOnly abstractCondition)
        {
            // Exactly one of 'condition' and a non-empty 'conditions' must be given. An empty
            // 'conditions' array counts as absent, so 'conditions': [] alone fails, while a
            // 'condition' next to an empty 'conditions' is accepted.
            if (abstractCondition.Condition == null)
            {
                if (abstractCondition.Conditions == null || abstractCondition.Conditions.Count == 0)
                {
                    throw ApiExceptionV3.CreateInputErrorException("Missing 'condition' or 'conditions'.");
                }
            }

            if (abstractCondition.Condition != null && abstractCondition.Conditions != null && abstractCondition.Conditions.Count > 0)
            {
                throw ApiExceptionV3.CreateInputErrorException("Specifying both 'condition' and 'conditions' is not allowed.");
            }

            // A non-empty 'conditions' list is used as is; otherwise the single 'condition' child
            // is wrapped in a list.
            var listOfConditions = abstractCondition.Conditions != null && abstractCondition.Conditions.Count > 0 ? abstractCondition.Conditions : new List<RequestConditionV3> { abstractCondition.Condition! };

            var conditionLogic = new RequestConditionLogicV3
                                {
                                    Operator = operatorLogic,
                                    Conditions = listOfConditions,
                                    Options = abstractCondition.Options,
                                };
            return conditionLogic;
        }



        private bool JsonElementIsScalarValue (JsonElement jsonElement)
        {
            var valueKind = jsonElement.ValueKind;
            // JSON null counts as a scalar, while arrays, objects and an absent value (a default
            // JsonElement with ValueKind Undefined) do not.
            return valueKind == JsonValueKind.Number ||
                   valueKind == JsonValueKind.String ||
                   valueKind == JsonValueKind.True || valueKind == JsonValueKind.False ||
                   valueKind == JsonValueKind.Null;
        }

        private bool IsListOfScalarValues (List<JsonElement>? jsonElements)
        {
            // A null or empty list is not a list of scalars, so 'values': [] is rejected.
            if (jsonElements == null || jsonElements.Count == 0)
            {
                return false;
            }

            // A single nested array or object anywhere in the list fails the whole check.
            return jsonElements.All(v => JsonElementIsScalarValue(v));
        }



        private RequestConditionScalarWithScalarV3 CreateConditionScalarWithScalar (ref Utf8JsonReader reader, JsonSerializerOptions options, RequestConditionOperatorScalarWithScalarV3 operatorScalar, RequestConditionV3_ForDeserializationOnly abstractCondition)
        {
            if (string.IsNullOrWhiteSpace(abstractCondition.Property))
            {
                throw ApiExceptionV3.CreateInputErrorException("Missing 'property'.");
            }

            // An omitted 'value' leaves Value as a default JsonElement, which fails this check and
            // gives the scalar-value error.
            if (!JsonElementIsScalarValue(abstractCondition.Value))
            {
                throw ApiExceptionV3.CreateInputErrorException("Condition for property '{0}' must contains a scalar value.", abstractCondition.Property!);
            }

            var condition = new RequestConditionScalarWithScalarV3
                            {
                                Operator = operatorScalar,
                                Property = abstractCondition.Property,
                                Value = abstractCondition.Value,
                                Options = abstractCondition.Options,
                            };
            return condition;
        }



        private RequestConditionScalarWithScalarsV3 CreateConditionScalarWithScalars (ref Utf8JsonReader reader, JsonSerializerOptions options, RequestConditionOperatorScalarWithScalarsV3 operatorScalars, RequestConditionV3_ForDeserializationOnly abstractCondition)
        {
            if (string.IsNullOrWhiteSpace(abstractCondition.Property))
            {
                throw ApiExceptionV3.CreateInputErrorException("Missing 'property'.");
            }

            if (!IsListOfScalarValues(abstractCondition.Values))
            {
                throw ApiExceptionV3.CreateInputErrorException("Condition for property '{0}' must contains an array of scalars.", abstractCondition.Property!);
            }

            // IsListOfScalarValues has already rejected a null or empty Values, so the ! is backed
            // by that check.
            var hashSetOfValues = new HashSet<object>(abstractCondition.Values!.Select(v => (object)v));
            var condition = new RequestConditionScalarWithScalarsV3
                            {
                                Operator = operatorScalars,
                                Property = abstractCondition.Property,
                                Values = hashSetOfValues,
                                Options = abstractCondition.Options,
                            };
            return condition;
        }



        /// <summary>
        /// Built like the scalar-with-scalars case, differing only in the operator enum and the
        /// class created.
        /// </summary>
        private RequestConditionV3 CreateConditionScalarsWithScalars (ref Utf8JsonReader reader, JsonSerializerOptions options, RequestConditionOperatorScalarsWithScalarsV3 operatorScalarsWithScalars, RequestConditionV3_ForDeserializationOnly abstractCondition)
        {
            if (string.IsNullOrWhiteSpace(abstractCondition.Property))
            {
                throw ApiExceptionV3.CreateInputErrorException("Missing 'property'.");
            }

            if (!IsListOfScalarValues(abstractCondition.Values))
            {
                throw ApiExceptionV3.CreateInputErrorException("Condition for property '{0}' must contains an array of scalars.", abstractCondition.Property!);
            }


            var hashSetOfValues = new HashSet<object>(abstractCondition.Values!.Select(v => (object)v));
            var condition = new RequestConditionScalarsWithScalarsV3
                            {
                                Operator = operatorScalarsWithScalars,
                                Property = abstractCondition.Property,
                                Values = hashSetOfValues,
                                Options = abstractCondition.Options,
                            };
            return condition;
        }
    }



    /// <summary>
    /// Abstract base for all condition kinds; only Options is shared, and each subclass carries its
    /// own operator type.
    /// </summary>
    public abstract class RequestConditionV3
    {
        public Dictionary<string, string>? Options { get; set; }
    }

    /// <summary>
    /// Union of the fields of every condition kind, used only as the first step of reading; which
    /// fields matter depends on the operator.
    /// </summary>
    public class RequestConditionV3_ForDeserializationOnly
    {
        /// <summary>
        /// Kept as text so that it can be matched against several operator enums.
        /// </summary>
        public string Operator { get; set; }

        public string? Property { get; set; }

        public RequestConditionV3? Condition { get; set; }

        public List<RequestConditionV3>? Conditions { get; set; }

        public Dictionary<string, string>? Options { get; set; }

        /// <summary>
        /// A JsonElement rather than a typed value, so any scalar kind can be checked and kept
        /// without converting it.
        /// </summary>
        public JsonElement Value { get; set; }

        public List<JsonElement>? Values { get; set; }
    }

    public class RequestConditionLogicV3 : RequestConditionV3
    {
        public RequestConditionOperatorLogicV3 Operator { get; set; }

        /// <summary>
        /// Holds the 'conditions' list as given, or a one-item list made from 'condition'.
        /// </summary>
        public List<RequestConditionV3> Conditions { get; set; }
    }
}
