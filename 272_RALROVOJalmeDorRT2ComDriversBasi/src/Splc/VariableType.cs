namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Splc
{
    ///<summary>
    /// <see cref="RALROVO.Db.Shared.DbDataType" >interni typova reprezentace hodnot v RALROVO Sheduleru</see>
    /// </summary>
    public enum VariableType
    {
        /// <summary>
        /// The numbers identify the value type on the wire, so keep them fixed and add new types at
        /// the end.
        /// </summary>
        VT_None = 0,
        VT_Double = 1,
        VT_Bool = 2,
        VT_Int64 = 3,
        VT_String = 4,
        VT_DateTime = 5,
        VT_TPG = 6,
        VT_ByteArray = 7
    }
}
