using RALROVO.Core.Gettext;
using System;

namespace RALROVO.SharkPLC.IDE.Help.Resources
{
	/// <summary>
	/// Each property calls the gettext lookup on every read, so a change of UI culture shows up
	/// without rebuilding the class.
	/// </summary>
	public static class Strings 
	{
		/// <summary>
		/// Release Notes:
		/// </summary>
		public static System.String ReleaseNotesColon { get { return GT._("Release Notes:"); } }

		/// <summary>
		/// Loaded Modules:
		/// </summary>
		public static System.String LoadedModulesColon { get { return GT._("Loaded Modules:"); } }

		/// <summary>
		/// Release Notes
		/// </summary>
		public static System.String ReleaseNotes { get { return GT._("Release Notes"); } }

		/// <summary>
		/// Loaded Modules
		/// </summary>
		public static System.String LoadedModules { get { return GT._("Loaded Modules"); } }

		/// <summary>
		/// Licenses
		/// </summary>
		public static System.String Licenses { get { return GT._("Licenses"); } }

		/// <summary>
		/// Author:
		/// </summary>
		public static System.String AuthorColon { get { return GT._("Author:"); } }

		/// <summary>
		/// [AUTHOR_COMPANY]
		/// </summary>
		public static System.String AuthorCompany { get { return GT._("[AUTHOR_COMPANY]"); } }

		/// <summary>
		/// http://www.author.com
		/// </summary>
		public static System.Uri AuthorHttpUriFull { get { return new System.Uri(GT._("http://www.author.com")); } }

		/// <summary>
		/// [AUTHOR_HTTP_URI]
		/// </summary>
		public static System.String AuthorHttpUri { get { return GT._("[AUTHOR_HTTP_URI]"); } }

		/// <summary>
		/// mailto:info@author.com
		/// </summary>
		public static System.Uri AuthorMailUriFull { get { return new System.Uri(GT._("mailto:info@author.com")); } }

		/// <summary>
		/// [AUTHOR_MAIL_URI]
		/// </summary>
		public static System.String AuthorMailUri { get { return GT._("[AUTHOR_MAIL_URI]"); } }

		/// <summary>
		/// Distributor:
		/// </summary>
		public static System.String DistributorColon { get { return GT._("Distributor:"); } }

		/// <summary>
		/// [DISTRIBUTOR_COMPANY]
		/// </summary>
		public static System.String DistributorCompany { get { return GT._("[DISTRIBUTOR_COMPANY]"); } }

		/// <summary>
		/// http://www.distributor.com
		/// </summary>
		public static System.Uri DistributorHttpUriFull { get { return new System.Uri(GT._("http://www.distributor.com")); } }

		/// <summary>
		/// [DISTRIBUTOR_HTTP_URI]
		/// </summary>
		public static System.String DistributorHttpUri { get { return GT._("[DISTRIBUTOR_HTTP_URI]"); } }

		/// <summary>
		/// mailto:info@distributor.com
		/// </summary>
		public static System.Uri DistributorMailUriFull { get { return new System.Uri(GT._("mailto:info@distributor.com")); } }

		/// <summary>
		/// [DISTRIBUTOR_MAIL_URI]
		/// </summary>
		public static System.String DistributorMailUri { get { return GT._("[DISTRIBUTOR_MAIL_URI]"); } }


    }
}
