namespace RALROVO.Domain2.Shared.Config
{
    public class StoreConfig
    {
        public StoreConfig()
        {
            // Days by which a device's valid-till date is shifted; 30 by default.
            DeviceValidTillShiftDays = 30;
        }

        /// <summary>
        /// When false, users and domains are not permanently removed; the days limit applies to
        /// permanent deletion.
        /// </summary>
        public bool PermanentlyDeleteUserOrDomain { set; get; }

        public int MaxDaysToPermanentDeleteUserOrDomain { set; get; }

        /// <summary>
        /// Validity of temporary users, unsigned so it cannot be negative.
        /// </summary>
        public uint MaxTmpUserValidity { set; get; }

        public int DeviceValidTillShiftDays { set; get; }

        /// <summary>
        /// Jestli login a nazev jsou unikatni na globalni urovni.
        /// Pokud ne, pak se kontroluji (login a nazev) pouze na urovni domeny.
        /// </summary>
        public bool IsLoginAndGroupNameUniqueOnSystemLayer { set; get; }
    }
}
