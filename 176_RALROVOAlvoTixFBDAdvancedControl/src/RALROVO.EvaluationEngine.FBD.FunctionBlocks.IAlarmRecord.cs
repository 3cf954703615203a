/*
 * Holds one alarm entry with a description, a value and a destination path, all as strings, plus a
 * timestamp taken when the record is created. Every field can be read and replaced through its
 * property, and no other logic is attached.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;


namespace RALROVO.AlvoTix.FBDAdvancedControl
{
    internal class AlarmRecord
    {
        #region Fields
            
        /// <summary>
        /// Set at construction from the local clock in 100-nanosecond ticks, and can be overwritten
        /// later through TimeStamp.
        /// </summary>
        long   m_time_stamp;
        string m_description;
        string m_value;
        string m_destination_path;
        
        #endregion Fields
        #region Properties
        
        public long TimeStamp
        {
            set { m_time_stamp = value; }
            get { return m_time_stamp; }
        }

        public string Description
        {
            set { m_description = value; }
            get { return m_description; }
        }

        public string Value
        {
            set { m_value = value; }
            get { return m_value; }
        }

        public string DestinationPath
        {
            set { m_destination_path = value; }
            get { return m_destination_path; }
        }
        
        #endregion Properties
        #region Constructors

        public AlarmRecord(string description, string value, string destination_path)
        {
		   m_description = description;
		   m_value = value;
		   m_destination_path = destination_path;
           // DateTime.Now is local time, so the stamp reflects the machine's time zone and clock
           // at the moment of construction.
           m_time_stamp = DateTime.Now.Ticks;
        }
        
        #endregion Constructors

    } // class AlarmRecord 
} // namespace RALROVO.AlvoTix.FBDAdvancedControl
