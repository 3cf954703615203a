namespace RALROVO.Core.RemoteAccess
{
	/// <summary>
	/// Запись HTTP запроса/ответа типа multipart/formdata
	/// </summary>
	public class HttpMultipartFormData
	{
		/// <summary>
		/// Название
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Имя файла(для поля-файла)
		/// </summary>
		public string Filename { get; set; }

		/// <summary>
		/// Тип содержимого
		/// </summary>
		public string ContentType { get; set; }

		/// <summary>
		/// Содержимое
		/// </summary>
		public byte[] Content { get; set; }
	}
}
