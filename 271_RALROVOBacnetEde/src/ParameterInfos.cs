/*
 * Defines the fixed set of sixteen record parameters and a table from id to description. Five are
 * mandatory: keyname, device obj.-instance, object-name, object-type and object-instance. The EDE
 * importer only accepts a header line and record rows that cover all five. All ids are lowercase,
 * which matters because header text is lowercased before it is compared with them.
 */
using System.Collections.Generic;

namespace RALROVO.Bacnet.Ede
{
    public static class ParameterInfos
    {
        #region Parameter information

        public static readonly ParameterInfo KeyName = new ParameterInfo("keyname", true);

        /// <summary>
        /// The only parameter with an alternative spelling: a header reading device-object-instance
        /// is taken as device obj.-instance.
        /// </summary>
        public static readonly ParameterInfo DeviceObjInstance = new ParameterInfo("device obj.-instance", true, "device-object-instance");

        public static readonly ParameterInfo ObjectName = new ParameterInfo("object-name", true);

        public static readonly ParameterInfo ObjectType = new ParameterInfo("object-type", true);

        public static readonly ParameterInfo ObjectInstance = new ParameterInfo("object-instance", true);

        public static readonly ParameterInfo StateTextReference = new ParameterInfo("state-text-reference", false);

        public static readonly ParameterInfo UnitCode = new ParameterInfo("unit-code", false);

        public static readonly ParameterInfo Description = new ParameterInfo("description", false);

        public static readonly ParameterInfo MinPresentValue = new ParameterInfo("min-present-value", false);

        public static readonly ParameterInfo MaxPresentValue = new ParameterInfo("max-present-value", false);

        public static readonly ParameterInfo PresentValueDefault = new ParameterInfo("present-value-default", false);

        public static readonly ParameterInfo Settable = new ParameterInfo("settable", false);

        public static readonly ParameterInfo SupportsCOV = new ParameterInfo("supports cov", false);

        public static readonly ParameterInfo HiLimit = new ParameterInfo("hi-limit", false);

        public static readonly ParameterInfo LowLimit = new ParameterInfo("low-limit", false);

        public static readonly ParameterInfo VendorSpecificAddress = new ParameterInfo("vendor-specific-address", false);

        /// <summary>
        /// Static fields initialize in textual order, so this table must stay below the fields it
        /// lists; moved above them, it would fail when reading Id from a field that is still null.
        /// </summary>
        public static readonly Dictionary<string, ParameterInfo> ParameterInfosDictionary = new Dictionary<string, ParameterInfo>()
        {
            { KeyName.Id, KeyName },
            { DeviceObjInstance.Id, DeviceObjInstance },
            { ObjectName.Id, ObjectName },
            { ObjectType.Id, ObjectType },
            { ObjectInstance.Id, ObjectInstance },
            { Description.Id, Description },
            { PresentValueDefault.Id, PresentValueDefault },
            { MinPresentValue.Id, MinPresentValue },
            { MaxPresentValue.Id, MaxPresentValue },
            { Settable.Id, Settable },
            { SupportsCOV.Id, SupportsCOV },
            { HiLimit.Id, HiLimit },
            { LowLimit.Id, LowLimit },
            { StateTextReference.Id, StateTextReference },
            { UnitCode.Id, UnitCode },
            { VendorSpecificAddress.Id, VendorSpecificAddress },
        };

        #endregion
    }
}
