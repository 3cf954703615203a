/*
 * Holds the data that the definition accessor reads for one meter: a descriptor for each
 * selectable value and a set of communication parameters. Numeric settings are kept as the strings
 * read from XML rather than parsed numbers. Both constructors set defaults, so an object that was
 * only partly filled in still has usable values.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.MBus;
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MBus.Editor
{
    /// <summary>
    /// Describes one meter value: where it is found (telegram number, offset), its divVif text and
    /// how it is interpreted (signed, base-unit conversion).
    /// </summary>
    public class MBusMeterValueInfo
    {
        private string name;
        private string divVif;
        private string offset;
        private string telegramNo;
        private bool mSigned;
        private bool mConvertToBaseUnit;
        private bool fixedStructure; //Used for standard meters(means for definition from EN13757-3 spec.) 
        
        public bool ConvertToBaseUnit 
        {
            get { return mConvertToBaseUnit; }
            set { mConvertToBaseUnit = value; }
        }
        
        public bool Signed
        {
            get { return mSigned; }
            set { mSigned = value; }
        }   
        
        /// <summary>
        /// The accessor sets this to false for entries from value elements and to true for entries
        /// from fixedValue elements.
        /// </summary>
        public bool FixedStructure 
        {
            get { return fixedStructure ; }
            set { fixedStructure = value;}
        }


        
        public string TelegramNo
        {
            get { return telegramNo; }
            set { telegramNo = value; }
        }
        
        public string Offset 
        {
            get { return offset; }
            set { offset = value; }
        }
        
        public string DivVif 
        {
            get { return divVif; }
            set { divVif = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        
        /// <summary>
        /// Defaults are an empty name and "0" for each numeric string; fixedStructure is not
        /// assigned and so stays false.
        /// </summary>
        public MBusMeterValueInfo()
        {
            name = string.Empty;
            telegramNo = "0";
            offset = "0";
            DivVif = "0";
            this.mSigned = false;
            this.mConvertToBaseUnit = false;
        }

        /// <summary>
        /// Runs the parameterless constructor first, so only the name differs from the defaults.
        /// </summary>
        public MBusMeterValueInfo(string name)
            : this()
        {
            this.Name = name;
        }

        /// <summary>
        /// Returns the name field, so a descriptor prints as its name and a default one prints as
        /// an empty string.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
        
    }
    
    
    /// <summary>
    /// Communication settings for one meter, each starting at a default that the accessor
    /// overwrites only when the definition file has the matching element.
    /// </summary>
    public class MBusMeterParamsInfo
    {
        private string mTelegramCount;

        private string mTelegramTimeout;
        private MBusHWAddress.CommunicationProcessType mCommProcessType;
        private bool   mSend_SND_NKE;
        private bool   mSend_ULTRAHEAT_reset;
        
        public MBusHWAddress.CommunicationProcessType CommProcessType 
        { 
            get {
                return mCommProcessType; 
            } 
            set { 
                mCommProcessType = value;
            } 
        }

        #region ULTRAHEAT Protocol Section

	    public bool Send_ULTRAHEAT_reset  //Send reset to Ultraheat Meter or not
	    {
		    get 
		    {
			    return mSend_ULTRAHEAT_reset;
		    }
		    set 
		    {
			    mSend_ULTRAHEAT_reset = value;
		    }
	    }
        #endregion ULTRAHEAT Protocol Section

        #region EN13757-3 Protocol Section

        /// <summary>
        /// Defaults to true, so a meter whose definition omits send_SND_NKE still gets it enabled.
        /// </summary>
        public bool Send_SND_NKE 
        {
            get 
            {
                return mSend_SND_NKE;
            }
	        set 
            {
                mSend_SND_NKE = value;
            }
        }


	
	    /// <summary>
	    /// Kept as text; the default is "1500".
	    /// </summary>
	    public string TelegramTimeout
	    {
		    get 
		    {
			    return mTelegramTimeout;
		    }
		    set 
		    {
			    mTelegramTimeout = value;
		    }
	    }

	    public string TelegramCount
        {
		    get 
		    {
			    return mTelegramCount;
		    }
		    set 
		    {
			    mTelegramCount = value;
		    }
	    }

        #endregion EN13757-3 Protocol Section
        
        /// <summary>
        /// Defaults: the Standard communication process, telegram count "0", timeout "1500",
        /// SND_NKE enabled and the reset flag off.
        /// </summary>
        public MBusMeterParamsInfo()
        {
            mCommProcessType = MBusHWAddress.CommunicationProcessType.Standard;
            mTelegramCount = 0.ToString();
            mTelegramTimeout = 1500.ToString();
            mSend_SND_NKE = true;
            mSend_ULTRAHEAT_reset = false;
        }
    }
}
