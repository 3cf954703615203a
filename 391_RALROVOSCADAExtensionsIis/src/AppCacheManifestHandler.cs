using RALROVO.Core.Configuration;
using RALROVO.Core.IO.File;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using System.Xml;

namespace RALROVO.SCADA.Extensions.Iis
{
	/// <summary>
	/// Serves an offline-cache manifest whose version line changes whenever any file in the
	/// manifest's folder changes, so clients refetch.
	/// </summary>
	public class AppCacheManifestHandler : HttpTaskAsyncHandler
	{
		public override Task ProcessRequestAsync(HttpContext context)
		{
			try
			{
				// Get path to manifest file
				string appCacheManifestFilePath = AppSettingsGetter.GetString(context.Request.QueryString["mkey"], "");

				// If it is not a rooted path, try to map to rooted path.
				if (!Path.IsPathRooted(appCacheManifestFilePath))
				{
					// A relative setting is mapped against the request path, so the same key can
					// resolve to different files under different virtual directories.
					appCacheManifestFilePath = context.Request.MapPath(appCacheManifestFilePath);
				}

				// Determine whether a request to reset the cache exists
				string manifestCleaningSuffix = String.Empty;
				HttpCookie resetAppcacheManifest = context.Request.Cookies["ScadaResetAppcacheManifest"];
				if (resetAppcacheManifest != null && resetAppcacheManifest.Value == "true")
				{
					// The ".clear" variant is read from the same folder, but the timestamp below
					// still comes from the manifest's own directory.
					manifestCleaningSuffix = ".clear";
				}

				// Read manifest file contents
				string appCacheManifestContent = File.ReadAllText(appCacheManifestFilePath+manifestCleaningSuffix);

				// Get the latest file timestamp in the manifest folder.
				DateTime manifestFolderTimestamp = FileMetadataHelpers.GetMaxFileTimestamp(Path.GetDirectoryName(appCacheManifestFilePath));

				// Replace version placeholder in manifest file.
				appCacheManifestContent = appCacheManifestContent.Replace("{version:#}", String.Format(CultureInfo.InvariantCulture, "version:{0}", XmlConvert.ToString(manifestFolderTimestamp, XmlDateTimeSerializationMode.Utc)));

				context.Response.Write(appCacheManifestContent);
				// Any failure, including a missing setting, file or folder, ends as a 404 with no
				// body.
				context.Response.ContentType = "text/cache-manifest";
				context.Response.CacheControl = "no-cache";
			}
			catch
			{
				context.Response.StatusCode = 404;
			}
			// All work is synchronous; the already completed task only satisfies the async handler
			// contract.
			return Task.FromResult<object>(null); // we don't have any I/O tasks, so we just return null.
		}
		public override bool IsReusable { get { return true; } }
	}
}
