/*
 * Holds an alarm-point value for a communication channel, with separate input and output values.
 * Each value is paired with its own runtime attributes from the base class. Reads and writes of a
 * value-attribute pair take SyncRoot, so a reader never gets a value with attributes from another
 * write. Only the object-typed and AlarmPointValue-typed accessors work; the double, bool, long
 * and string accessors throw. Input writes can be replaced by a fallback value on communication
 * errors, and every typed write raises the value-set handlers after the lock is released.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    public class AlarmPointCommunicationVariable : CommunicationVariable
    {
        #region Variables

        /// <summary>
        /// This is the current input value. It is replaced by m_DefaultBadComm when a write carries
        /// CommError and the fallback is enabled.
        /// </summary>
        AlarmPointValue m_input_value;
        /// <summary>
        /// This is the current output value. It is stored exactly as given, with no fallback check.
        /// </summary>
        AlarmPointValue m_output_value;
        /// <summary>
        /// This is the fallback for input on communication errors. It starts as the constructor's
        /// initial value, SetDefaultValueIfBadComm can replace it, and the storage path resets it
        /// to Empty.
        /// </summary>
        AlarmPointValue m_DefaultBadComm;

        #endregion  //Variables

        #region Construction

        /// <summary>
        /// All three values start from init_value, so the fallback equals the initial value until
        /// it is set explicitly.
        /// </summary>
        public AlarmPointCommunicationVariable(string name, string unit, ValueAccess value_access, AlarmPointValue init_value, Guid guid) :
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
                return typeof(AlarmPointValue); 
            }
        }
        #endregion  //Properties

        #region Methods

        public override object GetValue(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
           return GetAlarmPointValue(type, out value_data, transformation);
        }
        /// <summary>
        /// Returns the value and its attributes for the chosen side under one lock, so the pair
        /// stays consistent. Any selection other than Input reads the output side, and the
        /// transformation argument is not used.
        /// </summary>
        public AlarmPointValue GetAlarmPointValue(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation)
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
        /// This and the other scalar getters below always throw ApplicationException, so callers
        /// must use GetValue or GetAlarmPointValue.
        /// </summary>
        public override double GetDouble(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            throw new ApplicationException("AlarmPoint doesn't have a double value.");
        }

        public override bool GetBool(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            throw new ApplicationException("AlarmPoint doesn't have a bool value.");
        }
        public override long GetInt64(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            throw new ApplicationException("AlarmPoint doesn't have a long value.");
        }
        public override string GetString(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            throw new ApplicationException("AlarmPoint doesn't have a string value.");
        }


        public override void SetDoubleValue(ValueSelection type, double val, RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            throw new ApplicationException("not implemented for AlarmPoint");
        }

        /// <summary>
        /// A value that is not an AlarmPointValue is ignored without error. Any exception raised
        /// while setting is swallowed, including one from the value-set handlers, so the caller
        /// gets no sign that the write failed.
        /// </summary>
        public override void SetValue(ValueSelection type, object val, RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            try
            {
                if (val is AlarmPointValue)
                {
                    var tpg_val = (AlarmPointValue)val;
                    SetAlarmPointValue(type, tpg_val, value_data, transformation);
                }
            }
            catch
            {
            }
        }
        public override void SetBoolValue(ValueSelection type, bool val, RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            throw new ApplicationException("not implemented for AlarmPoint");
        }
        public void SetAlarmPointValue(ValueSelection type, AlarmPointValue val, RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            // Any selection other than Input writes the output side.
            if (type == ValueSelection.Input)
            {
                lock (SyncRoot)
                {
                    // When the fallback is on and the quality carries the CommError flag, the
                    // incoming value is dropped and the fallback is stored, while value_data is
                    // still kept.
                    if (m_UseDefaultValueIfBadComm && (value_data.Quality & ValueQuality.CommError) ==
                        ValueQuality.CommError)
                    {
                        // The mask test matches whenever the CommError bit is set, even when other
                        // quality bits are set with it.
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

            // The handlers run after the lock is released, once per call, whether or not the value
            // changed.
            CallValueSetEventHandlers(type);
        }
        /// <summary>
        /// This hook resets the input value to the fallback and leaves the input attributes as they
        /// are.
        /// </summary>
        protected override void SetDefaultBadCommValue()
        {
            m_input_value = m_DefaultBadComm;
        }
        public override void SetInt64Value(ValueSelection type, long val, RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            throw new ApplicationException("not implemented for AlarmPoint");
        }
        public override void SetStringValue(ValueSelection type, string val, RuntimeValueAttributes value_data, ValueTransformation transformation)
        {
            throw new ApplicationException("not implemented for AlarmPoint");
        }

        /// <summary>
        /// Storage does not carry the value. This returns an empty string with current-time, good
        /// attributes.
        /// </summary>
        public override string GetStringForStorage(out RuntimeValueAttributes value_data)
        {
            value_data = RuntimeValueAttributes.NowAndGood;
            return string.Empty;
        }
        /// <summary>
        /// The stored string and attributes are ignored, and the input value is reset to Empty. A
        /// restored variable therefore does not get its saved value back.
        /// </summary>
        public override void SetFromStorageString(string val, RuntimeValueAttributes value_data)
        {
            lock (SyncRoot)
            {
                m_input_value = AlarmPointValue.Empty;
            }
        }
        /// <summary>
        /// The fallback is stored as an empty string too. Its matching setter ignores its argument
        /// and resets the fallback to Empty.
        /// </summary>
        public override string GetDefaultValueIfBadCommStringForStorage()
        {
            return string.Empty;
        }
        public override void SetDefaultValueIfBadCommFromStorageString(string val)
        {
            m_DefaultBadComm = AlarmPointValue.Empty;
        }

        public override object GetDefaultValueIfBadComm()
        {
            return m_DefaultBadComm;
        }

        /// <summary>
        /// An argument of another type makes the cast throw. That exception is swallowed, so the
        /// fallback stays unchanged.
        /// </summary>
        public override void SetDefaultValueIfBadComm(object val)
        {
            try
            {
                m_DefaultBadComm = (AlarmPointValue)val;
            }
            catch
            {
            }
        }
        #endregion  //Methods
    }
}
