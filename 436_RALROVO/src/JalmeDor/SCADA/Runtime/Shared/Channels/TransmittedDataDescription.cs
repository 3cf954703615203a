/*
 * Describes one piece of channel traffic for diagnostics, as a byte slice, as formatted text or as
 * a bare comment.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels {
	/// <summary>
	/// Description of transmitted data supporting diagnostics by channel designer.
	/// </summary>
	public struct TransmittedDataDescription {
		public TransmittedDataDirection Direction;

		public byte[] RawData;

		/// <summary>
		/// The bytes are RawData from RawDataOffset for RawDataLength items; the array reference is
		/// stored, not copied.
		/// </summary>
		public int RawDataOffset;
		public int RawDataLength;

		public string FormattedData;
		public string Comment;

		public TransmittedDataDescription (TransmittedDataDirection direction, byte[] rawData, int rawDataOffset, int rawDataLength, string comment) {
			Direction = direction;
			RawData = rawData;
			RawDataOffset = rawDataOffset;
			RawDataLength = rawDataLength;
			FormattedData = null;
			Comment = comment;
			}
        
        /// <summary>
        /// Text form: no raw bytes, with offset and length left at zero.
        /// </summary>
        public TransmittedDataDescription(TransmittedDataDirection direction, string formattedData, string comment) {
            Direction = direction;
            RawData = null;
            RawDataOffset = 0;
            RawDataLength = 0;
            FormattedData = formattedData;
            Comment = comment;
        }


		/// <summary>
		/// Comment-only entry: direction is JustComment and no data is attached.
		/// </summary>
		public TransmittedDataDescription (string comment) {
			Direction = TransmittedDataDirection.JustComment;
			RawData = null;
			RawDataOffset = 0;
			RawDataLength = 0;
			FormattedData = null;
			Comment = comment;
			}
		}
	}
