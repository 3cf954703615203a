using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.Service.Shared.Rest.V3
{
	/// <summary>
	/// Paging state shared by requests and responses; the response carries the state to send with
	/// the next request.
	/// </summary>
	public class RequestResponseSegmentation : IStjSerializable
	{
		/// <summary>
		/// Telnelia identification of current DataSet processing.
		/// 
		/// Response provides information about remaining the data and about possibility to continue. 
		/// Next request must contain this state to continue.
		/// Just a random string containing alphanumeric characters and slashs.
		///
		/// The string will be opaque for API caller and will be used only to continue.
		/// </summary>
		public string RequestState { get; set; }

#pragma warning disable 618
		[System.Obsolete("Use RequestState instead. HistoryState will be working some time due to compatibility for Telnelia (probably only for API api/v3/get/history).")]
		public string HistoryState { get; set; }

		[System.Obsolete("Po odstraneni ze soucasneho CI vyhodime")]
		public string ServerState { get; set; }
#pragma warning restore 618
		#region Implementation of IStjSerializable

		public string GetAlias()
		{
			return null;
		}

		public ReadOnlyDictionary<string, int> GetDefinition()
		{
			return null;
		}

		/// <summary>
		/// Reading is not supported, so this type cannot be deserialized through IStjSerializable.
		/// </summary>
		public void Read(ref Utf8JsonReader reader, StjReadContext context)
		{
			throw new System.NotImplementedException();
		}

		public void Write(Utf8JsonWriter writer, StjWriteContext context)
		{
#pragma warning disable 618
			writer.WriteStartObject();
			// requestState is always written, as JSON null when RequestState is null; HistoryState
			// is never written.
			writer.WriteString("requestState", RequestState);

			//To compatibility with Telnelia for some time.
			if (!string.IsNullOrEmpty(ServerState))
			{
				writer.WriteString("serverState", ServerState);
			}

			writer.WriteEndObject();
#pragma warning restore 618
		}

		#endregion Implementation of IStjSerializable
	}
}
