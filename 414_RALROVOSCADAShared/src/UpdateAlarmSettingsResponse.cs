/*
 * Response for alarm settings updates that holds no data: it writes an empty JSON object, reads
 * past any properties it receives and reduces to no value.
 */
using System.Text.Json;
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System.Text.Json.Nodes;
using System.Collections.ObjectModel;
using System;
namespace RALROVO.SCADA.Shared
{
  public class UpdateAlarmSettingsResponse : IStjSerializable, IReducible<UpdateAlarmSettingsResponse>
  {
    public virtual bool HasAnySubValue
    { 
      get
      { 
        return false;
      }
    }

    /// <summary>
    /// With HasAnySubValue false here, this returns NoValue; a subclass reporting a sub value gets
    /// a fresh empty instance instead.
    /// </summary>
    public virtual NullableStruct<UpdateAlarmSettingsResponse> Reduce()
    {
      { 
        if (this.HasAnySubValue)
          return((NullableStruct<UpdateAlarmSettingsResponse>)   new UpdateAlarmSettingsResponse());
        return NullableStruct<UpdateAlarmSettingsResponse>.NoValue;
      }
    }

    
    #region Serialization
    public virtual string GetAlias()
    {
      return "UpdateAlarmSettingsResponse";
    }
    
    public virtual ReadOnlyDictionary<string, int> GetDefinition()
    {
      return UpdateAlarmSettingsResponse_Def.Properties;
    }

    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
    {
      string propName = null;
      try
      {
        if (reader.TokenType != JsonTokenType.StartObject)
          throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
        
        // For {} this lands on EndObject, and the loop never runs.
        reader.Read();
        while (reader.TokenType == JsonTokenType.PropertyName)
        {
          propName = reader.GetString();
          reader.Read();

          // Skip passes a nested object or array to its end token and leaves a plain value in
          // place, so the next Read reaches the next property or EndObject.
          reader.Skip();
          propName = null;

          reader.Read();
        }
      }
      catch (Exception e)
      {
        // propName is null unless the failure came while handling a property.
        context.RethrowException(e, "UpdateAlarmSettingsResponse", propName);
      }
    }

    
    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
      writer.WriteStartObject();
      writer.WriteEndObject();
    }
    #endregion
  }
}
