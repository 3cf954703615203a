using System;
using System.Collections.Generic;
using System.ComponentModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
	/// <summary>
	/// Part of a node's value, located by its offset and length inside the owner's memory.
	/// </summary>
	public interface ICommunicationValueSegment : INotifyPropertyChanged
	{
		/// <summary>
		/// Node that I am valid part of.
		/// </summary>
		ICommunicationValueNode Owner { get; }

		/// <summary>
		/// Get readed value
		/// </summary>
		Value Value { get; }

		/// <summary>
		/// Value to be written into controller, that may have been commited or not
		/// </summary>
		Value ValueToWrite { get; set; }

		/// <summary>
		/// Defines where in the whole Owner's memory I take part.
		/// </summary>
		int Offset { get; }

		/// <summary>
		/// Defines how much memory in Owner I currently occupy.
		/// </summary>
		int Length { get; }

		/// <summary>
		/// Depth position in the whole tree.
		/// </summary>
		int Depth { get; }

		/// <summary>
		/// Defines whether I am array pointer. If not, then -value is interpretted, 
		/// else the subvalue index (w.r.t) to Owner.Parent.Value.
		/// </summary>
		int ValueIndex { get; }

		/// <summary>
		/// Type definition that was parsed.
		/// </summary>
		ITypeDefinition Type { get; }

		/// <summary>
		/// Updates readed value and re-evaluates format representation.
		/// </summary>
		void SetValue(Value value, bool writeToChildren = true);

		/// <summary>
		/// Returns false when the segment has no pending value; if a list is given, the segments
		/// used are added to it.
		/// </summary>
		bool TryGetValueToWrite(out Value valueToWrite, List<ICommunicationValueSegment> sourcedSegments = null);
	}
}
