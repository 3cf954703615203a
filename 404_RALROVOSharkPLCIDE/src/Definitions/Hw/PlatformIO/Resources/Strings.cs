/*
 * Supplies the PlatformIO user interface texts as static read-only properties, each of which
 * passes one fixed English string to GT._ and returns what that call gives back. Because every
 * property is expression-bodied, each read calls GT._ again and no earlier result is cached. A
 * caller that keeps a returned string therefore holds the value from the moment it read the
 * property.
 */
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.PlatformIO.Resources
{
	public static class Strings
	{
		public static string Ok => GT._("OK");

		public static string Cancel => GT._("Cancel");

		public static string PropertyName => GT._("Property:");

		public static string ShiftValue => GT._("Shift");

		public static string AddProperty => GT._("Add");

		public static string DelProperty => GT._("Delete");

		public static string Register => GT._("Register");

		public static string Offset => GT._("Offset");

		public static string ByteCount => GT._("Byte count");

		public static string Argument1 => GT._("Arg1");

		public static string Argument2 => GT._("Arg2");

        public static string GlobalParameter => GT._("Global Parameter");

		public static string ReadOnly => GT._("Read Only");

        public static string DetectionProgress => GT._("Detection Progress");

        public static string FoundOWSensor => GT._("Found sensors");

        public static string FoundOWSensorImport => GT._("Import");

        public static string FoundOWSensorExists => GT._("Exists");

        public static string FoundOWSensorBus => GT._("Bus");

        public static string FoundOWSensorAddress => GT._("Address");

        public static string FoundOWSensorCrc => GT._("CRC");

        public static string FoundOWSensorFamily => GT._("Family");

        public static string FoundOWSensorPrototype => GT._("Prototype Name");

    }
}
