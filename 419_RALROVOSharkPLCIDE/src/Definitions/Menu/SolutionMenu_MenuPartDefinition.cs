/*
 * Supplies helpers for the solution menus. One helper is a predicate that accepts only code units
 * inside a library project. The others build a device-prototype label from its model name, two
 * version values and a non-release status suffix.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
	static partial class SolutionMenu
	{



		#region Command Predicates

		/// <summary>
		/// Requires an Item whose TypeId is "codeunit" and whose project, found through
		/// ParentsFirstOrDefault, has ProjectKind Library; anything else, including null, gives
		/// false.
		/// </summary>
		static bool IsLibraryItemPredicate(object target)
		{
			var item = target as RALROVO.ApplicationModel.Infrastructure.Document.Item;

			if (item == null || item.TypeId != "codeunit")
			{
				return false;
			}

			var project = item.ParentsFirstOrDefault("project");

			if (project == null)
			{
				return false;
			}

			return ProjectProperties.ProjectKind.Get(project) == ProjectKind.Library;
		}

		#endregion Command Predicates

		#region Helpers
		static string GetDescriptionForHwPrototype(RALROVO.ApplicationModel.Infrastructure.Document.Item devicePrototype)
		{
			string res = "";

			String PrototypeVersionDsp = DevicePrototypeProperties.VersionDisplayNameProperty.Get(devicePrototype);
			var PrototypeVersionId = DevicePrototypeProperties.PrototypeVersionIdProperty.Get(devicePrototype);
			String ModelDisplayName = DevicePrototypeProperties.ModelDisplayNameProperty.Get(devicePrototype);

			bool bError = false;
			// A display version of null, "" or "0" counts as missing, and so does an id that is
			// null or CodeVersion.None.
			bool versionMiss = (PrototypeVersionDsp == null || PrototypeVersionDsp == "" || PrototypeVersionDsp == "0");
			bool deviceVersionMiss = (PrototypeVersionId == CodeVersion.None || PrototypeVersionId == null);

			if (ModelDisplayName == null || ModelDisplayName == "")
			{
				// A non-empty Name marks the description as an error and is used in the error
				// message; otherwise ModelId becomes the display name without an error.
				if (ItemProperties.NameProperty.Get(devicePrototype) != "")
				{
					bError = true;
					ModelDisplayName = ItemProperties.NameProperty.Get(devicePrototype);
				}
				else
				{
					ModelDisplayName = DevicePrototypeProperties.ModelIdProperty.Get(devicePrototype);
				}
			}

			if (bError)
			{
				res = SH.Format("Missing model display name for {0}", ModelDisplayName);
			}
			else
			{
				// Built only when the id is present, as Major and Minor joined by a dot.
				string PrototypeVer = (!deviceVersionMiss)?SH.Format("{0}.{1}", PrototypeVersionId.Major, PrototypeVersionId.Minor):"";


				// The four branches cover each combination of the two missing flags. In the
				// templates, the display string is labelled Device ver. and the Major.Minor value
				// Prototype ver.
				if (deviceVersionMiss && versionMiss)
				{
					res = SH.Format(GT._("{0}{1}"), ModelDisplayName, GetStatusText(devicePrototype));
				}
				else if (versionMiss)
				{
					res = SH.Format(GT._("{0} (Prototype ver. {1}){2}"), ModelDisplayName, PrototypeVer, GetStatusText(devicePrototype));
				}
				else if (deviceVersionMiss)
				{
					res = SH.Format(GT._("{0} (Device ver. {1}){2}"), ModelDisplayName, PrototypeVersionDsp, GetStatusText(devicePrototype));
				}
				else
				{
					res = SH.Format(GT._("{0} (Device/Prototype ver. {1}/{2}){3}"), ModelDisplayName, PrototypeVersionDsp, PrototypeVer, GetStatusText(devicePrototype));
				}

			}
			return res;
		}

		/// <summary>
		/// Returns the status name in brackets with a leading space for any status other than
		/// Release, and null for Release.
		/// </summary>
		static string GetStatusText(RALROVO.ApplicationModel.Infrastructure.Document.Item devicePrototype)
		{
			LibraryElementStatus st = DevicePrototypeProperties.StatusProperty.Get(devicePrototype);
			if (st != LibraryElementStatus.Release)
			{
				return (" [" + GT._(st.ToString()) +"]");
			}
			return null;
		}
		#endregion
	}
}
