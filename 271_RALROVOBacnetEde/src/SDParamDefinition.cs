using System;
using System.Globalization;

namespace RALROVO.Bacnet.Ede {
    /// <summary>
    /// Stores the Name and the Type of Parameter. Also if the Param is
    /// mandatory or optional. If it is optional, it may be empty. 
    /// The ParameterDefinitions are (or can be) used as keys in dictionary
    /// </summary>
    public class SDParamDefinition {

        /// <summary>
        /// The leading space in " keyname" is part of the name; export looks this definition up by
        /// Name, so removing the space breaks the match.
        /// </summary>
        public static readonly SDParamDefinition KeyName = new SDParamDefinition(" keyname", true, ParamType.@string);

        public static readonly SDParamDefinition DeviceObjInstance = new SDParamDefinition("device obj.-instance", true, ParamType.@int);
        public static readonly SDParamDefinition ObjectName = new SDParamDefinition("object-name", true, ParamType.@string);
        public static readonly SDParamDefinition ObjectType = new SDParamDefinition("object-type", true, ParamType.@int);
        public static readonly SDParamDefinition ObjectInstance = new SDParamDefinition("object-instance", true, ParamType.@int);

        /// <summary>
        /// Variable.Params is keyed by these Name strings, so each name must stay exactly as it
        /// appears in the file header.
        /// </summary>
        public static readonly SDParamDefinition UnitCode = new SDParamDefinition("unit-code", true, ParamType.@int);
        public static readonly SDParamDefinition HiLimit = new SDParamDefinition("hi-limit", false, ParamType.@double);
        public static readonly SDParamDefinition LowLimit = new SDParamDefinition("low-limit", false, ParamType.@double);
        public static readonly SDParamDefinition StateTextReference = new SDParamDefinition("state-text-reference", false, ParamType.@int);
        public static readonly SDParamDefinition Description = new SDParamDefinition("description", false, ParamType.@string);

        public static readonly SDParamDefinition MinPresentValue = new SDParamDefinition("min-present-value", false, ParamType.@double);
        public static readonly SDParamDefinition MaxPresentValue = new SDParamDefinition("max-present-value", false, ParamType.@double);

        public static readonly SDParamDefinition Commandable = new SDParamDefinition("commandable", false, ParamType.boolean);

        //Name of the Parameter, e.g. "unit-code"
        public string Name {get;	set;}
        //Is the parameter mandatory or optional. If optional, the device variable
        //may not work properly
        public bool Mandatory {get;set;}
        //Type of Parameter 
        public ParamType Type {get;	set;}

        //Constructor
        public SDParamDefinition(string name, bool mandatory, ParamType type) {
            //Set the values to the given ones
            Mandatory = mandatory;
            Type = type;
            // The name is stored exactly as given, without trimming or case folding; lookups
            // elsewhere compare with ordinal equality.
            Name = name;
        }

        //ToString Method which is needed for the DynList
        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, "Name: '{0}', Type: '{1}'", Name, Type);
        }
        //Enum for Types
        public enum ParamType {
            @int,
            @double,
            boolean,
            @string
            }
    }
}
