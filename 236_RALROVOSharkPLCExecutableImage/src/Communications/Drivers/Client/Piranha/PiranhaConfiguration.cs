/*
 * Groups a Piranha setup into a redundancy mode, master settings and slave configuration; the
 * constructor runs Clear, so a fresh object already holds the defaults.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha
{
    /////////////////////////////////////////////////////////////////////////////
    //
    //
    public class PiranhaConfiguration
    {
        public enum EMode
        {
            MODE_FAST                = 0,                            // No HOT_STANDBY redundancy
            MODE_SAFE                = 1,                            // HOT_STANDBY redundancy
            MODE_CUSTOM_FAST        = 2,                            // Custom mode without HOT_STANDBY redundancy
            MODE_CUSTOM_SAFE        = 3,                            // Custom mode with HOT_STANDBY redundancy
            /// <summary>
            /// MODES_COUNT equals the number of modes listed before it and is not a mode itself.
            /// </summary>
            MODES_COUNT = 4,
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public EMode Mode;
        public Master Master = new Master();
        public ModulesConfiguration Slaves = new ModulesConfiguration();


        /////////////////////////////////////////////////////////////////////
        //
        //
        public PiranhaConfiguration()
        {
            this.Clear();
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public void Clear()
        {
            // Defaults to MODE_SAFE, then resets Master and Slaves in place rather than replacing
            // them, so existing references to them remain shared.
            this.Mode = EMode.MODE_SAFE;
            
            this.Master.Clear();
            this.Slaves.Clear();
        }
    }
}
