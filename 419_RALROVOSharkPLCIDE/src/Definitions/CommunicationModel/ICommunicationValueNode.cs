using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
	/// <summary>
	/// Holds the value of one variable read from or written to the controller.
	/// </summary>
	public interface ICommunicationValueNode : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// If this is null we are struct or primitive type, otherwise we are array. For arrays
		/// at index positions where the value was not sucessfully read this member is null but 
		/// exists.
		/// </summary>
		ICommunicationValueSegment RootSegment { get; }

		ITypeDefinition Type { get; }

		IReadOnlyList<ICommunicationValueSegment> SubValuesList { get; }

		/// <summary>
		/// Time of the last successful exchange with the controller.
		/// </summary>
		DateTime LastCommunicated { get; }

		/// <summary>
		/// Stores a value read from the controller together with the moment it was read.
		/// </summary>
		void UpdateReadValue(Value value, DateTime timeStamp);

		/// <summary>
		/// Returns false when there is nothing to write; if a list is given, the segments that
		/// supplied the value are added to it.
		/// </summary>
		bool TryGetValueToWrite(out Value valueToWrite, List<ICommunicationValueSegment> sourcedSegments = null);
	}
}
