/*
 * Holds an id, name, type text, maximum length and default value.
 */
using System;

namespace RALROVO.SCADA.Modules.UserData.Shared
{
    public class UserDataProperty
    {
        public int Id;
        public string Name;
        public string Type;
        public int MaxLength;
        public string DefaultValue;
    }
}
