namespace RALROVO.SharkPLC.IDE.HmiData
{
    using System;
    using System.Linq;
    using RALROVO.Core.Persistence.Serialization;

    /// <summary>
    /// HMI Page Reference.
    /// </summary>
    /// <remarks>
    /// <para>Used to store data of <see cref="PageReferenceBase"/>, to be displayed on a <see cref="Canvas"/>.</para>
    /// </remarks>
    public abstract class PageReferenceBase : IRalrovoSerializable
    {
        public const string XML_NAMESPACE = "http://dev.jalmedor.eu/shark-hmi";
        public const string XML_ATTRIBUTE_id = "id";
        public const string XML_ATTRIBUTE_title = "title";
        public const string XML_ATTRIBUTE_userGroup = "userGroup";


        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public abstract string DefaultName { get; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public Guid Id
        {
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets the user group.
        /// </summary>
        public int? UserGroup
        {
            get; 
            set; 
        }

        /// <summary>
        /// Gets the type identifier of this <see cref="PageReferenceBase" />.
        /// </summary>
        public Guid TypeId
        {
            get
            {
                // The base class has no SerializationGuid of its own. Each concrete subclass needs
                // one for this lookup.
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        /// <summary>
        /// Reads this page reference from <see cref="IReader" />.
        /// </summary>
        /// <param name="reader">The <see cref="IReader" />.</param>
        public virtual void ReadFrom(IReader reader)
        {
            Id = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_id, Guid.Empty);
            Title = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_title, string.Empty);
            // A missing userGroup attribute yields null, not 0. This keeps "no group" distinct
            // from group 0.
            UserGroup = reader.ReadValueAsAttribute<int>(XML_NAMESPACE, XML_ATTRIBUTE_userGroup, default(int?));
        }

        /// <summary>
        /// Writes this page reference to <see cref="IWriter" />.
        /// </summary>
        /// <param name="writer">The <see cref="IWriter" />.</param>
        public virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_id, Id);
            writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_title, Title);

            // The attribute is left out when the value is null, so a reload gives null again
            // instead of a number.
            if (UserGroup is not null)
            {
                writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_userGroup, UserGroup.Value);
            }
        }

        #endregion
    }
}
