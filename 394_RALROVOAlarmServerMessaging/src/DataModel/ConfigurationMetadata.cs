using System;

using RALROVO.Core.Persistence.Serialization;


//Scheme should be stable to avoid confusion. Only value is expected to change
namespace RALROVO.AlarmServer.Messaging.DataModel
{
	/// <summary>
	/// Represents metadata variables of a configuration.
	/// </summary>
    /// <typeparam name="T">Type of the value of configuration value.</typeparam>
	public class ConfigurationMetadata<T>
	{
		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		public T Value { get; set; }

		/// <summary>
		/// The version of the document. (Must be incremented after each writing operation.)
		/// </summary>
		public long DocumentStamp;
	}
}
