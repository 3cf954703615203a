/*
 * Parses and builds multipart/form-data bodies. Parse first reads the whole stream into one
 * growable byte array and takes the boundary and charset from the Content-Type value. It then
 * walks the bytes with a two-state machine: a boundary line opens a part, header lines fill Name,
 * Filename and ContentType, and the blank line after them slices the content up to the next
 * boundary. The local lambdas share currentOffset, currentRow, currentData and currentState, so
 * each one moves the cursor the others continue from. Encode writes the same layout into a
 * MemoryStream, and the Try helpers pick a parsed part by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using RALROVO.Core.Extensions;

namespace RALROVO.Core.RemoteAccess
{
	/// <summary>
	/// Утилита для разбора запроса в формате multipart/form-data
	/// </summary>
	public class HttpMultipartFormParser
	{
		#region Константы

		/// <summary>
		/// Two states are enough because content is never read line by line: loadContent jumps
		/// straight to the next boundary and switches back to ContentPart_0_Boundary.
		/// </summary>
		private enum ParserState
		{
			ContentPart_0_Boundary,
			ContentPart_1_Header
		}

		// Словарь слов
		private const string Eol                 = "\r\n";
		private const string Name                = "name";
		private const string Filename            = "filename";
		private const string Boundary            = "boundary";
		private const string Charset             = "charset";
		private const string ContentDisposition  = "Content-Disposition: ";
		private const string ContentDispositionValue = "form-data";
		private const string ContentType         = "Content-Type: ";
		private const string ContentTypeValue    = "multipart/form-data";
		private const string StartEndSectionMarker = "--";
		/// <summary>
		/// This is the size of each stream read, and the upper limit on the first allocation of the
		/// collected body.
		/// </summary>
		private const int DefaultBufferSize = 100000;

		#endregion

		/// <summary>
		/// Разбор запроса в формате multipart/form-data
		/// </summary>
		/// <param name="stream">Входной поток</param>
		/// <param name="contentLength">Длина содержимого входнго потока</param>
		/// <param name="contentType">Тип содержимого входного потока и кодировка</param>
		/// <param name="encoding">Кодировка входного потока(из contentType)</param>
		/// <returns>Массив разобранных данных</returns>
		public static HttpMultipartFormData[] Parse( Stream stream, int contentLength, string contentType, out Encoding encoding )
		{
			var result = new List<HttpMultipartFormData>();
			encoding = Encoding.UTF8;

			// A non-positive length is treated as unknown. The body is still read until the stream
			// ends; this value only sizes the first allocation.
			if (contentLength <= 0)
				contentLength = DefaultBufferSize;

			// Чтение потока по кусочкам
			var buffer = new byte[DefaultBufferSize];
			var streamBytes = new byte[Math.Min(contentLength, DefaultBufferSize)];
			var streamBytesRealLength = 0;

			var dataLength = 0;
			do {
				dataLength = stream.Read(buffer, 0, buffer.Length);
				if (dataLength > 0) {
					// Capacity at least doubles when the array is full. For example, 100000 bytes
					// holding 90000 that receive 20000 more grow to 200000, which keeps copying
					// linear overall.
					if (streamBytesRealLength+dataLength > streamBytes.Length)
						Array.Resize(ref streamBytes, Math.Max(streamBytes.Length*2, streamBytesRealLength+dataLength));
					Array.Copy(buffer, 0, streamBytes, streamBytesRealLength, dataLength);
					streamBytesRealLength += dataLength;
				}
			} while (dataLength > 0);

			HttpMultipartFormData currentData = null;
			bool defaultSectionLoaded = false;
			var currentOffset = 0;
			byte[] currentRow = null;
			var currentState = ParserState.ContentPart_0_Boundary;

			// Получаем граничное слово (boundary)
			var boundaryTag = "";
			// For 'multipart/form-data; boundary=abc', the boundary piece is trimmed to
			// 'boundary=abc', and the text after 'boundary=' gives 'abc'.
			if (contentType.Contains(Boundary))
			{
				foreach (var s in contentType.Split(';'))
				{
					if (s.Contains(Boundary))
					{
						var trimmed = s.Trim();
						boundaryTag += trimmed.Substring(trimmed.IndexOf(Boundary)+Boundary.Length+1);
					}

					else if (s.Contains(Charset))
					{
						var trimmed = s.Trim();
						var charsetEncoding = Encoding.GetEncoding(trimmed.Substring(trimmed.IndexOf(Boundary)+Boundary.Length + 1));
						if (charsetEncoding != null)
							encoding = charsetEncoding;
					}
				}
			}
			// Surrounding quotes are stripped, then '--' is prepended, because body lines carry
			// the boundary with that prefix.
			if (boundaryTag.StartsWith("\"") && boundaryTag.EndsWith("\""))
				boundaryTag = boundaryTag.Substring(1, boundaryTag.Length - 2);
			boundaryTag = StartEndSectionMarker + boundaryTag;
			// Separators are matched as bytes in the chosen encoding, so the body is never decoded
			// as a whole.
			var eolDelimiter = encoding.GetBytes( Eol );
			var boundaryBytes = encoding.GetBytes( boundaryTag );

			Action getRowFromBuffer = () => {
				// The search looks for CRLF from the cursor within the filled part of the array.
				// The row excludes the CRLF, and the cursor moves past it. When no CRLF is found,
				// the cursor becomes -1, which ends the main loop.
				var eoloffset = streamBytes.IndexOfSubArray( eolDelimiter, currentOffset, streamBytesRealLength-currentOffset-1 );
				if (eoloffset == -1) {
					currentOffset = -1;
					currentRow = null;
					return;
				}
				currentRow = streamBytes.ExtractBytes( currentOffset, eoloffset-currentOffset );
				currentOffset = eoloffset + eolDelimiter.Length;
			};

			Func<bool> isNullOrEmptyRow = () => {
				return currentRow.Length == 0;
			};

			Func<string, string> extractValue = (source) => {
				var index = source.Trim().IndexOf('=');
				// The '=' position comes from the trimmed part but is applied to the untrimmed
				// one. Split parts keep the space after ';', so for ' name="x"' the index 4 plus 2
				// lands on the opening quote at 6, and Trim leaves x.
				return (index < 0) ? "" : source.Substring( index+2 ).Trim('\"');
			};

			Action loadContent = () => {
				// Content is taken as raw bytes up to the next boundary, minus the CRLF before it,
				// so 'hi\r\n--abc' gives 'hi'. Parsing fails if the boundary is missing or sits
				// closer than one CRLF. The cursor stops on the boundary, so the next row read is
				// that boundary line.
				var boundaryOffset = streamBytes.IndexOfSubArray(boundaryBytes, currentOffset, streamBytesRealLength-currentOffset-1);
				if (boundaryOffset < 0 || boundaryOffset-currentOffset < eolDelimiter.Length)
					throw new ArgumentException( "Boundary tag was expected" );
				currentData.Content = streamBytes.ExtractBytes( currentOffset, boundaryOffset-currentOffset-eolDelimiter.Length );
				currentOffset = boundaryOffset;
				currentState = ParserState.ContentPart_0_Boundary;
			};

			while (currentOffset != -1)
			{
				getRowFromBuffer();
				if (currentRow == null)
					continue;

				switch (currentState) {
					// A finished part is stored only when the next boundary line is reached, so a
					// part counts once a boundary or the closing line follows it.
					case ParserState.ContentPart_0_Boundary:
						if (currentData != null)
							result.Add( currentData );
						var boundaryRow = currentRow.ExtractString(0, currentRow.Length, encoding, false);
						if ( boundaryRow == boundaryTag ) {
							currentState = ParserState.ContentPart_1_Header;
							currentData = new HttpMultipartFormData();
							continue;
						}

						// The closing '--boundary--' line is accepted and scanning continues. Any
						// other text here is rejected.
						if ( boundaryRow == boundaryTag + StartEndSectionMarker )
							continue;

						throw new ArgumentException( "Boundary tag was expected" );

					case ParserState.ContentPart_1_Header:
						// A blank line ends the headers. defaultSectionLoaded stays true once any
						// part has had a Content-Disposition header.
						if (isNullOrEmptyRow()) {
							if ( !defaultSectionLoaded )
								throw new ArgumentException( "Content-Disposition tag was expected" );

							loadContent.Invoke();
							continue;
						}

						var row = currentRow.ExtractString(0, currentRow.Length, encoding, false);
						if ( row.StartsWith( ContentDisposition ) ) {
							defaultSectionLoaded = true;

							// Разбираем элементы
							var parts = row.Split(';');
							foreach (var part in parts)
							{
								// 'filename' doesn't start with 'name', so the two checks can't
								// both match one part.
								if (part.Trim().StartsWith(Name))
									currentData.Name = extractValue( part );

								else if (part.Trim().StartsWith(Filename))
									currentData.Filename = extractValue( part );
							}
						}
						else if ( row.StartsWith( ContentType ) ) {
							// Header names match case-sensitively and need exactly one space after
							// the colon. Other headers are ignored.
							currentData.ContentType = row.Remove( 0, ContentType.Length );
						}
						break;
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// Упаковать HttpMultipartFormData в байтовый поток
		/// </summary>
		/// <param name="inputData">Входные данные в формате HttpMultipartFormData</param>
		/// <param name="encoding">Кодировка</param>
		/// <param name="contentLength">Длина содержимого потока</param>
		/// <param name="contentTypeHeaderValue">Заголовок HTTP-запроса, содержащий тип запроса и кодировку</param>
		/// <returns>Упакованный входной поток</returns>
		public static Stream Encode(HttpMultipartFormData[] inputData, Encoding encoding, out int contentLength, out MediaTypeHeaderValue contentTypeHeaderValue)
		{
			contentTypeHeaderValue = new MediaTypeHeaderValue(ContentTypeValue);
			// The boundary is the 32 hex digits of a new Guid padded on the left to 40 characters,
			// which gives eight leading dashes.
			string boundary = Guid.NewGuid().ToString("N").PadLeft(40, '-');
			contentTypeHeaderValue.Parameters.Add(new NameValueHeaderValue(Boundary, boundary));

			var resultStream = new MemoryStream();

			Action<byte[]> appendBytes = (b) => {
				resultStream.Write(b, 0, b.Length);
			};

			var eol = encoding.GetBytes(Eol);
			var boundaryBytes = encoding.GetBytes(StartEndSectionMarker + boundary);

			// Each part is written as CRLF, header lines each ending in CRLF, a blank CRLF, the
			// content, CRLF, then the boundary again. The body starts with the first boundary, and
			// each part's leading CRLF ends the boundary line before it.
			appendBytes( boundaryBytes );
			foreach (var data in inputData) {
				appendBytes( eol );
				// Write header
				var dispositionHeader = ContentDisposition + ContentDispositionValue + "; " + $"{Name}=\"{data.Name}\"";
				if (!string.IsNullOrEmpty(data.Filename))
					dispositionHeader += $"; {Filename}=\"{data.Filename}\"";
				appendBytes( encoding.GetBytes( dispositionHeader ) );
				appendBytes( eol );

				// Write ContentType header
				if ( !string.IsNullOrEmpty( data.ContentType ) ) {
					appendBytes( encoding.GetBytes( $"{ContentType}{data.ContentType}" ) );
					appendBytes( eol );
				}

				appendBytes( eol );

				// Write content
				appendBytes( data.Content );
				appendBytes( eol );

				// Write separator
				appendBytes( boundaryBytes );
			}

			// Adding '--' right after the last boundary forms the closing line that Parse accepts.
			appendBytes( encoding.GetBytes( StartEndSectionMarker ) );
			appendBytes( eol );

			// The length is captured and the position rewound, so the caller reads from the start.
			contentLength = (int)resultStream.Length;
			resultStream.Position = 0;

			return resultStream;
		}

		/// <summary>
		/// Попытаться получить Guid из поля multipart/formdata
		/// </summary>
		/// <param name="inputData">Входные данные</param>
		/// <param name="key">Ключ</param>
		/// <param name="encoding">Кодировка</param>
		/// <param name="guid">Результат</param>
		/// <returns>Удалось ли получить Guid</returns>
		public static bool TryParseToGuid(HttpMultipartFormData[] inputData, String key, Encoding encoding, out Guid guid)
		{
			guid = Guid.Empty;
			// Content is decoded with the given encoding before Guid.TryParse. guid stays
			// Guid.Empty when no matching part exists.
			return
				TryGetHttpMultipartFormData(inputData, key, out var contentData) &&
				Guid.TryParse(encoding.GetString(contentData.Content), out guid);
		}

		/// <summary>
		/// Попытаться получить объект HttpMultipartFormData
		/// </summary>
		/// <param name="inputData">Входные данные</param>
		/// <param name="key">Ключ</param>
		/// <param name="result">Результат</param>
		/// <returns>Удалось ли получить HttpMultipartFormData</returns>
		public static bool TryGetHttpMultipartFormData(HttpMultipartFormData[] inputData, String key, out HttpMultipartFormData result)
		{
			// Names match ignoring case, parts without content are skipped, and the first
			// remaining match wins.
			result =
				inputData
					.Where(
						x => x.Name.Equals(key, StringComparison.InvariantCultureIgnoreCase) &&
							 x.Content != null)
					.FirstOrDefault();

			return result != null;
		}

	}
}
