using System;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Refactor.Resources
{
	#pragma warning disable 1591

	public static class Strings {

		public static string NameColon => GT._("Name:");

		public static string TypeColon => GT._("Type:");

		public static string ProjectColon => GT._("Project:");

		public static string FlagsColon => GT._("Flags:");

		public static string Retain => GT._("Retain");

		public static string InitialValueColon => GT._("Initial Value:");

		public static string ControllerColon => GT._("Controller:");

		public static string InstanceInitialValue => GT._("Initial Value");

		public static string MakeInitDefaultValueColon => GT._("Set initial value when equals to default value: ");

		public static string RemoveGlobalQuestion => GT._("Global variable definitions usage:");

		public static string RemoveGlobalTarget => GT._("Target");

		public static string RemoveGlobalLocation => GT._("Location");

		public static string RemoveGlobalName => GT._("Name");

		public static string RemoveGlobalType => GT._("Type");

		public static string Rename => GT._("Rename");

		public static string Find => GT._("Find");

		public static string GlobalResultType => GT._("Target");

		public static string GlobalResultPath => GT._("Location");

		public static string GlobalResultObjName => GT._("Name");

		public static string GlobalResultObjType => GT._("Type");
	}
	#pragma warning restore 1591
}
