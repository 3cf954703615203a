/*
 * Holds a BasicTpgValue for a communication channel, with separate input and output values, each
 * paired with its own runtime attributes from the base class. Value-attribute pairs are read and
 * written under SyncRoot, so a reader never gets a value with another write's attributes. Only the
 * object-typed and BasicTpgValue-typed accessors work; the scalar getters and setters throw. Input
 * writes can fall back to a default value on communication errors, and each typed write raises the
 * value-set handlers once the lock is released.
 */
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    public class BasicTpgCommunicationVariable : CommunicationVariable
    {
        #region Variables

        /// <summary>
        /// This is the current input value. It takes the fallback instead of the incoming value
        /// when a write carries CommError and the fallback is enabled.
        /// </summary>
        BasicTpgValue m_input_value;
        /// <summary>
        /// This is the current output value. It is always stored exactly as written.
        /// </summary>
        BasicTpgValue m_output_value;
        /// <summary>
        /// This is the input fallback for communication errors. It starts equal to init_value and
        /// can be replaced by SetDefaultValueIfBadComm or reset to Empty from storage.
        /// </summary>
        BasicTpgValue m_DefaultBadComm;

        #endregion  //Variables
        #region Construction

        /// <summary>
        /// The input, output and fallback values all start from init_value.
        /// </summary>
        public BasicTpgCommunicationVariable(string name, string unit, ValueAccess value_access, BasicTpgValue init_value, Guid guid) :
            base(name, unit, value_access, guid)
        {
            m_input_value = init_value;
            m_output_value = init_value;
            m_DefaultBadComm = init_value;
        }

        #endregion  //Construction

        #region Properties

       
        public override Type UnderlyingType
        {
            get
            {
                return typeof(BasicTpgValue); 
            }
        }
        #endregion  //Properties

        #region Methods

        public override object GetValue(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
           return GetTPGValue(type, out value_data, transformation);
        }
        /// <summary>
        /// Returns the value and attributes of one side under a single lock, so the two match. Any
        /// selection other than Input returns the output side, and the transformation argument is
        /// not used.
        /// </summary>
        public BasicTpgValue GetTPGValue(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
             lock (SyncRoot)
            {
                if (type == ValueSelection.Input)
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
        /// <summary>
        /// This and the other scalar getters always throw ApplicationException. A TPG value can
        /// only be read through GetValue or GetTPGValue.
        /// </summary>
        public override double GetDouble(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            throw new ApplicationException("TPG doesn't have a double value.");
        }

        public override bool GetBool(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            throw new ApplicationException("TPG doesn't have a bool value.");
        }
        public override long GetInt64(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            throw new ApplicationException("TPG doesn't have a long value.");
        }
        public override string GetString(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            throw new ApplicationException("TPG doesn't have a string value.");
        }


        public override void SetDoubleValue(ValueSelection type, double val, RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            throw new ApplicationException("not implemented for TPG");
        }

        /// <summary>
        /// A value of another type is ignored silently. Any exception thrown while setting is
        /// swallowed, including one from a value-set handler, so a failed write is invisible to the
        /// caller.
        /// </summary>
        public override void SetValue(ValueSelection type, object val, RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            try
            {
                if (val is BasicTpgValue)
                {
                    var tpg_val = (BasicTpgValue)val;
                    SetTPGValue(type, tpg_val, value_data, transformation);
                }
            }
            catch
            {
            }
        }
        public override void SetBoolValue(ValueSelection type, bool val, RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            throw new ApplicationException("not implemented for TPG");
        }
        public void SetTPGValue(ValueSelection type, BasicTpgValue val, RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            // Any selection other than Input writes the output side.
            if (type == ValueSelection.Input)
            {
                lock (SyncRoot)
                {
                    // When the fallback is on and the CommError flag is set, the incoming
                    // value is replaced by the fallback, while value_data is still stored.
                    if (m_UseDefaultValueIfBadComm && (value_data.Quality & ValueQuality.CommError) ==
                        ValueQuality.CommError)
                    {
                        // The mask test matches whenever the CommError bit is present, even
                        // alongside other quality bits.
                        m_input_value = m_DefaultBadComm;
                    }
                    else
                    {
                        m_input_value = val;
                    }
              
                    m_input_value_data = value_data;
                }
            }
            else
            {
                lock (SyncRoot)
                {
                    m_output_value_data = value_data;
                    m_output_value = val;
                }
            }

            // The handlers run outside the lock, once per call, even when the new value equals the
            // old one.
            CallValueSetEventHandlers(type);
        }
        /// <summary>
        /// Resets the input value to the fallback and leaves the stored input attributes unchanged.
        /// </summary>
        protected override void SetDefaultBadCommValue()
        {
            m_input_value = m_DefaultBadComm;
        }
        public override void SetInt64Value(ValueSelection type, long val, RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            throw new ApplicationException("not implemented for TPG");
        }
        public override void SetStringValue(ValueSelection type, string val, RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            throw new ApplicationException("not implemented for TPG");
        }

        /// <summary>
        /// Storage does not carry the TPG value. It writes an empty string with current-time, good
        /// attributes.
        /// </summary>
        public override string GetStringForStorage(out RuntimeValueAttributes value_data)
        {
            value_data = RuntimeValueAttributes.NowAndGood;
            return string.Empty;
        }
        /// <summary>
        /// The string and attributes are ignored, and the input value becomes Empty. A restored
        /// variable therefore does not regain its saved value.
        /// </summary>
        public override void SetFromStorageString(string val, RuntimeValueAttributes value_data)
        {
            lock (SyncRoot)
            {
                m_input_value = BasicTpgValue.Empty;
            }
        }
        /// <summary>
        /// The fallback is also stored as an empty string. Its matching setter ignores its argument
        /// and resets the fallback to Empty.
        /// </summary>
        public override string GetDefaultValueIfBadCommStringForStorage()
        {
            return string.Empty;
        }
        public override void SetDefaultValueIfBadCommFromStorageString(string val)
        {
            m_DefaultBadComm = BasicTpgValue.Empty;
        }

        public override object GetDefaultValueIfBadComm()
        {
            return m_DefaultBadComm;
        }

        /// <summary>
        /// An argument of another type makes the cast throw. That exception is swallowed, so the
        /// previous fallback stays in place.
        /// </summary>
        public override void SetDefaultValueIfBadComm(object val)
        {
            try
            {
                m_DefaultBadComm = (BasicTpgValue)val;
            }
            catch
            {
            }
        }
        #endregion  //Methods
    }
}
