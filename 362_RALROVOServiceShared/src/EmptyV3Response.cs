/*
 * Writes an empty JSON object, reads nothing and returns no definition; every member is virtual
 * and may be overridden.
 */
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.Service.Shared
{
	public class EmptyV3Response : IStjSerializable
	{
		 
		public EmptyV3Response()
		{
	
		}
			 
		public virtual string GetAlias()
		{
			return "EmptyV3Response";
		}
		
		public virtual ReadOnlyDictionary<string, int> GetDefinition()
		{
			return null;
		}
		
		public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			 
		}
		
		public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
			// Both calls are needed to produce {} rather than nothing.
			writer.WriteStartObject();
			writer.WriteEndObject();
		}
	}
}
