/*
 * Reads and writes an application permission: an application name, a list of right strings and a
 * list of AmAppPermissionCondition objects. Read sends each key to a scalar, list-of-scalars or
 * list-of-objects deserializer on the read context. Write uses the matching serializer calls in
 * index order. The condition element type has its own Read and Write.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
    public static class AmAppPermission_Def
    {
        public const string Name = "AmAppPermission";
        
        public const int Application_Index = 0;
        public const string Application_JsonName = "application";

        public const int Rights_Index = 1;
        public const string Rights_JsonName = "rights";

        public const int Conditions_Index = 2;
        public const string Conditions_JsonName = "conditions";
        
        /// <summary>
        /// Maps application to 0, rights to 1 and conditions to 2; Write passes each index to the
        /// context along with the property.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { AmAppPermission_Def.Application_JsonName, AmAppPermission_Def.Application_Index },
            { AmAppPermission_Def.Rights_JsonName, AmAppPermission_Def.Rights_Index },
            { AmAppPermission_Def.Conditions_JsonName, AmAppPermission_Def.Conditions_Index },
        });
        
    }
    public class AmAppPermission: IStjSerializable
    {
        public virtual NullableStruct<string> Application { get; set; }
        /// <summary>
        /// Both lists are wrapped in NullableStruct like the scalar Application, so a list property
        /// is handled as a single value.
        /// </summary>
        public virtual NullableStruct<List<string>> Rights { get; set; }
        public virtual NullableStruct<List<AmAppPermissionCondition>> Conditions { get; set; }
        
        public AmAppPermission()
        {
        }
        
        public virtual string GetAlias()
        {
            return AmAppPermission_Def.Name;
        }
        
        public virtual System.Collections.ObjectModel.ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmAppPermission_Def.Properties;
        }
        
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }
                reader.Read();
                
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();

                    switch (propName)
                    {
                        case AmAppPermission_Def.Application_JsonName:
                        {
                            this.Application = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        }
                        case AmAppPermission_Def.Rights_JsonName:
                        {
                            // StjScalarRW.ReadStringNullable is passed as the reader for each
                            // element of the rights array.
                            this.Rights = context.DeserializeListOfScalars<string>(ref reader, StjScalarRW.ReadStringNullable);
                            break;
                        }
                        case AmAppPermission_Def.Conditions_JsonName:
                        {
                            // The element type, AmAppPermissionCondition, is an IStjSerializable
                            // with its own Read and Write, which follow this one.
                            this.Conditions = context.DeserializeListOfObjects<AmAppPermissionCondition>(ref reader);
                            break;
                        }
                        default:
                        {
                            // For {"application":"a","extra":[1,2]} only Application is set; the
                            // array under "extra" is stepped over whole.
                            reader.Skip();
                            break;
                        }
                    }
                    propName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Reports the failure with this type's alias and the key in progress, so an error
                // inside a condition list is tied to "conditions".
                context.RethrowException(ex, AmAppPermission_Def.Name, propName);
            }
        }
        
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            context.SerializeProperty<string>(writer, AmAppPermission_Def.Application_JsonName, AmAppPermission_Def.Application_Index, this.Application, (v) => StjScalarRW.Write(writer, context, v));
            // The per-element callback, StjScalarRW.Write, writes each string in the rights list.
            context.SerializeListOfScalarsProperty<string>(writer, AmAppPermission_Def.Rights_JsonName, AmAppPermission_Def.Rights_Index, this.Rights, (v) => StjScalarRW.Write(writer, context, v));
            // No callback is passed here; the object-list serializer receives only the element
            // type.
            context.SerializeListOfObjectsProperty<AmAppPermissionCondition>(writer, AmAppPermission_Def.Conditions_JsonName, AmAppPermission_Def.Conditions_Index, this.Conditions);
            writer.WriteEndObject();
        }
    }
}
