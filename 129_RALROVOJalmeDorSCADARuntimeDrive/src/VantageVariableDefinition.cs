/*
 * Describes one selectable value: a display name, a start offset and length, a data type and a
 * conversion tag. Every part can still be changed after construction through plain properties.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.VantageMeteo.Editor
{
	internal class VantageVariableDefinition
	{
		#region Private fields

		private string _Name;
		private int _Offset;
		/// <summary>
		/// Length 0 is what the "User defined" placeholder rows in the tables use.
		/// </summary>
		private int _Length;
		private VantageDataType _DataType;
		private VantageConversion _Conversion;

		#endregion

		#region Properties

        public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				_Name = value;
			}

		}

		public int Offset
		{
			get
			{
				return _Offset;
			}
			set
			{
				_Offset = value;
			}
		}
		
		public int Length
		{
			get
			{
				return _Length;
			}
			set
			{
				_Length = value;
			}
		}

		public VantageDataType DataType
		{
			get
			{
				return _DataType;
			}
			set
			{
				_DataType = value;
			}
		}

		public VantageConversion Conversion
		{
			get
			{
				return _Conversion;
			}
			set
			{
				_Conversion = value;
			}
		}
		
		#endregion

        /// <summary>
        /// Arguments come in the order name, offset, length, conversion, dataType. That is why
        /// table rows list the conversion before the data type.
        /// </summary>
        public VantageVariableDefinition(string name, int offset, int length, VantageConversion conversion, VantageDataType dataType)
		{
			_Name = name;			
			_Offset = offset;
			_Length = length;
			_DataType = dataType;
			_Conversion = conversion;
		}
	}
}
