using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.IO;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
	/// <summary>
	/// Base for typed process variables. Each holds separate input and output values, each with its
	/// own timestamp and quality. All access to these goes through a lock on SyncRoot.
	/// </summary>
	public abstract class CommunicationVariable
	{
   		/// <summary>
   		/// A WriteHysteresis of this value means any change is allowed to be written.
   		/// </summary>
   		public const double AnyChange = -1;

		public const int LockTimeOut = -1;
		protected volatile bool m_UseDefaultValueIfBadComm;

		private object m_parent_structure;

		private ICommunicationParameters m_communication_parameters;

                private string m_name;
		private string m_unit;
		private TimeSpan m_update_period;
		private Guid m_guid;
		private LinearInterpolation m_interpolation_transform;
		private DateTime m_last_write_time;

    		protected CommunicationBlockStatus m_communication_block;

		public abstract object GetDefaultValueIfBadComm();
		public abstract void SetDefaultValueIfBadComm( object val );
		protected abstract void SetDefaultBadCommValue();
		public bool UseDefaultValueIfBadComm{ get{ return m_UseDefaultValueIfBadComm; } set{ m_UseDefaultValueIfBadComm = value; } }

		#region factory methods

		/// <summary>
		/// Builds a variable from a type name resolved by Type.GetType. Unrecognised or unresolved
		/// names return null. New variables are read/write with a zero, false, empty or minimal
		/// initial value.
		/// </summary>
		public static CommunicationVariable CreateVariable( string type, string name, string unit, System.Guid guid )
		{
			try
			{
				Type t = Type.GetType( type );
				if( t == typeof( double ) )
					return new DoubleCommunicationVariable( name, unit, ValueAccess.Read | ValueAccess.Write, 0, guid );
				else if( t == typeof( bool ) )
					return new BoolCommunicationVariable( name, unit, ValueAccess.Read | ValueAccess.Write, false, guid );
				else if( t == typeof( long ) )
					return new Int64CommunicationVariable( name, unit, ValueAccess.Read | ValueAccess.Write, 0, guid );
				else if( t == typeof( string ) )
					return new StringCommunicationVariable( name, unit, ValueAccess.Read | ValueAccess.Write, "", guid );
				else if( t == typeof( DateTime ) )
					return new DateTimeCommunicationVariable( name, unit, ValueAccess.Read | ValueAccess.Write, DateTime.MinValue, guid );
				else if( t == typeof( TPGValue ) )
					return new TPGCommunicationVariable( name, unit, ValueAccess.Read | ValueAccess.Write, TPGValue.CreateMinimalWellDefined(), guid );
				else if( t == typeof( ByteArrayValue ) )
					return new ByteArrayCommunicationVariable( name, unit, ValueAccess.Read | ValueAccess.Write, ByteArrayValue.Empty, guid );
			}
			catch( System.Reflection.TargetInvocationException )
			{
			}
			catch( ArgumentNullException )
			{
			}
			return null;
		}
		
		/// <summary>
		/// Copies a variable's settings and its current input value and attributes. The copy's
		/// initial value comes from CreateVariable's defaults. Communication parameters and the
		/// interpolation table are cloned, while the parent structure is shared.
		/// </summary>
		public static CommunicationVariable CreateVariable( CommunicationVariable variable )
	        {
			CommunicationVariable newvariable = CreateVariable( variable.UnderlyingType.ToString(), variable.Name, variable.Unit, variable.GUID );
			RuntimeValueAttributes data;
			object value = variable.GetValue( ValueSelection.Input, out data, ValueTransformation.None );
			// SetValue may raise OnValueSet on the new variable. No handlers are attached at this
			// point, so nothing runs.
			if( newvariable is ByteArrayCommunicationVariable )
				( (ByteArrayCommunicationVariable) newvariable ).SetByteArrayValue( ValueSelection.Input, (ByteArrayValue) value, data, ValueTransformation.None );
			else
				newvariable.SetValue( ValueSelection.Input, value, data, ValueTransformation.None );
			newvariable.Access = variable.Access;
	                newvariable.CommunicationBlock = variable.CommunicationBlock;
	                if( variable.CommunicationParameters != null )
	                        newvariable.CommunicationParameters = variable.CommunicationParameters.CloneCommunicationParameters();
			newvariable.BoolNegated = variable.BoolNegated;
                        newvariable.KTransform = variable.KTransform;
                        newvariable.QTransform = variable.QTransform;
                        newvariable.KPostTransform = variable.KPostTransform;
                        newvariable.QPostTransform = variable.QPostTransform;
                        newvariable.MaximalWriteFrequency = variable.MaximalWriteFrequency;
                        newvariable.WriteHysteresis = variable.WriteHysteresis;
			newvariable.ParentStructure = variable.ParentStructure;
			newvariable.UpdatePeriod = variable.UpdatePeriod;
			if( variable.LinearInterpolationTransform != null )
				newvariable.LinearInterpolationTransform = variable.LinearInterpolationTransform.Clone();
			return newvariable;
	        }

		/// <summary>
		/// Only these four types pass, even though CreateVariable can build more.
		/// </summary>
		public static void CheckVariableType( Type variable_type )
		{
            if ( variable_type != typeof( double ) && variable_type != typeof( bool ) &&
				variable_type != typeof( long ) && variable_type != typeof( string ) )
                throw new ArgumentException( "Cannot use variable of given type", "variable_type" );
		}

		#endregion

		#region public properties

		public object ParentStructure
		{
			get{ return m_parent_structure; }
			set{ m_parent_structure = value; }
		}

		public Guid GUID{ get{ return m_guid; } set{ m_guid = value; } }

		#endregion

		#region events
		public event ValueSetDelegate OnValueSet;
		public event ValueReadFromChannelDelegate OnValueReadFromChannel;
		public event ValueWrittenToChannelDelegate OnValueWrittenToChannel;
		#endregion

		#region public properties
		public ICommunicationParameters CommunicationParameters
		{
			get{ return m_communication_parameters; }
			set{ m_communication_parameters = value; }
		}

		public string Name{ get{ return m_name; } set{ m_name = value; } }
		public string Unit{ get{ return m_unit; } set{ m_unit = value; } }
		public TimeSpan UpdatePeriod{ get{ return m_update_period; } set{ m_update_period = value; } }

		/// <summary>When the engine last queued a write of this variable (forced writes repeat after a period).</summary>
		public DateTime LastAppendWriteQueue { get; set; }

		public CommunicationBlockStatus CommunicationBlock
		{
			get
			{
				lock( SyncRoot )
				{
					return m_communication_block;
				}
			}
			set
			{
				lock( SyncRoot )
				{
					m_communication_block = value;
				}
			}
		}

		public RuntimeValueAttributes GetValueData( ValueSelection type )
		{
			lock( SyncRoot )
			{
				if( type == ValueSelection.Input )
					return m_input_value_data;
				else return m_output_value_data;
			}
		}

		public TimeSpan MaximalWriteFrequency{ get{ return m_maximal_write_frequency; } set{ m_maximal_write_frequency = value; } }
                public double WriteHysteresis{ get{ return m_write_hysteresis; } set{ m_write_hysteresis = value; } }

		/// <summary>
		/// When fallback is enabled and the incoming input quality has the Bad bit, the input value
		/// is replaced by the fallback before the attributes are stored.
		/// </summary>
		public void SetValueData( ValueSelection type, RuntimeValueAttributes value_data )
		{
			lock( SyncRoot )
			{
				if( type == ValueSelection.Input )
				{
					if( m_UseDefaultValueIfBadComm && ( value_data.Quality & ValueQuality.Bad ) == ValueQuality.Bad )
						SetDefaultBadCommValue();
					m_input_value_data = value_data;
				}
				else m_output_value_data = value_data;
			}
		}

		public ValueAccess Access
		{
			get{ lock( SyncRoot ){ return m_value_access; } }
			set{ lock( SyncRoot ){ m_value_access = value; } }
		}

		public bool BoolNegated{ get{ return m_bool_negated; } set{ m_bool_negated = value; } }

		public double KTransform { get { return m_k_transform; } set { m_k_transform = value; } }
		public double QTransform { get { return m_q_transform; } set { m_q_transform = value; } }
                public double KPostTransform { get { return m_k_post_transform; } set { m_k_post_transform = value; } }
                public double QPostTransform { get { return m_q_post_transform; } set { m_q_post_transform = value; } }
		public LinearInterpolation LinearInterpolationTransform{ get{ return m_interpolation_transform; } set{ m_interpolation_transform = value; } }

		#endregion

		#region protected fields

		protected static object SyncRoot = new object();

		protected RuntimeValueAttributes m_input_value_data;
		protected RuntimeValueAttributes m_output_value_data;

		protected ValueAccess m_value_access;
		private bool m_bool_negated = false;
		protected TimeSpan m_maximal_write_frequency;
		private double m_k_transform = 1;
		private double m_q_transform = 0;
		private double m_k_post_transform = 1;
		private double m_q_post_transform = 0;
                protected double m_write_hysteresis = AnyChange;
		#endregion

		public abstract System.Type UnderlyingType{ get; }

		public void ResetLastWriteHistory(){ m_last_write_time = DateTime.MinValue; }

		/// <summary>
		/// Both conditions must hold. The minimum interval since the last SetLastWrites call must
		/// have passed, and the new value must differ from the current raw input by more than the
		/// hysteresis. With hysteresis 0.5 and input 10, a value of 10.4 is refused and 10.6 is
		/// allowed.
		/// </summary>
		public bool CanWrite( double new_value )
		{
			// After ResetLastWriteHistory the last write time is DateTime.MinValue, so the time
			// test passes at once.
			bool time_exceeds = DateTime.UtcNow >= m_last_write_time + m_maximal_write_frequency;
                        RuntimeValueAttributes data;
                        // The comparison uses the raw input value (no transformation), not the
                        // last written value. Types whose GetDouble throws therefore throw here
                        // unless hysteresis is AnyChange.
                        bool hysteresis_exceeds = ( m_write_hysteresis == AnyChange || Math.Abs( this.GetDouble( ValueSelection.Input, out data, ValueTransformation.None ) - new_value ) > m_write_hysteresis );
			return time_exceeds && hysteresis_exceeds;
		}

		public void SetLastWrites()
		{
			m_last_write_time = DateTime.UtcNow;
		}

        	public CommunicationVariable( string name, string unit, ValueAccess value_access, Guid guid )
	        {
        		m_guid = guid;
			m_name = name;
	        	m_unit = unit;
			m_value_access = value_access;
	        	// Both values start with Bad quality and a MinValue time until a real reading or
	        	// write arrives.
	        	m_input_value_data.Time = DateTime.MinValue;
	        	m_input_value_data.Quality = ValueQuality.Bad;
        		m_output_value_data.Time = DateTime.MinValue;
	        	m_output_value_data.Quality = ValueQuality.Bad;
	        	m_interpolation_transform = null;
		}

		#region get value methods

		public abstract object GetValue( ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation );
		public abstract double GetDouble( ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation );
		public abstract bool GetBool( ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation );
		public abstract long GetInt64( ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation );
		public abstract string GetString( ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation );
		#endregion

		#region set value methods

		public abstract void SetDoubleValue( ValueSelection type, double val, RuntimeValueAttributes value_data, ValueTransformation transformation );
		public abstract void SetValue( ValueSelection type, object val, RuntimeValueAttributes value_data, ValueTransformation transformation );
		public abstract void SetBoolValue( ValueSelection type, bool val, RuntimeValueAttributes value_data, ValueTransformation transformation );
		public abstract void SetInt64Value( ValueSelection type, long val, RuntimeValueAttributes value_data, ValueTransformation transformation );
		public abstract void SetStringValue( ValueSelection type, string val, RuntimeValueAttributes value_data, ValueTransformation transformation );

		#endregion

		#region storage methods

		public abstract string GetStringForStorage( out RuntimeValueAttributes value_data );
		public abstract void SetFromStorageString( string val, RuntimeValueAttributes value_data );

		public abstract string GetDefaultValueIfBadCommStringForStorage();
		public abstract void SetDefaultValueIfBadCommFromStorageString( string val );
		#endregion

		#region helper methods
		/// <summary>
		/// Direct applies k*v+q, then the optional interpolation, then kPost*v+qPost. Reverse
		/// undoes these steps in the opposite order. With k=2, q=1 and no other scaling, 3 maps to
		/// 7 and 7 maps back to 3.
		/// </summary>
		protected double ComputeTransformedValue(double val, ValueTransformation transformation)
		{
			if( transformation == ValueTransformation.None )
				return val;
			else if( transformation == ValueTransformation.Direct )
			{
				val = m_k_transform * val + m_q_transform;
				if ( m_interpolation_transform != null )
					val = m_interpolation_transform.ComputeY( val );
				return m_k_post_transform * val + m_q_post_transform;
			}
			else if( transformation == ValueTransformation.Reverse )
			{
				try
				{
					// A zero factor here gives infinity or NaN rather than an exception. The catch
					// covers throws from ComputeX; after such a throw, the partly reversed val is
					// returned.
					val = (val - m_q_post_transform) / m_k_post_transform;
					if ( m_interpolation_transform != null )
						val = m_interpolation_transform.ComputeX( val );
					return (val - m_q_transform) / m_k_transform;
				}
				catch{}
			}
			return val;
		}
		
		/// <summary>
		/// Inversion is applied only when some transformation is requested. Raw (None) reads and
		/// writes see the stored value unchanged.
		/// </summary>
		protected bool NegateIfSetToBeNegated( bool val, ValueTransformation transformation )
		{
			if( transformation != ValueTransformation.None )
				if( m_bool_negated ) return !val;
			return val;
		}

		/// <summary>
		/// Invokes event OnValueSet; passed as argument is the value selector
		/// (input/output).
		/// </summary>
		protected void CallValueSetEventHandlers( ValueSelection value_type )
		{
			// Handlers run on the caller's thread. SetBoolValue invokes this after releasing the
			// lock.
			if( OnValueSet != null )
				OnValueSet( this, value_type );
		}

		public void LaunchVariableWrittenEvent()
		{
			if( this.OnValueWrittenToChannel != null )
				OnValueWrittenToChannel( this );
		}

		public void LaunchVariableReadEvent()
		{
			if( this.OnValueReadFromChannel != null )
				OnValueReadFromChannel( this );
		}
		#endregion
	}

	/// <summary>
	/// Boolean variable. Numeric writes treat any nonzero value as true; numeric reads give 1 or 0
	/// after optional negation.
	/// </summary>
	public class BoolCommunicationVariable : CommunicationVariable
	{
		private bool m_input_value;
		private bool m_output_value;
		private bool m_DefaultBadComm;

		public bool DefaultBadComm
		{
			get{ return m_DefaultBadComm; }
			set{ m_DefaultBadComm = value; }
		}


		public BoolCommunicationVariable( string name, string unit, ValueAccess value_access, bool init_value, Guid guid ) : base( name, unit, value_access, guid )
		{
			m_input_value = init_value;
			m_output_value = init_value;
			m_DefaultBadComm = false;
		}

		public override Type UnderlyingType { get { return typeof( bool ); } }

		#region get value methods
		public override object GetValue( ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation ){ return GetBool( type, out value_data, transformation );}
		public override double GetDouble( ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation ){ return ( GetBool( type, out value_data, transformation ) ? 1.0 : 0.0 );}
		public override bool GetBool( ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation )
		{
			lock( SyncRoot )
			{
				if( type == ValueSelection.Input )
				{
					value_data = m_input_value_data;
					return NegateIfSetToBeNegated( m_input_value, transformation );
				}
				else
				{
					value_data = m_output_value_data;
					return NegateIfSetToBeNegated( m_output_value, transformation );
				}
			}
		}
		public override long GetInt64( ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation ){ return ( GetBool( type, out value_data, transformation ) ? 1 : 0 );}
		public override string GetString( ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation ){ return GetBool( type, out value_data, transformation ).ToString( CultureInfo.InvariantCulture );}
		#endregion

		#region set value methods
		public override void SetDoubleValue( ValueSelection type, double val, RuntimeValueAttributes value_data, ValueTransformation transformation ){ SetBoolValue( type, ( (val == 0.0 ) ? false : true ), value_data, transformation ); }
		/// <summary>
		/// A value that Convert.ToBoolean cannot convert is stored as false rather than rejected.
		/// </summary>
		public override void SetValue( ValueSelection type, object val, RuntimeValueAttributes value_data, ValueTransformation transformation )
		{
			bool result = false;
			try { result = Convert.ToBoolean( val, CultureInfo.InvariantCulture ); }
			catch{}
			SetBoolValue( type, result, value_data, transformation );
		}
		public override void SetBoolValue( ValueSelection type, bool val, RuntimeValueAttributes value_data, ValueTransformation transformation )
		{
			lock( SyncRoot )
			{
				if( type == ValueSelection.Input )
				{
					// The fallback is stored as it stands, without negation, while a normal input
					// value is negated on the way in when requested.
					if( m_UseDefaultValueIfBadComm && ( value_data.Quality & ValueQuality.Bad ) == ValueQuality.Bad )
						m_input_value = m_DefaultBadComm;
					else
						m_input_value = NegateIfSetToBeNegated( val, transformation );
					m_input_value_data = value_data;
				}
				else
				{
					m_output_value_data = value_data;
					// Output values are always stored, with no fallback substitution.
					m_output_value = NegateIfSetToBeNegated( val, transformation );
				}
			}

			CallValueSetEventHandlers( type );
		}

		protected override void SetDefaultBadCommValue(){ m_input_value = m_DefaultBadComm; }

		public override void SetInt64Value( ValueSelection type, long val, RuntimeValueAttributes value_data, ValueTransformation transformation ){ SetBoolValue( type, ( ( val == 0 ) ? false : true ), value_data, transformation ); }
		public override void SetStringValue( ValueSelection type, string val, RuntimeValueAttributes value_data, ValueTransformation transformation ){ SetValue( type, val, value_data, transformation );}
		#endregion

		#region storage methods
		public override string GetStringForStorage( out RuntimeValueAttributes value_data )
		{
			lock( SyncRoot )
			{
				value_data = m_input_value_data;
				// Storage strings hold the raw stored value, never the negated one, and use XML
				// boolean text.
				return System.Xml.XmlConvert.ToString( m_input_value );
			}
		}
		public override void SetFromStorageString( string val, RuntimeValueAttributes value_data )
		{
			lock( SyncRoot )
			{
				m_input_value_data = value_data;
				m_input_value = System.Xml.XmlConvert.ToBoolean( val );
			}
		}

		public override string GetDefaultValueIfBadCommStringForStorage(){ return System.Xml.XmlConvert.ToString( m_DefaultBadComm ); }
		public override void SetDefaultValueIfBadCommFromStorageString( string val ){ m_DefaultBadComm = System.Xml.XmlConvert.ToBoolean( val ); }
		public override object GetDefaultValueIfBadComm() { return m_DefaultBadComm; }
		/// <summary>
		/// A value that is not a boxed bool is ignored, and the previous fallback is kept.
		/// </summary>
		public override void SetDefaultValueIfBadComm( object val ) { 
                    try { m_DefaultBadComm = (bool) val; }
                    catch {  }
		}
		#endregion
	}

#if false // repeat of 331 Data/ByteArrayValue.cs, which is built (172 and ByteArrayVariable call its Read, ReadNonBlock and LoadFromXML)
	/// <summary>
	/// A byte payload tagged with an identifying Guid. Empty has an all-zero Guid and a null array.
	/// </summary>
	public struct ByteArrayValue
	{
		public Guid ArrayIdentification;
		public byte[] DataArray;
		public static ByteArrayValue Empty
		{
			get{ return new ByteArrayValue(); }
		}
		public ByteArrayValue( Guid id, byte[] byte_array )
		{
			ArrayIdentification = id;
			DataArray = byte_array;
		}

		public void SaveToXML( XmlWriter writer )
		{
			writer.WriteElementString( "ID", ArrayIdentification.ToString() );
			// A null array writes no Data element at all.
			if( DataArray != null )
				writer.WriteElementString( "Data", Convert.ToBase64String( DataArray, 0, DataArray.Length ) );
		}

		/// <summary>
		/// Writes the 16 Guid bytes, an int length, then the bytes. A null array is written as
		/// length 0, so it cannot be told apart from an empty array when read back.
		/// </summary>
		public void Write( BinaryWriter writer )
		{
			writer.Write( ArrayIdentification.ToByteArray() );
			if( DataArray != null )
			{
				writer.Write( DataArray.Length );
				writer.Write( DataArray );
			}
			else writer.Write( (int) 0 );
		}
	}
#endif

	/// <summary>
	/// Byte-array variable. Only GetValue, GetByteArrayValue and SetByteArrayValue work; every
	/// scalar and storage accessor throws.
	/// </summary>
	public class ByteArrayCommunicationVariable : CommunicationVariable
	{
		private ByteArrayValue m_input_value;
		private ByteArrayValue m_output_value;
		private ByteArrayValue m_DefaultBadComm;
		public ByteArrayCommunicationVariable( string name, string unit, ValueAccess value_access, ByteArrayValue init_value, Guid guid ) : base( name, unit, value_access, guid )
		{
			m_input_value = init_value;
			m_output_value = init_value;
			m_DefaultBadComm = init_value;
		}

		public override Type UnderlyingType { get { return typeof( ByteArrayValue ); } }

		#region get value methods
		public override object GetValue( ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation ){ return GetByteArrayValue( type, out value_data, transformation );}
		public ByteArrayValue GetByteArrayValue( ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation )
		{
			lock( SyncRoot )
			{
				if( type == ValueSelection.Input )
				{
					value_data = m_input_value_data;
					return m_input_value;
				}
				else 
				{
					value_data = m_output_value_data;
					return m_output_value;
				}
			}
		}

		public override double GetDouble( ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation ){ throw new ApplicationException( "Byte array doesn't have a double value." ); }
		public override bool GetBool( ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation ){ throw new ApplicationException( "Byte array doesn't have a bool value." ); }
		public override long GetInt64( ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation ){ throw new ApplicationException( "Byte array doesn't have a long value." ); }
		public override string GetString( ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation ){ throw new ApplicationException( "Byte array doesn't have a string value." ); }
		#endregion

		#region set value methods
		public override void SetDoubleValue( ValueSelection type, double val, RuntimeValueAttributes value_data, ValueTransformation transformation ){ throw new ApplicationException( "not implemented for byte array" ); }
		public override void SetValue( ValueSelection type, object val, RuntimeValueAttributes value_data, ValueTransformation transformation ){ throw new ApplicationException( "not implemented for byte array" ); }
		public override void SetBoolValue( ValueSelection type, bool val, RuntimeValueAttributes value_data, ValueTransformation transformation ){ throw new ApplicationException( "not implemented for byte array" ); }
		/// <summary>
		/// Unlike the bool setter, this raises no OnValueSet event, and the transformation argument
		/// has no effect.
		/// </summary>
		public void SetByteArrayValue( ValueSelection type, ByteArrayValue val, RuntimeValueAttributes value_data, ValueTransformation transformation )
		{
			lock( SyncRoot )
			{
				if( type == ValueSelection.Input )
				{
					if( m_UseDefaultValueIfBadComm && ( value_data.Quality & ValueQuality.Bad ) == ValueQuality.Bad )
						val = m_DefaultBadComm;
					m_input_value_data = value_data;
					m_input_value  = val;
				}
				else
				{
					m_output_value_data = value_data;
					m_output_value = val;
				}
			}
		}
		protected override void SetDefaultBadCommValue(){ m_input_value = m_DefaultBadComm; }
		public override void SetInt64Value( ValueSelection type, long val, RuntimeValueAttributes value_data, ValueTransformation transformation ){ throw new ApplicationException( "not implemented for byte array" ); }
		public override void SetStringValue( ValueSelection type, string val, RuntimeValueAttributes value_data, ValueTransformation transformation ){ throw new ApplicationException( "not implemented for byte array" ); }
		#endregion

		#region storage methods
		public override string GetStringForStorage( out RuntimeValueAttributes value_data ){ throw new ApplicationException( "not implemented for byte array" ); }
		public override void SetFromStorageString( string val, RuntimeValueAttributes value_data ){ throw new ApplicationException( "not implemented for byte array" ); }
		public override string GetDefaultValueIfBadCommStringForStorage() { throw new ApplicationException( "not implemented for byte array" ); }
		public override void SetDefaultValueIfBadCommFromStorageString( string val ){ throw new ApplicationException( "not implemented for byte array" ); }
		public override object GetDefaultValueIfBadComm() { throw new ApplicationException( "not implemented for byte array" ); }
		public override void SetDefaultValueIfBadComm( object val ){ throw new ApplicationException( "not implemented for byte array" ); }
		#endregion
	}
}

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
	/// <summary>
	/// Timestamp and quality that accompany each stored value.
	/// </summary>
	public struct RuntimeValueAttributes
	{
		/// <summary>
		/// A moment of acquiring the runtime value.
		/// </summary>
		public System.DateTime Time;
		/// <summary>
		/// Quality of result of the last reading.
		/// </summary>
		public ValueQuality Quality;
		/// <summary>
		/// The epoch has Unspecified kind, so times built from seconds carry no UTC marking.
		/// </summary>
		public static readonly System.DateTime m_epoch_start = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified );

		/// <summary>
		/// Constructs struct with given values.
		/// </summary>
		/// <param name="time"> a moment of acquiring the rtime value </param>
		/// <param name="quality"> quality of result of last reading </param>
		public RuntimeValueAttributes( System.DateTime time, ValueQuality quality )
		{
			Time = time;
        		Quality = quality;
		}
		/// <summary>
		/// Seconds are counted from this epoch. For example, 86400 gives 1970-01-02 00:00:00.
		/// </summary>
		public RuntimeValueAttributes( int seconds_from_1970, ValueQuality quality )
		{
			Time = m_epoch_start + TimeSpan.FromSeconds( seconds_from_1970 );
        		Quality = quality;
		}

		public static RuntimeValueAttributes NowAndGood
		{
			get
			{
				return new RuntimeValueAttributes( DateTime.UtcNow, ValueQuality.Good );
			}
		}

		public static RuntimeValueAttributes NowAndBad
		{
			get
			{
				return new RuntimeValueAttributes( DateTime.UtcNow, ValueQuality.Bad );
			}
		}

		public void SaveToXML( XmlWriter text_writer )
		{
			// Only millisecond precision is kept, and the time kind is not written. The text
			// parses back as Unspecified.
			text_writer.WriteElementString( "Time", Time.ToString( "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture ) );
			text_writer.WriteElementString( "Quality", Quality.ToString() );
		}

		/// <summary>
		/// Reads Time, Quality and Value children until the end tag of the enclosing element at the
		/// starting depth. Value's text is returned through val, which is null if absent.
		/// </summary>
		public void LoadFromXML( XmlReader node_reader, string enclosing_tag_name, out string val )
		{
			val = null;
			int depth = node_reader.Depth;
			while ( Auxiliary.ReadAndMoveToContent( node_reader ) )
			{
				// Empty elements are skipped, so an empty Value element leaves val null.
				if( node_reader.NodeType == XmlNodeType.Element && !node_reader.IsEmptyElement )
				{
					// IsInterned returns null for names that are not interned. The case labels are
					// literals, so they are interned and match; any other element is skipped.
					switch( string.IsInterned( node_reader.LocalName ) )
					{
						case "Time":
							Time = DateTime.ParseExact( node_reader.ReadString(), "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture );
							break;
						case "Quality":
							Quality = (ValueQuality) Auxiliary.EnumParse( typeof( ValueQuality ), node_reader.ReadString() );
							break;
						case "Value":
							val = node_reader.ReadString();
							break;
					}
				}
				if ( node_reader.Depth == depth && node_reader.LocalName == enclosing_tag_name
					&& node_reader.NodeType == XmlNodeType.EndElement )
					return;
			}
		}
	}
}
