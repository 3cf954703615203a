using System;
using System.Configuration;
using System.Globalization;

namespace RALROVO.StatServer.Shared.Configuration
{
	/// <summary>
	/// Configuration element that encapsulates the monitoring context for a service.
	/// </summary>
	public class MonitoringContext : ConfigurationElement
	{
		#region - - - - - Constructors - - - - -

		/// <summary>
		/// Initializes a new instance of the <see cref="MonitoringContext"/> class.
		/// </summary>
		public MonitoringContext() : base() { }

		#endregion Constructors

		#region - - - - - Properties - - - - -

		/// <summary>
		/// The context key.
		/// </summary>
		[ConfigurationProperty("key", IsKey = true, DefaultValue = null)]
		public String Key
		{
			get
			{
				// Key carries no IsRequired flag and defaults to null, so an entry without a "key"
				// attribute yields null here rather than failing to load.
				return ((String)(base["key"]));
			}
		}

		/// <summary>
		/// The context value.
		/// </summary>
		[ConfigurationProperty("value", IsRequired = true, DefaultValue = null)]
		public String Value
		{
			get
			{
				// Required in configuration, so a loaded element missing "value" is rejected when
				// the section is read.
				return ((String)(base["value"]));
			}
		}

		/// <summary>
		/// Whether they context is a monitoring key.
		/// </summary>
		[ConfigurationProperty("isKey", IsRequired = true, DefaultValue = false)]
		public Boolean IsKey
		{
			get
			{
				return ((Boolean)(base["isKey"]));
			}
		}

		#endregion Properties

		#region - - - - - Overrides - - - - -

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns></returns>
		public override String ToString()
		{
			// Invariant culture keeps the text stable across locales; a null Key or Value formats
			// as empty, e.g. ":a:b:True" or "::b:False".
			return String.Format(CultureInfo.InvariantCulture, ":{0}:{1}:{2}", Key, Value, IsKey);
		}

		#endregion Overrides
	}
}
