namespace RALROVO.AlvoTix.FBDAdvancedControl
{
    //! Parameters for the tank controller PID
    public enum TORRIRENTankPIDParams { TI, TS, KP, ALFA, MVHL, DMVL, REG_CIS}
}
