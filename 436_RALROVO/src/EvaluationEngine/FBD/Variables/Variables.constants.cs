/*
 * Typed runtime variables holding a double, a 64-bit integer or a string, each exposing the same
 * read, write, copy, compare and storage operations so callers can move values between them
 * without knowing the concrete type. Writes never touch the live value directly: every Set method
 * and CopyFrom only fill m_temp_value and the staged attributes, and the new value becomes
 * readable through the Get methods only after CommitValue copies it across. Every access takes
 * m_value_access_lock, so a reader never observes a commit half done. Conversions between types
 * follow fixed fallbacks on bad input (NaN, 0 or an empty string) instead of throwing, except when
 * loading from storage.
 */
using System;
using System.Xml;
using System.Globalization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.EvaluationEngine.FBD.Variables {
//==============================================================
public class DoubleVariable : IVariable
{

  /// <summary>
  /// Staging slot filled by the Set methods and CopyFrom; it stays invisible to readers until
  /// CommitValue moves it into m_value, and it is not cleared afterwards, so a second commit
  /// repeats the last staged value.
  /// </summary>
  private double  m_temp_value;
  private double  m_value;
	
	public DoubleVariable( string variable_name, string unit, Guid guid, object init_value, FunctionNode parent_node )
		: base( parent_node, variable_name, unit, guid)
	{
			try
			{
					m_value = Convert.ToDouble( init_value, CultureInfo.InvariantCulture );
			}
			catch
			{
					m_value = double.NaN;
			}
	}

	/// <summary>
	/// The shorter constructors all funnel into the full one, filling Guid.Empty and/or a null
	/// parent node.
	/// </summary>
	public DoubleVariable( string variable_name, string unit, object init_value, FunctionNode parent_node )
		: this( variable_name, unit, Guid.Empty, init_value, parent_node)
	{
	}

	public DoubleVariable( string variable_name, string unit, object init_value )
		: this( variable_name, unit, Guid.Empty, init_value, null)
	{
	}

	public DoubleVariable( string variable_name, string unit, Guid guid, object init_value )
		: this( variable_name, unit, guid, init_value, null)
	{
	}

	// Properties

	public override Type UnderlyingType 
	{
		get { return typeof( double ); }
	}



	// Methods

	#region Value access (read)
	
	public override bool GetBoolValue()
	{
		lock( m_value_access_lock )
		{
			// Any nonzero value reads as true; NaN also compares unequal to 0.0, so a NaN variable
			// reads as true as well.
			return( m_value != 0.0 );
		}
	}

	public override bool GetBoolValue( out ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			value_attribs = m_value_attributes;
			return( m_value != 0.0 );
		}
	}

	public override double GetDoubleValue()
	{
		lock( m_value_access_lock )
		{
			return( m_value );
		}
	}

	public override double GetDoubleValue( out ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			value_attribs = m_value_attributes;
			return( m_value );
		}
	}

	public override Int64 GetInt64Value()
	{
		lock( m_value_access_lock )
		{
			// The cast truncates toward zero, so 2.9 yields 2 and -2.9 yields -2.
			return( (Int64)m_value );
		}
	}

	public override Int64 GetInt64Value( out ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			value_attribs = m_value_attributes;
			return( (Int64)m_value );
		}
	}

	public override string GetStringValue( string  formatting_string )
	{
    lock( m_value_access_lock )
    {
			// With no format the value goes through XmlConvert, which writes infinities as INF and
			// -INF and keeps the text round-trippable by SetStringValue; a format such as "F2"
			// turns 3.14159 into "3.14".
			if( formatting_string == null || formatting_string == "")
				return( XmlConvert.ToString( m_value ) );
			else
				return( m_value.ToString( formatting_string, CultureInfo.InvariantCulture ) );
    }
	}

	public override string GetStringValue( string  formatting_string, out ValueAttributes value_attribs)
	{
    lock( m_value_access_lock )
    {
			value_attribs = m_value_attributes;
			if( formatting_string == null || formatting_string == "")
				return( XmlConvert.ToString( m_value ) );
			else
				return( m_value.ToString( formatting_string, CultureInfo.InvariantCulture ) );
    }
	}

	#endregion

	#region Value MOVE methods
	public override void CopyTo(IVariable destination) 
	{
		lock( m_value_access_lock )
		{
			// The value enters the destination through its own SetDoubleValue, which for the three
			// classes here only stages it, so the destination still needs its own CommitValue.
			destination.SetDoubleValue( m_value, m_value_attributes);
		}
	}

	public override void CopyTo( CommunicationVariable destination, ValueSelection selection_type)
	{
		lock( m_value_access_lock )
		{
			// Only the runtime part of the attributes travels to the communication variable, and
			// the value is passed without transformation.
			destination.SetDoubleValue( selection_type, m_value, m_value_attributes.RuntimeAttributes, ValueTransformation.None);
		}
	}

	/// <summary>
	/// Fills the staged value and the runtime part of the staged attributes only; the rest of
	/// m_temp_value_attributes keeps whatever was staged before.
	/// </summary>
	public override void CopyFrom( CommunicationVariable source)
	{
		lock( m_value_access_lock )
		{
			// Note: assuming that source has already converted
			//  the value to the correct communication_variable format
			m_temp_value = source.GetDouble( ValueSelection.Input, out m_temp_value_attributes.RuntimeAttributes, ValueTransformation.None);
		}
	}
	#endregion

	#region Value compare
	public override VariableComparison CompareTo( CommunicationVariable comm_variable, ValueSelection selection)
	{
		// The communication value is read before taking this variable's lock, so the lock covers
		// only the comparison with m_value.
		RuntimeValueAttributes ra;
		// Note: converting communication value to same format as this variable
		double val = comm_variable.GetDouble( selection, out ra, ValueTransformation.None); 
		VariableComparison vc;
		lock( m_value_access_lock )
		{
			// A NaN on either side fails both the equality and the less-than test and so falls
			// through to ValueGreater.
			if( m_value == val)
				vc = VariableComparison.ValueEqual;
			else if( m_value < val)
				vc = VariableComparison.ValueLess;
			else
				vc = VariableComparison.ValueGreater;
			// The value result and the update-time result are merged with a bitwise OR, so one
			// returned value carries both parts.
			vc = vc | CompareUpdateTime( ra.Time);
		}
		return( vc);
	}
	#endregion

	#region Value access (write)
	public override void SetBoolValue( bool val, ValueAttributes value_data)
	{
		lock( m_value_access_lock )
		{
			m_temp_value_attributes = value_data;
			// True is staged as 1.0 and false as 0.0, matching GetBoolValue's nonzero test.
			m_temp_value = val ? 1.0 : 0.0;
		}
	}

	public override void SetDoubleValue( double val, ValueAttributes value_data)
	{
		lock( m_value_access_lock )
		{
			m_temp_value_attributes = value_data;
			m_temp_value = val;
		}
	}

	public override void SetInt64Value( Int64 val, ValueAttributes value_data)
	{
		lock( m_value_access_lock )
		{
			m_temp_value_attributes = value_data;
			m_temp_value = (double)val;
		}
	}

	public override void SetStringValue( string val, ValueAttributes value_data)
	{
		lock( m_value_access_lock )
		{
			try
			{
				m_temp_value_attributes = value_data;
				// The attributes are staged before parsing, so on text such as "abc" the new
				// attributes still apply while the value falls back to 0.0.
				m_temp_value = XmlConvert.ToDouble( val );
			}
			catch
			{
				m_temp_value = 0.0;
			}
		}
	}

	public override object GetValue()
	{
		lock( m_value_access_lock )
		{
			return( m_value );
		}
	}
	public override object GetValue( out ValueAttributes value_data)
	{
		lock( m_value_access_lock )
		{
			value_data = m_value_attributes;
			return( m_value );
		}
	}
	/// <summary>
	/// Unlike SetStringValue, an unconvertible object stages NaN rather than 0.0.
	/// </summary>
	public override void SetValue( object val, ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			try
			{
				m_temp_value_attributes = value_attribs;
				m_temp_value = Convert.ToDouble( val );
			}
			catch
			{
				m_temp_value = double.NaN;
			}
		}
	}


	/// <summary>
	/// Order matters: the quality check runs first, then the staged value replaces m_value, then
	/// the written flag is handled, all under the same lock the getters take.
	/// </summary>
	public override void CommitValue( bool set_value_written, bool replace_bad_comm_quality)
	{
		lock( m_value_access_lock )
		{
			TryToReplaceQuality( replace_bad_comm_quality);
			m_value = m_temp_value; 
			ValueWritten( set_value_written);
		}
	}

	public override string GetStringForStorage()
	{
		lock( m_value_access_lock )
		{
			return( XmlConvert.ToString( m_value ) );
		}
	}

	/// <summary>
	/// Writes m_value directly, bypassing the staging slot and the attributes; malformed text makes
	/// XmlConvert throw, and that exception is not caught here.
	/// </summary>
	protected override void SetFromStorageString( string val)
	{
		lock( m_value_access_lock )
		{
			m_value = XmlConvert.ToDouble( val );
		}
	}

	#endregion
}










//==============================================================
public class Int64Variable : IVariable
{
	/// <summary>
	/// Same two-slot pattern as DoubleVariable: setters fill m_temp_value and CommitValue publishes
	/// it into m_value.
	/// </summary>
	private Int64 m_temp_value;
	private Int64 m_value;
	

	/// <summary>
	/// Convert.ToInt64 rounds fractional numbers to the nearest integer, with halves going to the
	/// even neighbour, so 2.5 becomes 2 and 3.5 becomes 4; a string like "2.5" cannot be parsed and
	/// leaves 0.
	/// </summary>
	public Int64Variable( string variable_name, string unit, Guid guid, object init_value, FunctionNode parent_node )
		: base( parent_node, variable_name, unit, guid)
	{
		try
		{
			m_value = Convert.ToInt64( init_value, CultureInfo.InvariantCulture );
		}
		catch
		{
			m_value = 0;
		}
	}

	public Int64Variable( string variable_name, string unit, object init_value, FunctionNode parent_node )
		: this( variable_name, unit, Guid.Empty, init_value, parent_node)
	{
	}

	public Int64Variable( string variable_name, string unit, object init_value )
		: this( variable_name, unit, Guid.Empty, init_value, null)
	{
	}

	public Int64Variable( string variable_name, string unit, Guid guid, object init_value )
		: this( variable_name, unit, guid, init_value, null)
	{
	}



	// Properties

	public override Type UnderlyingType 
	{
		get { return typeof( Int64 ); }
	}



	// Methods

	#region Value access (read)
	public override bool GetBoolValue()
	{
		lock( m_value_access_lock )
		{
			return( m_value != 0 );
		}
	}

	public override bool GetBoolValue( out ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			value_attribs = m_value_attributes;
			return( m_value != 0 );
		}
	}

	public override double GetDoubleValue()
	{
		lock( m_value_access_lock )
		{
			// Magnitudes above 2^53 lose precision in the conversion, for example 9007199254740993
			// becomes 9007199254740992.0.
			return( (double)m_value );
		}
	}

	public override double GetDoubleValue( out ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			value_attribs = m_value_attributes;
			return( (double)m_value );
		}
	}

	public override Int64 GetInt64Value()
	{
		lock( m_value_access_lock )
		{
			return( m_value );
		}
	}

	public override Int64 GetInt64Value( out ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			value_attribs = m_value_attributes;
			return( m_value );
		}
	}

	public override string GetStringValue( string  formatting_string )
	{
    lock( m_value_access_lock )
    {
			if( formatting_string == null || formatting_string == "")
				return( XmlConvert.ToString( m_value ) );
			

			// Standard .NET numeric formats apply, so "D5" turns 42 into "00042".
			return( m_value.ToString( formatting_string, CultureInfo.InvariantCulture ) );
    }
	}

	public override string GetStringValue( string  formatting_string, out ValueAttributes value_attribs)
	{
    lock( m_value_access_lock )
    {
			value_attribs = m_value_attributes;
			if( formatting_string == null || formatting_string == "")
				return( XmlConvert.ToString( m_value ) );
			
			return( m_value.ToString( formatting_string, CultureInfo.InvariantCulture ) );
    }
	}

	#endregion

	#region Value MOVE methods
	public override void CopyTo( IVariable destination)
	{
		lock( m_value_access_lock )
		{
			// Hands the value to the destination's SetInt64Value, so a double destination receives
			// it converted and still has to commit it.
			destination.SetInt64Value( m_value, m_value_attributes);
		}
	}

	public override void CopyTo( CommunicationVariable destination, ValueSelection selection_type)
	{
		lock( m_value_access_lock )
		{
			destination.SetInt64Value( selection_type, m_value, m_value_attributes.RuntimeAttributes, ValueTransformation.None);
		}
	}

	public override void CopyFrom( CommunicationVariable source)
	{
		lock( m_value_access_lock )
		{
			// As with DoubleVariable, only the runtime part of the staged attributes is replaced.
			m_temp_value = source.GetInt64( ValueSelection.Input, out m_temp_value_attributes.RuntimeAttributes, ValueTransformation.None);
		}
	}
	#endregion

	#region Value compare
	public override VariableComparison CompareTo( CommunicationVariable comm_variable, ValueSelection selection)
	{
		RuntimeValueAttributes ra;
		// The communication value is fetched as Int64 outside the lock, and the comparison below
		// uses exact integer ordering.
		Int64 val = comm_variable.GetInt64( selection, out ra, ValueTransformation.None); 
		VariableComparison vc;
		lock( m_value_access_lock )
		{
			if( m_value == val)
				vc = VariableComparison.ValueEqual;
			else if( m_value < val)
				vc = VariableComparison.ValueLess;
			else
				vc = VariableComparison.ValueGreater;
			vc = vc | CompareUpdateTime( ra.Time);
		}
		return( vc);
	}
	#endregion

	#region Value access (write)
	public override void SetBoolValue( bool val, ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			m_temp_value_attributes = value_attribs;
			// True stages 1 and false 0, consistent with the nonzero test in GetBoolValue.
			m_temp_value = val ? 1 : 0;
		}
	}

	public override void SetDoubleValue( double val, ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			m_temp_value_attributes = value_attribs;
			// The cast truncates toward zero, so 7.8 stages 7, unlike the constructor's rounding
			// path, which would give 8.
			m_temp_value = (Int64)val;
		}
	}

	public override void SetInt64Value( Int64 val, ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			m_temp_value_attributes = value_attribs;
			m_temp_value = val;
		}
	}

	public override void SetStringValue( string val, ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			try
			{
				m_temp_value_attributes = value_attribs;
				// XmlConvert.ToInt64 accepts only integer text, so "12" stages 12 but "12.0" or
				// "abc" stage 0 while keeping the new attributes.
				m_temp_value = XmlConvert.ToInt64( val );
			}
			catch
			{
				m_temp_value = 0;
			}
		}
	}

	public override object GetValue()
	{
		lock( m_value_access_lock )
		{
			return( m_value );
		}
	}
	public override object GetValue( out ValueAttributes value_data)
	{
		lock( m_value_access_lock )
		{
			value_data = m_value_attributes;
			return( m_value );
		}
	}
	public override void SetValue( object val, ValueAttributes value_attribs)
	{
 		lock( m_value_access_lock )
		{
			try
			{
				m_temp_value_attributes = value_attribs;
				// Convert.ToInt64 rounds here, so the boxed double 7.8 stages 8, while
				// SetDoubleValue with 7.8 stages 7.
				m_temp_value = Convert.ToInt64( val );
			}
			catch
			{
				m_temp_value = 0;
			}
		}
	}

	/// <summary>
	/// Same publish sequence as DoubleVariable.CommitValue: quality check, then value swap, then
	/// written flag, under one lock.
	/// </summary>
	public override void CommitValue( bool set_value_written, bool replace_bad_comm_quality)
	{
 		lock( m_value_access_lock )
		{
			TryToReplaceQuality( replace_bad_comm_quality);
			m_value = m_temp_value;
			ValueWritten( set_value_written);
		}
	}
	
	public override string GetStringForStorage()
	{
		lock( m_value_access_lock )
		{
			return( XmlConvert.ToString( m_value ) );
		}
	}
	
	/// <summary>
	/// Loads m_value directly without staging; text that is not a valid integer makes XmlConvert
	/// throw out of this method.
	/// </summary>
	protected override void SetFromStorageString( string val)
	{
		lock( m_value_access_lock )
		{
			m_value = XmlConvert.ToInt64( val );
		}
	}

	#endregion
}





//==================================================================







public class StringVariable : IVariable
{
  /// <summary>
  /// Staged and live text; the live value is parsed again on every numeric read rather than cached.
  /// </summary>
  private string m_temp_value;
  private string m_value;
	
	public StringVariable( string variable_name, string unit, Guid guid, object init_value, FunctionNode parent_node )
		: base( parent_node, variable_name, unit, guid)
    {
		try
		{
			// Convert.ToString turns a null init_value into an empty string rather than null.
			m_value = Convert.ToString( init_value, CultureInfo.InvariantCulture );
		}
		catch
		{
			m_value = "";
		}
    }

	public StringVariable( string variable_name, string unit, object init_value, FunctionNode parent_node )
		: this( variable_name, unit, Guid.Empty, init_value, parent_node)
	{
	}

	public StringVariable( string variable_name, string unit, object init_value )
		: this( variable_name, unit, Guid.Empty, init_value, null)
	{
	}

	public StringVariable( string variable_name, string unit, Guid guid, object init_value )
		: this( variable_name, unit, guid, init_value, null)
	{
	}

	// Properties
	public override Type UnderlyingType
	{
		get { return( typeof( string)); }
	}



	// Methods

	#region value access (read)
	public override bool GetBoolValue()
	{
		lock( m_value_access_lock )
		{
			// Only text spelling TRUE in any letter case reads as true; "1", "yes" or an empty
			// string read as false.
			return( m_value.ToUpper() == "TRUE");
		}
	}

	public override bool GetBoolValue( out ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			value_attribs = m_value_attributes;
			return( m_value.ToUpper() == "TRUE");
		}
	}

	public override double GetDoubleValue()
	{
		lock( m_value_access_lock )
		{
			// Text that XmlConvert cannot parse leaves the NaN default; XmlConvert also accepts
			// INF, -INF and NaN spellings.
			double result = double.NaN;
			try
			{
				result = XmlConvert.ToDouble( m_value );
			}
			catch
			{
				// do nothing
			}
			return( result);
		}
	}

	public override double GetDoubleValue( out ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			double result = double.NaN;
			value_attribs = m_value_attributes;
			try
			{
				result = XmlConvert.ToDouble( m_value );
			}
			catch
			{
				// do nothing
			}
			return( result);
		}
	}

	public override Int64 GetInt64Value()
	{
		lock( m_value_access_lock )
		{
			// XmlConvert.ToInt64 rejects decimals, so "3.7" returns 0 rather than 3.
			Int64 result = 0;
			try
			{
				result = XmlConvert.ToInt64( m_value );
			}
			catch
			{
				// do nothing
			}
			return( result);
		}
	}

	public override Int64 GetInt64Value( out ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			Int64 result = 0;
			value_attribs = m_value_attributes;
			try
			{
				result = XmlConvert.ToInt64( m_value );
			}
			catch
			{
				// do nothing
			}
			return( result);
		}
	}

	/// <summary>
	/// The formatting string is not used; the stored text is returned as is.
	/// </summary>
	public override string GetStringValue( string  formatting_string )
	{
		lock( m_value_access_lock )
		{
			return( m_value);
		}
	}

	public override string GetStringValue( string  formatting_string, out ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			value_attribs = m_value_attributes;
			return( m_value);
		}
	}

	#endregion

	#region value MOVE methods
	public override void CopyTo( IVariable destination)
	{
		lock( m_value_access_lock )
		{
			// The destination converts the text itself, so copying "abc" into a DoubleVariable
			// stages 0.0 there, and into an Int64Variable stages 0.
			destination.SetStringValue( m_value, m_value_attributes);
		}
	}

	public override void CopyTo( CommunicationVariable destination, ValueSelection selection_type)
	{
		lock( m_value_access_lock )
		{
			destination.SetStringValue( selection_type, m_value, m_value_attributes.RuntimeAttributes, ValueTransformation.None);
		}
	}

	public override void CopyFrom( CommunicationVariable source)
	{
		lock( m_value_access_lock )
		{
			m_temp_value = source.GetString( ValueSelection.Input, out m_temp_value_attributes.RuntimeAttributes, ValueTransformation.None);
		}
	}
	#endregion

	#region value compare
	public override VariableComparison CompareTo( CommunicationVariable comm_variable, ValueSelection selection)
	{
		RuntimeValueAttributes ra;
		// Equal text is detected with ordinal equality, while the ordering test uses
		// string.CompareTo, which follows the current culture's sort rules.
		string val = comm_variable.GetString( selection, out ra, ValueTransformation.None);
		VariableComparison vc;
		lock( m_value_access_lock )
		{
			if( m_value == val)
			{
				vc = VariableComparison.ValueEqual;
			}
			else if( m_value.CompareTo( val) < 0)
			{
				vc = VariableComparison.ValueLess;
			}
			else
			{
				vc = VariableComparison.ValueGreater;
			}
			vc = vc | CompareUpdateTime( ra.Time);
		}
		return( vc);
	}
	#endregion

	#region value access (write)
	public override void SetBoolValue( bool val, ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			m_temp_value_attributes = value_attribs;
			// Lowercase "true" and "false" are what GetBoolValue's case-insensitive test reads
			// back.
			m_temp_value = val ? "true" : "false";
		}
	}

	public override void SetDoubleValue( double val, ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			m_temp_value_attributes = value_attribs;
			// Formatted culture-invariant, so GetDoubleValue parses it back.
			m_temp_value = val.ToString( CultureInfo.InvariantCulture );
		}
	}

	public override void SetInt64Value( Int64 val, ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			m_temp_value_attributes = value_attribs;
			m_temp_value = val.ToString();
		}
	}

	public override void SetStringValue( string val, ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			m_temp_value_attributes = value_attribs;
			m_temp_value = val;
		}
	}

	public override object GetValue()
	{
		lock( m_value_access_lock )
		{
			return( m_value );
		}
	}
	public override object GetValue( out ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			value_attribs = m_value_attributes;
			return( m_value );
		}
	}
	/// <summary>
	/// An object whose ToString throws stages an empty string while keeping the attributes staged
	/// just before.
	/// </summary>
	public override void SetValue( object val, ValueAttributes value_attribs)
	{
		lock( m_value_access_lock )
		{
			try
			{
				m_temp_value_attributes = value_attribs;
				m_temp_value = val.ToString();
			}
			catch
			{
				m_temp_value = "";
			}
		}
	}

	/// <summary>
	/// Publishes the staged text with the same quality, swap and written-flag sequence as the
	/// numeric variables.
	/// </summary>
	public override void CommitValue( bool set_value_written, bool replace_bad_comm_quality)
	{
		lock( m_value_access_lock )
		{
			TryToReplaceQuality( replace_bad_comm_quality);
			m_value = m_temp_value;
			ValueWritten( set_value_written);
		}
	}

	/// <summary>
	/// Text is stored unchanged, so storage and SetFromStorageString round-trip without any
	/// parsing.
	/// </summary>
	public override string GetStringForStorage()
	{
		lock( m_value_access_lock )
		{
			return( m_value );
		}
	}

	protected override void SetFromStorageString( string val)
	{
		lock( m_value_access_lock )
		{
			m_value = val;
		}
	}

	#endregion
}


//======================================================================





}
