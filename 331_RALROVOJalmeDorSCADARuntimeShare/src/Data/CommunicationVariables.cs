/*
 * Two typed communication variables, one holding an Int64 and one holding a string, plus a
 * piecewise linear interpolation table. Each variable keeps an input value and an output value,
 * each with its own attribute data. Every typed getter goes through one getter that runs under
 * SyncRoot, and every setter goes through one locked setter. On the input side that setter can put
 * in a configured bad-communication default, and it raises the value-set handlers after the lock
 * is released. LinearInterpolation keeps two sorted point tables, one direct (measured to real)
 * and one inverse (coordinates swapped), and recomputes a slope and offset on each point whenever
 * a point is added.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
	#region Int64CommunicationVariables

	public class Int64CommunicationVariable : CommunicationVariable
	{
		/// <summary>
		/// The input and output values are kept apart, and each pairs with its own attribute field;
		/// both values are read and written only inside lock (SyncRoot).
		/// </summary>
		private Int64 m_input_value, m_output_value;
		/// <summary>
		/// This value replaces incoming input data when the bad-communication option is on; the
		/// constructor sets it to -1.
		/// </summary>
		private Int64 m_DefaultBadComm;

		public Int64 DefaultBadComm
		{
			set { m_DefaultBadComm = value; }
			get { return m_DefaultBadComm; }
		}

		// The Caldelio detection (190) makes its scratch variables without an id: they get a new one.
		public Int64CommunicationVariable(string name, string unit, ValueAccess value_access, Int64 init_value)
			: this(name, unit, value_access, init_value, Guid.NewGuid()) { }

		/// <summary>
		/// Both sides start at init_value; the bad-communication default always starts at -1
		/// whatever init_value is.
		/// </summary>
		public Int64CommunicationVariable(string name, string unit, ValueAccess value_access, Int64 init_value, Guid guid)
			: base(name, unit, value_access, guid)
		{
			m_input_value = init_value;
			m_output_value = init_value;
			m_DefaultBadComm = -1;
		}

		public override Type UnderlyingType { get { return typeof(Int64); } }

		public override object GetValue(ValueSelection type, out RuntimeValueAttributes value_data,
												ValueTransformation transformation)
		{
			return GetInt64(type, out value_data, transformation);
		}

		public override double GetDouble(ValueSelection type, out RuntimeValueAttributes value_data,
												 ValueTransformation transformation)
		{
			return GetInt64(type, out value_data, transformation);
		}

		/// <summary>
		/// Any non-zero value counts as true, so the default -1 reads as true.
		/// </summary>
		public override bool GetBool(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation)
		{
			return (0 != GetInt64(type, out value_data, transformation));
		}


		/// <summary>
		/// The transformation argument is not used here; any selection other than Input returns the
		/// output pair.
		/// </summary>
		public override Int64 GetInt64(ValueSelection type, out RuntimeValueAttributes value_data,
												 ValueTransformation transformation)
		{
			lock (SyncRoot)
			{
				if (ValueSelection.Input == type)
				{
					value_data = m_input_value_data;
					return m_input_value;
				}
				value_data = m_output_value_data;
				return m_output_value;
			}
		}

		public override string GetString(ValueSelection type, out RuntimeValueAttributes value_data,
												 ValueTransformation transformation)
		{
			return GetInt64(type, out value_data, transformation).ToString(CultureInfo.InvariantCulture);
		}

		public override void SetDoubleValue(ValueSelection type, double val, RuntimeValueAttributes value_data,
													  ValueTransformation transformation)
		{
			// The cast truncates toward zero, so 2.9 stores 2 and -2.9 stores -2.
			SetInt64Value(type, (Int64)val, value_data, transformation);
		}

		public override void SetValue(ValueSelection type, object val, RuntimeValueAttributes value_data,
												ValueTransformation transformation)
		{
			Int64 i;

			try
			{
				// Convert.ToInt64 rounds a double to the nearest even integer (2.5 gives 2, 3.5
				// gives 4) and turns null into 0; non-numeric text or an overflow drops into the
				// catch and stores 0, still with the caller's attributes.
				i = Convert.ToInt64(val);
			}
			catch
			{
				i = 0;
			}

			SetInt64Value(type, i, value_data, transformation);
		}

		public override void SetBoolValue(ValueSelection type, bool val, RuntimeValueAttributes value_data, ValueTransformation transformation)
		{
			SetInt64Value(type, val ? 1 : 0, value_data, transformation);
		}

		public override void SetInt64Value(ValueSelection type, Int64 val, RuntimeValueAttributes value_data,
													 ValueTransformation transformation)
		{
			lock (SyncRoot)
			{
				if (ValueSelection.Input == type)
				{
					// Only input writes are replaced: with the option on and the Bad bit set, the
					// stored value becomes m_DefaultBadComm (-1 unless changed), while value_data
					// is still stored as given, so readers see the default with Bad quality.
					m_input_value = (m_UseDefaultValueIfBadComm && ((value_data.Quality & ValueQuality.Bad) == ValueQuality.Bad))
										 ? m_DefaultBadComm : val;
					m_input_value_data = value_data;
                    
				}
				else
				{
					m_output_value_data = value_data;
					m_output_value = val;
				}
			}

			// Handlers run after the lock is released, so they are called without SyncRoot held.
			CallValueSetEventHandlers(type);
		}

		/// <summary>
		/// Overwrites only the input value and leaves its attribute data as it was; it takes no
		/// lock and calls no handlers.
		/// </summary>
		protected override void SetDefaultBadCommValue()
		{
			m_input_value = m_DefaultBadComm;
		}

		public override void SetStringValue(ValueSelection type, string val, RuntimeValueAttributes value_data,
													  ValueTransformation transformation)
		{
			// Text is parsed through SetValue, so a string that cannot be converted is stored as
			// 0.
			SetValue(type, val, value_data, transformation);
		}

		public override string GetStringForStorage(out RuntimeValueAttributes value_data)
		{
			lock (SyncRoot)
			{
				value_data = m_input_value_data;
				// Only the input value and its attributes are persisted, written as
				// culture-independent XML number text.
				return XmlConvert.ToString(m_input_value);
			}
		}

		public override void SetFromStorageString(string val, RuntimeValueAttributes value_data)
		{
			lock (SyncRoot)
			{
				m_input_value_data = value_data;
				// XmlConvert.ToInt64 throws on text that is not a valid integer in range.
				m_input_value = XmlConvert.ToInt64(val);
			}
		}

		public override string GetDefaultValueIfBadCommStringForStorage()
		{
			return XmlConvert.ToString(m_DefaultBadComm);
		}

		public override void SetDefaultValueIfBadCommFromStorageString(string val)
		{
			m_DefaultBadComm = XmlConvert.ToInt64(val);
		}

		public override object GetDefaultValueIfBadComm()
		{
			return m_DefaultBadComm;
		}

		/// <summary>
		/// Only a boxed Int64 unboxes here; a boxed int, any other type or null throws, the catch
		/// swallows it, and the old default stays.
		/// </summary>
		public override void SetDefaultValueIfBadComm(object val)
		{
			try
			{
				m_DefaultBadComm = (Int64)val;
			}
			catch
			{}
		}

	}

	#endregion Int64CommunicationVariables


	#region Linear interpolation

	/// <summary>
	/// One calibration point, mapping a Measured value (X) to a Real value (Y). K and Q are the
	/// slope and offset of the segment that ends at this point, and the two flags mark that segment
	/// as unusable; LinearInterpolation writes these internal fields.
	/// </summary>
	public class InterpolationPoint
	{
		internal double AssociatedK;
		internal double AssociatedQ;
		internal bool InvK;
		internal bool InvQ;
		private double X;
		private double Y;

		public double Measured
		{
			set { X = value; }
			get { return X; }
		}

		public double Real
		{
			set { Y = value; }
			get { return Y; }
		}

		public double Q
		{
			get { return AssociatedQ; }
		}

		public double K
		{
			get { return AssociatedK; }
		}

		public bool InvalidQ
		{
			get { return InvQ; }
		}

		public bool InvalidK
		{
			get { return InvK; }
		}

		public InterpolationPoint()
			: this(0.0, 0.0)
		{
		}

		/// <summary>
		/// A new point starts with the identity fit, k = 1 and q = 0, marked valid.
		/// </summary>
		public InterpolationPoint(double x, double y)
		{
			X = x;
			Y = y;
			AssociatedK = 1.0;
			AssociatedQ = 0.0;
			InvK = false;
			InvQ = false;
		}

		/// <summary>
		/// Copies the computed fit and the flags as well as the coordinates.
		/// </summary>
		public InterpolationPoint Clone()
		{
			var ret = new InterpolationPoint(X, Y);
			ret.AssociatedK = AssociatedK;
			ret.AssociatedQ = AssociatedQ;
			ret.InvK = InvK;
			ret.InvQ = InvQ;

			return ret;
		}
	}

	internal class InterpolationPointComparer : IComparer
	{
		#region IComparer Members

		/// <summary>
		/// Orders by Measured, then by Real when Measured ties; a pair that is not two
		/// InterpolationPoints compares as equal, and a null argument throws on GetType.
		/// </summary>
		public int Compare(object p1, object p2)
		{
			if ((p1.GetType() == p2.GetType()) && (p1.GetType() == typeof (InterpolationPoint)))
			{
				var ip1 = (InterpolationPoint) p1;
				var ip2 = (InterpolationPoint) p2;

				if (ip1.Measured != ip2.Measured)
				{
					return ip1.Measured.CompareTo(ip2.Measured);
				}
				else
				{
					return ip1.Real.CompareTo(ip2.Real);
				}
			}

			return 0;
		}

	#endregion
	}

	/// <summary>
	/// Piecewise linear mapping with a direct table for ComputeY and a mirrored inverse table for
	/// ComputeX; both tables stay sorted by InterpolationPointComparer.
	/// </summary>
	public class LinearInterpolation : IEnumerable
	{
		private InterpolationPoint[] m_direct_transformation_points;
		private InterpolationPoint[] m_inverse_transformation_points;

		public LinearInterpolation()
		{
			m_direct_transformation_points = new InterpolationPoint[0];
			m_inverse_transformation_points = new InterpolationPoint[0];
		}

		/// <summary>
		/// Each table checks for duplicates on its own, and a duplicate must match both coordinates
		/// exactly. Each add rebuilds the array, re-sorts it and refits it; the direct table stores
		/// the caller's own instance, so changing its coordinates later does not re-sort the table.
		/// </summary>
		public void AddPoint(InterpolationPoint point)
		{
			if (!Exists(point, m_direct_transformation_points))
			{
				// Direktna transformacija.
				// Direct transformation.
				var points = new InterpolationPoint[m_direct_transformation_points.Length + 1];
				m_direct_transformation_points.CopyTo(points, 0);
				points[m_direct_transformation_points.Length] = point;
				Array.Sort(points, new InterpolationPointComparer());
				m_direct_transformation_points = points;
				RecomputeTransformation(m_direct_transformation_points);
			}

			// Inverzna transformacija.
			// Inverse transformation.
			var inverse_point = new InterpolationPoint();
			inverse_point.Measured = point.Real;
			inverse_point.Real = point.Measured;
			if (!Exists(inverse_point, m_inverse_transformation_points))
			{
				var points = new InterpolationPoint[m_inverse_transformation_points.Length + 1];
				m_inverse_transformation_points.CopyTo(points, 0);
				points[m_inverse_transformation_points.Length] = inverse_point;
				Array.Sort(points, new InterpolationPointComparer());
				m_inverse_transformation_points = points;
				RecomputeTransformation(m_inverse_transformation_points);
			}
		}

		public int Count
		{
			get { return m_direct_transformation_points.Length; }
		}

		public InterpolationPoint GetDirectTransformationPoint(int index)
		{
			return m_direct_transformation_points[index];
		}

		public InterpolationPoint GetInverseTransformationPoint(int index)
		{
			return m_inverse_transformation_points[index];
		}

		/// <summary>
		/// For each i of 1 or more, fits the line through points i-1 and i and stores it on point
		/// i; point 0 copies point 1. Example: (2,5) and (4,9) give diffx = -2 and diffy = -4, so k
		/// = 2 and q = 5 - (-4*2)/-2 = 1, and 2*2+1 = 5 checks out. An empty table skips the loop.
		/// </summary>
		private void RecomputeTransformation(InterpolationPoint[] transformation_points)
		{
			// A single point gets the identity fit, so the lookup returns x unchanged.
			if (transformation_points.Length == 1)
			{
				transformation_points[0].AssociatedK = 1.0;
				transformation_points[0].AssociatedQ = 0.0;
				return;
			}

			// Our first point is at index 1. By definition, k and q in first point will
			// be those of the second point.
			for (int i = 1; i < transformation_points.Length; i++)
			{
				int startindex = i - 1;
				int endindex = i;

				double diffx = transformation_points[startindex].Measured - transformation_points[endindex].Measured;
				double diffy = transformation_points[startindex].Real - transformation_points[endindex].Real;
				// A |diffx| below this threshold, as when two points share a Measured value with
				// different Real values, flags the segment; the infinite or NaN k and q computed
				// next are then never used by DoTransformation.
				transformation_points[i].InvK = (Math.Abs(diffx) < 4.94e-321);
				transformation_points[i].InvQ = transformation_points[i].InvK;
				transformation_points[i].AssociatedK = diffy/diffx;
				transformation_points[i].AssociatedQ = transformation_points[startindex].Real -
				                                       (diffy*transformation_points[startindex].Measured)/diffx;

				if (i == 1)
				{
					transformation_points[0].AssociatedK = transformation_points[1].AssociatedK;
					transformation_points[0].AssociatedQ = transformation_points[1].AssociatedQ;

					transformation_points[0].InvK = transformation_points[1].InvK;
					transformation_points[0].InvQ = transformation_points[1].InvQ;
				}
			}
		}

		private bool Exists(InterpolationPoint point, InterpolationPoint[] transformation_points)
		{
			for (var i = 0; i < transformation_points.Length; i++)
			{
				if (transformation_points[i].Measured == point.Measured && transformation_points[i].Real == point.Real)
					return true;
			}

			return false;
		}

		public double ComputeY(double x)
		{
			return DoTransformation(x, m_direct_transformation_points);
		}

		public double ComputeX(double y)
		{
			return DoTransformation(y, m_inverse_transformation_points);
		}

		/// <summary>
		/// Finds the first point whose Measured is at least x and is capped at the last index, then
		/// applies that point's segment. With points (0,0), (10,100), (20,150) and x = 15, index
		/// becomes 2 with k = 5 and q = 50, giving 125. An x past either end is extrapolated along
		/// the first or last segment.
		/// </summary>
		private double DoTransformation(double x, InterpolationPoint[] transformation_points)
		{
			int index = 0;
			for (var i = 0; i < (transformation_points.Length - 1); i++)
			{
				if (x <= transformation_points[i].Measured)
					break;

				index++;
			}

			// Only an empty table fails this test, and then x is returned unchanged.
			if (index < transformation_points.Length)
			{
				var point = transformation_points[index];

				// On a flagged segment the result is a neighbour's Real: point 1's Real at index
				// 0, otherwise the previous point's Real.
				if (point.InvK || point.InvQ)
				{
					if ((index == 0) && (transformation_points.Length > 1))
					{
						return transformation_points[1].Real;
					}
					else if (index > 0)
					{
						return transformation_points[index - 1].Real;
					}

					return point.Real;
				}
				else
				{
					return point.AssociatedK*x + point.AssociatedQ;
				}
			}

			return x;
		}

		/// <summary>
		/// Only the direct points are written, and an empty table writes no element at all; the
		/// inverse table is rebuilt by AddPoint on load.
		/// </summary>
		public void SaveToXML(XmlWriter writer)
		{
			if (Count > 0)
			{
				writer.WriteStartElement("LinearInterpolation");
				foreach (InterpolationPoint point in m_direct_transformation_points)
				{
					writer.WriteStartElement("Point");
					writer.WriteElementString("X", XmlConvert.ToString(point.Measured));
					writer.WriteElementString("Y", XmlConvert.ToString(point.Real));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}

		public static LinearInterpolation LoadFromXML(XmlReader transformation_definition_reader)
		{
			var retVal = new LinearInterpolation();

			while (Auxiliary.ReadAndMoveToContent(transformation_definition_reader))
			{
				if (transformation_definition_reader.NodeType == XmlNodeType.Element &&
				    !transformation_definition_reader.IsEmptyElement)
				{
					if (transformation_definition_reader.LocalName == "Point")
					{
						var point = new InterpolationPoint();

						while (Auxiliary.ReadAndMoveToContent(transformation_definition_reader))
						{
							if (transformation_definition_reader.NodeType == XmlNodeType.Element &&
							    !transformation_definition_reader.IsEmptyElement)
							{
								if (transformation_definition_reader.LocalName == "X")
								{
									point.Measured = XmlConvert.ToDouble(transformation_definition_reader.ReadString());
								}
								if (transformation_definition_reader.LocalName == "Y")
								{
									point.Real = XmlConvert.ToDouble(transformation_definition_reader.ReadString());
								}
							}

							if (transformation_definition_reader.LocalName == "Point" &&
							    transformation_definition_reader.NodeType == XmlNodeType.EndElement)
								break;
						}
						// Goes through AddPoint, so duplicate points in the XML are dropped and
						// the fit is recomputed.
						retVal.AddPoint(point);
					}
				}

				if (transformation_definition_reader.LocalName == "LinearInterpolation" &&
				    transformation_definition_reader.NodeType == XmlNodeType.EndElement)
					break;
			}

			return retVal;
		}
	#region IEnumerable Members

		/// <summary>
		/// Enumerates the live direct points only; changing them bypasses re-sorting and refitting.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_direct_transformation_points.GetEnumerator();
		}

	#endregion

		/// <summary>
		/// Clones each point and re-adds it, so the copy shares no instances and recomputes its own
		/// fit.
		/// </summary>
		public LinearInterpolation Clone()
		{
			var ret = new LinearInterpolation();
			foreach (InterpolationPoint pt in m_direct_transformation_points)
			{
				ret.AddPoint(pt.Clone());
			}
			return ret;
		}
	}

	#endregion

	#region StringCommunicationVariable

	/// <summary>
	/// Same input and output scheme as the Int64 variable but stores text; the numeric and bool
	/// getters parse the stored string.
	/// </summary>
	public class StringCommunicationVariable : CommunicationVariable
	{
		private string m_input_value, m_output_value;
		private string m_DefaultBadComm;

		public StringCommunicationVariable(string name, string unit, ValueAccess value_access, string init_value, Guid guid)
			: base(name, unit, value_access, guid)
		{
			m_input_value = init_value;
			m_output_value = init_value;
			// The bad-communication default starts as an empty string.
			m_DefaultBadComm = "";
		}

		public override Type UnderlyingType { get { return typeof(String); } }

		public override object GetValue(ValueSelection type, out RuntimeValueAttributes value_data,
												ValueTransformation transformation)
		{
			return GetString(type, out value_data, transformation);
		}

		public override double GetDouble(ValueSelection type, out RuntimeValueAttributes value_data,
												 ValueTransformation transformation)
		{
			double retVal;
			try
			{
				// Parses with invariant culture. On failure it returns 0.0 and replaces the
				// attributes with RuntimeValueAttributes.NowAndBad; a null string converts to 0.0
				// and keeps the stored attributes.
				retVal = Convert.ToDouble(GetString(type, out value_data, transformation), CultureInfo.InvariantCulture);
			}
			catch
			{
				retVal = 0.0;
				value_data = RuntimeValueAttributes.NowAndBad;
			}
			return retVal;
		}

		public override bool GetBool(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation)
		{
			bool retVal;
			try
			{
				// Convert.ToBoolean accepts only "True" or "False" in any case; text such as "1"
				// fails and gives false with NowAndBad attributes.
				retVal = Convert.ToBoolean(GetString(type, out value_data, transformation), CultureInfo.InvariantCulture);
			}
			catch
			{
				retVal = false;
				value_data = RuntimeValueAttributes.NowAndBad;
			}
			return retVal;
		}

		public override Int64 GetInt64(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation)
		{
			Int64 retVal;
			try
			{
				// Parses integer text only: "12" gives 12, while "1.5" or a value out of range
				// gives 0 with NowAndBad attributes.
				retVal = Convert.ToInt64(GetString(type, out value_data, transformation), CultureInfo.InvariantCulture);
			}
			catch
			{
				retVal = 0;
				value_data = RuntimeValueAttributes.NowAndBad;
			}
			return retVal;
		}

		public override string GetString(ValueSelection type, out RuntimeValueAttributes value_data,
												 ValueTransformation transformation)
		{
			lock (SyncRoot)
			{
				if (ValueSelection.Input == type)
				{
					value_data = m_input_value_data;
					return m_input_value;
				}
				value_data = m_output_value_data;
				return m_output_value;
			}
		}

		public override void SetDoubleValue(ValueSelection type, double val, RuntimeValueAttributes value_data,
													  ValueTransformation transformation)
		{
			// Invariant formatting keeps a period decimal separator, so 1.5 is stored as "1.5" and
			// GetDouble can parse it back.
			this.SetStringValue(type, val.ToString(CultureInfo.InvariantCulture), value_data, transformation);
		}

		public override void SetValue(ValueSelection type, object val, RuntimeValueAttributes value_data,
												ValueTransformation transformation)
		{
			// String.Format turns a null val into an empty string.
			SetStringValue(type, String.Format(CultureInfo.InvariantCulture, "{0}", val), value_data, transformation);
		}

		public override void SetBoolValue(ValueSelection type, bool val, RuntimeValueAttributes value_data,
													ValueTransformation transformation)
		{
			SetStringValue(type, val.ToString(CultureInfo.InvariantCulture), value_data, transformation);
		}

		public override void SetInt64Value(ValueSelection type, Int64 val, RuntimeValueAttributes value_data,
													 ValueTransformation transformation)
		{
			SetStringValue(type, val.ToString(CultureInfo.InvariantCulture), value_data, transformation);
		}

		public override void SetStringValue(ValueSelection type, string val, RuntimeValueAttributes value_data,
													  ValueTransformation transformation)
		{
			lock (SyncRoot)
			{
				if (ValueSelection.Input == type)
				{
					// Same replacement rule as in the Int64 variable; a Bad input with the option
					// on stores the default text, an empty string unless changed.
					m_input_value = (m_UseDefaultValueIfBadComm && ((value_data.Quality & ValueQuality.Bad) == ValueQuality.Bad))
										 ? m_DefaultBadComm : val;
					m_input_value_data = value_data;
                    
				}
				else
				{
					m_output_value_data = value_data;
					m_output_value = val;
				}
			}

			CallValueSetEventHandlers(type);
		}

		protected override void SetDefaultBadCommValue()
		{
			m_input_value = m_DefaultBadComm;
		}

		/// <summary>
		/// The input text is returned exactly as stored, so a null value is returned as null.
		/// </summary>
		public override string GetStringForStorage(out RuntimeValueAttributes value_data)
		{
			lock (SyncRoot)
			{
				value_data = m_input_value_data;
				return m_input_value;
			}
		}

		public override void SetFromStorageString(string val, RuntimeValueAttributes value_data)
		{
			lock (SyncRoot)
			{
				m_input_value_data = value_data;
				m_input_value = val;
			}
		}

		public override string GetDefaultValueIfBadCommStringForStorage()
		{
			return m_DefaultBadComm;
		}

		public override void SetDefaultValueIfBadCommFromStorageString(string val)
		{
			m_DefaultBadComm = val;
		}

		public override object GetDefaultValueIfBadComm()
		{
			return m_DefaultBadComm;
		}

		public override void SetDefaultValueIfBadComm(object val)
		{
			try
			{
				// Casting null to string succeeds and stores null; a non-string value throws, the
				// catch swallows it, and the old default stays.
				m_DefaultBadComm = (string)val;
			}
			catch
			{ }
		}
	}

	#endregion // StringCommunicationVariable
}
