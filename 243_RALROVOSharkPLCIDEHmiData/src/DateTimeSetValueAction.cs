namespace RALROVO.SharkPLC.IDE.HmiData
{
    using System;
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that sets a <see cref="DateTime"/> value.
    /// </summary>
    [SerializationGuid("880ED7CA-A8D8-4170-AD25-EC69E3343A62")]
    public class DateTimeSetValueAction : SetValueAction<DateTime>
    {
        /// <summary>
        /// This is the only set action shown that reports its value as not exportable. The element
        /// name and the SerializationGuid must stay stable for existing files.
        /// </summary>
        public const string XML_ELEMENT_dateTimeSetValueAction = "dateTimeSetValueAction";

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_dateTimeSetValueAction;

        /// <summary>
        /// Gets a value indicating whether the value can be exported.
        /// </summary>
        public override bool HasExportableValue => false;

        #endregion
    }
}
