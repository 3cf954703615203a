/*
 * Static constructor runs the module licence check once, logging via the factory SetLoggerFactory
 * stored, so set it before AutoLicenceCheck is first touched.
 */
using RALROVO.Core.License;
using RALROVO.Core.Persistence;

namespace RALROVO.Core.License
{
	public static class AutoLicenceLoggerHolder
	{
		internal static Microsoft.Extensions.Logging.ILoggerFactory m_LoggerFactory;
		public static void SetLoggerFactory(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
		{
			m_LoggerFactory = loggerFactory;
		}
	}

	public class AutoLicenceCheck
	{
		static AutoLicenceCheck()
		{
			ProductLicense.CheckModuleLicense(AutoLicenceLoggerHolder.m_LoggerFactory, true, true);
		}
	}
}
