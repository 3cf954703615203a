using System;
using System.Linq;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using variable = RALROVO.SharkPLC.Compiler.STLib.Variable;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using System.CodeDom.Compiler;
using RALROVO.SharkPLC.Compiler.ModuleLib.ModuleComponents;
using RALROVO.SharkPLC.Compiler.ModuleLib;
using RALROVO.SharkPLC.Compiler.GeneratedCode;
using RALROVO.Core.Extensions;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.ImageParser.Utilities
{
    public class InitValHelpers
    {
        /// <summary>
        /// Keeps sub-data, unwrapped type and offset of the original value and replaces only the
        /// data, so the copy sits at the same place in the image.
        /// </summary>
        private static Value CloneWithNewData(Value value, object data)
        {
            return Value.Create(value.SubData, value.Type.Unwrap<DataTypeSection>(), data, value.Offset);
        }

        /// <summary>
        /// Returns null when the initializer holds no numeric, real, enum or string value, or when
        /// a numeric value meets a type none of the integer branches handle; callers store that
        /// null in place of the old value.
        /// </summary>
        private static Value UpdateData(Value value, SimpleInitialvalue valueToSet)
        {
            if (valueToSet.NumericValue.HasValue)
            {
                var unwrappedType = value.Type.Unwrap<DataTypeSection>();

                // The explicit casts from decimal throw OverflowException when the user value does
                // not fit, for example 300 into an 8-bit unsigned type.
                if (unwrappedType is Uint8Section) return CloneWithNewData(value, (Byte)valueToSet.NumericValue.Value);
                if (unwrappedType is Uint16Section) return CloneWithNewData(value, (UInt16)valueToSet.NumericValue.Value);
                if (unwrappedType is Uint32Section) return CloneWithNewData(value, (UInt32)valueToSet.NumericValue.Value);
                if (unwrappedType is Uint64Section) return CloneWithNewData(value, (UInt64)valueToSet.NumericValue.Value);

                if (unwrappedType is Sint8Section) return CloneWithNewData(value, (SByte)valueToSet.NumericValue.Value);
                if (unwrappedType is Sint16Section) return CloneWithNewData(value, (Int16)valueToSet.NumericValue.Value);
                if (unwrappedType is Sint32Section) return CloneWithNewData(value, (Int32)valueToSet.NumericValue.Value);
                if (unwrappedType is Sint64Section) return CloneWithNewData(value, (Int64)valueToSet.NumericValue.Value);
            }
            else if (valueToSet.RealValue.HasValue)
            {
                // This checks the wrapped type, not the unwrapped one, so a float type behind a
                // wrapper falls through and is stored as a double.
                if (value.Type is Float32Section) return CloneWithNewData(value, (Single)valueToSet.RealValue);
                return CloneWithNewData(value, valueToSet.RealValue);
            }
            else if (valueToSet.EnumValue != null)
            {
                // Enum names are compared case-sensitively here, and a name that is not in the
                // list gives the default ValueName, so its value 0.
                int newValue = (value.Type as EnumSection).ValueNames.Where(x => x.Name == valueToSet.EnumValue.Value).FirstOrDefault().Val;

                return CloneWithNewData(value, newValue);
            }
            else if (valueToSet.StringValue != null)
            {
                return CloneWithNewData(value, valueToSet.StringValue);
            }

            return null;
        }

        /// <summary>
        /// MergeValues method merge two values depending if these two values are composite with type FB, STRUCT, ARRAY or they are simple with
        /// type Section + Metadata. The InitialValue merged is the value from the user. The base value "baseValue" represents the value from
        /// the image file.
        /// </summary>
        /// <param name="baseValue">The value that will be merged with the initial value.</param>
        /// <param name="merged">The initial value from the user.</param>
        /// <returns>
        /// The new merged value
        /// </returns>
        public static Value MergeValues(Value baseValue, InitialValue merged)
        {
            //If we have FB type and we want to merge it with a Structinitalvalue
            //Note:The FB in merged is a structinitialvalue because
            //     Curently, the only place, where the FB type can be specified usign SimpleInitalValue (specified)
            //     is when the FB is a subtype(Derrived FB) of other FB.
            if ((baseValue.Type as FBSection) != null && baseValue.SubData != null && (merged as StructInitialvalue) != null)
            {
                // FB fields are matched by name ignoring case, and fields with no initializer keep
                // the data read from the image.
                var structValue = merged as StructInitialvalue;
                var binType = (baseValue.Type as FBSection);

                int j = 0;
                // A derived FB keeps its parent's data in slot 0, so its own fields start at index
                // 1; the same struct initializer is merged into the parent first so inherited
                // fields can be set by name.
                if (binType.ParentFB != null)
                {
                    baseValue.SubData[0] = MergeValues(baseValue.SubData[0], structValue);
                    j = 1;
                }

                //For each component of this value(structure values)
                for (int i = 0; i < binType.Fields.Count; i++)
                {
                    var initializer = structValue.Values.Where(z => z.FieldName.Value.ToLowerInvariant() == binType.Fields[i].Name.ToLowerInvariant()).FirstOrDefault();
                    // FieldName is checked instead of the result itself, which only works if the
                    // initializer entry is a value type whose default has a null FieldName.
                    if (initializer.FieldName != null)
                    {
                        if (initializer.Value is StructInitialvalue)
                        {
                            //If the initializer is STRUCT, ARRAY or FB the method recursively calls with the new value for merging(The structure inside the structure)
                            baseValue.SubData[i + j] = MergeValues(baseValue.SubData[i + j], initializer.Value);
                        }
                        else if (initializer.Value is ArrayInitialvalue)
                        {
                            baseValue.SubData[i + j] = MergeValues(baseValue.SubData[i + j], initializer.Value);
                        }
                        else if (initializer.Value is SimpleInitialvalue)
                        {
                            var simpleValue = initializer.Value as SimpleInitialvalue;
                            //If the initializer is simple value we update the data of the current value.
                            baseValue.SubData[i + j] = UpdateData(baseValue.SubData[i + j], simpleValue);
                        }
                    }
                }
            }
            // Not an else-if, yet a value cannot be both an FB and a struct section, so at most
            // one composite branch runs.
            if ((baseValue.Type as StructSection) != null && baseValue.SubData != null && (merged as StructInitialvalue) != null)
            {
                var structValue = merged as StructInitialvalue;
                var binType = (baseValue.Type as StructSection);

                //For each component of this value(structure values)
                for (int i = 0; i < binType.Fields.Count; i++)
                {
                    var initializer = structValue.Values.Where(z => z.FieldName.Value.ToLowerInvariant() == binType.Fields[i].Name.ToLowerInvariant()).FirstOrDefault();
                    if (initializer.FieldName != null)
                    {
                        if (initializer.Value is StructInitialvalue)
                        {
                            //If the initializer is STRUCT, ARRAY or FB the method recursively calls with the new value for merging(The structure inside the structure)
                            baseValue.SubData[i] = MergeValues(baseValue.SubData[i], initializer.Value);
                        }
                        else if (initializer.Value is ArrayInitialvalue)
                        {
                            baseValue.SubData[i] = MergeValues(baseValue.SubData[i], initializer.Value);
                        }
                        else if (initializer.Value is SimpleInitialvalue)
                        {
                            var simpleValue = initializer.Value as SimpleInitialvalue;
                            //If the initializer is simple value we update the data of the current value.
                            baseValue.SubData[i] = UpdateData(baseValue.SubData[i], simpleValue);
                        }
                    }
                }
            }

            // Each initializer entry covers as many elements as its Arity; elements beyond the
            // initializer keep the data read from the image.
            if ((baseValue.Type as ArraySection) != null && baseValue.SubData != null && (merged as ArrayInitialvalue) != null)
            {
                var arrayValue = merged as ArrayInitialvalue;
                var binType = (baseValue.Type as ArraySection);

                //For each element of this value(array elements)
                int i = 0;
                for (int v = 0; v < arrayValue.Values.Count && i < binType.Count; v++)
                {
                    var initializer = arrayValue.Values[v];
                    for (int a = 0; a < initializer.Arity && i < binType.Count; a++, i++)
                    {
                        if (initializer.Value is StructInitialvalue)
                        {
                            //If the initializer is STRUCT, ARRAY or FB the method recursively calls with the new value for merging(The structure inside the structure)
                            baseValue.SubData[i] = MergeValues(baseValue.SubData[i], initializer.Value);
                        }
                        else if (initializer.Value is ArrayInitialvalue)
                        {
                            baseValue.SubData[i] = MergeValues(baseValue.SubData[i], initializer.Value);
                        }
                        else if (initializer.Value is SimpleInitialvalue)
                        {
                            var simpleValue = initializer.Value as SimpleInitialvalue;
                            //If the initializer is simple value we update the data of the current value.
                            baseValue.SubData[i] = UpdateData(baseValue.SubData[i], simpleValue);
                        }
                    }
                }
            }

            //If the type of value is simple - Section and the new initial value is SimpleInitialValue we just update the data without recursively going deeper
            if (baseValue.Type as PrimitiveTypeSection != null && merged as SimpleInitialvalue != null)
            {
                // The primitive case replaces the whole value and may return null, as UpdateData
                // does.
                baseValue = UpdateData(baseValue, merged as SimpleInitialvalue);
            }

            // Composite values are changed in place through their SubData, so the caller's
            // baseValue is modified as well as returned.
            return baseValue;
        }

        /// <summary>
        /// CheckValueIsInitialValue - check if initVal is the initial value for value
        /// </summary>
        /// <returns>True if the value is recognized as initialValue or false in all other cases</returns>
        public static bool CheckValueIsInitialValue(Type valueType, Value value, InitialValue initialValue)
        {
            //if the value or the output value is null
            if ((value.Data == null && value.SubData == null) || (valueType != initialValue.Type))
            {
                // Types are compared with !=, which for reference types without an overloaded
                // operator means the same instance.
                return false;
            }

            //if the initialValue is SimpleInitialvalue
            if (initialValue is SimpleInitialvalue)
            {
                var initVal = (SimpleInitialvalue)initialValue;

                //if the value data is equal to the enum, numeric, real or string data of the initialValue
                if (value.Data != null)
                {
                    // The enum name is looked up in the enum type and its number is compared with
                    // the data.
                    var enumType = value.Type.Unwrap<DataTypeSection>() as EnumSection;
                    if (initVal.EnumValue != null && enumType != null && enumType.ValueNames.Any(x => x.Name == initVal.EnumValue.Value && value.GetValueOrNullOnMismatch<Decimal>() == x.Val))
                    {
                        return true;
                    }
                    // Both numeric checks parse the data's string form, so "5" in the image equals
                    // a numeric initializer of 5.
                    if (value.GetValueOrNullOnMismatch<Decimal>().HasValue && value.GetValueOrNullOnMismatch<Decimal>() == initVal.NumericValue)
                    {
                        return true;
                    }
                    if (value.GetValueOrNullOnMismatch<Double>().HasValue && value.GetValueOrNullOnMismatch<Double>() == initVal.RealValue)
                    {
                        return true;
                    }
                    if (value.Data is string && (string)value.Data == initVal.StringValue)
                    {
                        return true;
                    }
                }
            }
            //if the initialValue is ArrayInitialvalue
            else if (initialValue is ArrayInitialvalue)
            {
                var initVal = (ArrayInitialvalue)initialValue;

                //if the initialValue is equal to value (NOT TRUE IN CASE OF ARRAY OF STRUCT)
                if (value.SubData != null && initVal.Values != null)
                {
                    // One initializer entry with Arity n covers n consecutive elements; for
                    // example, entries (7 x3, 0 x1) cover elements 0..3.
                    int currentInitialValue = 0;
                    int currentInitialArity = 0;

                    //for each element of the tree
                    for (int i = 0; i < value.SubData.Length; i++)
                    {
                        if (currentInitialValue < initVal.Values.Count)
                        {
                            //check if the current initialValue is initValue to the value
                            if (!CheckValueIsInitialValue(initVal.Values[currentInitialValue].Value.Type, value.SubData[i], initVal.Values[currentInitialValue].Value))
                            {

                                //if it is not initialValue return false
                                return false;
                            }
                            currentInitialArity++;
                            if (currentInitialArity == initVal.Values[currentInitialValue].Arity)
                            {
                                currentInitialArity = 0;
                                currentInitialValue++;
                            }
                        }
                        else
                        {
                            // More elements than the initializer covers means the value is not the
                            // initial value.
                            return false;
                        }

                    }
                    // True only if the last entry's arity was used up exactly, so an initializer
                    // longer than the array also gives false.
                    if (currentInitialValue == initVal.Values.Count)
                    {
                        return true;
                    }
                    return false;
                }
            }
            //if the initialValue is StructInitialvalue
            else if (initialValue is StructInitialvalue)
            {
                var initVal = (StructInitialvalue)initialValue;

                //if the initialValue is equal to value (NOT TRUE IN CASE OF STRUCTURE OF STRUCT)
                if (value.SubData != null && initVal.Values != null)
                {
                    // Struct entries are compared by position, not by field name, so their order
                    // must follow the field order.
                    int i = 0;
                    //for each element of the tree
                    for (; i < value.SubData.Length; i++)
                    {
                        if (i < initVal.Values.Count)
                        {
                            //check if the current initialValue is initValue to the value
                            if (!CheckValueIsInitialValue(initVal.Values[i].Value.Type, value.SubData[i], initVal.Values[i].Value))
                            {
                                //if it is not initialValue return false
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    if (i == initVal.Values.Count)
                    {
                        return true;
                    }
                    return false;
                }
            }
            else
            {
                // Any other InitialValue subtype is a caller error and is not silently treated as
                // a mismatch.
                throw new ApplicationException("Unresloved initialValue type in method RefactorCommandsImpl.CheckValueIsInitialValue");
            }
            //if value is not initialValue
            return false;
        }
    }
}
