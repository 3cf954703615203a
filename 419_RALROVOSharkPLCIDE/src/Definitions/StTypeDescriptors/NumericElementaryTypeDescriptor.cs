/*
 * Adds a fixed number range and an integer flag to an elementary type descriptor. Both are set
 * once in the constructor and have private setters, and GetNumberRange hands them back together in
 * one call.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.Compiler.STLib;
using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
	[PartNotDiscoverable]
	public class NumericElementaryTypeDescriptor : ElementaryTypeDescriptor, INumericTypeDescriptor
	{
		#region Constructors
		public NumericElementaryTypeDescriptor(ElementaryType type, double minValue, double maxValue, bool isInteger)
			: base(type)
		{
			IsInteger = isInteger;
			// Item1 holds the minimum and Item2 the maximum, stored in the order given.
			Range = new Tuple<double, double>(minValue, maxValue);
		}

		#endregion Constructors

		#region methods

		public void GetNumberRange(out Tuple<double, double> range, out bool isInteger)
		{
			range = Range;
			isInteger = IsInteger;
		}

		#endregion methods

		#region properties

		public bool IsInteger { get; private set; }

		public Tuple<double, double> Range { get; private set; }

		#endregion properties
	}
}
