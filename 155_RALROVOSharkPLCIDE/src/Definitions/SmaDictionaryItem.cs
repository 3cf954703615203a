/*
 * Represents one entry of the dictionary, stored as the key and value attributes of an item
 * element in the dictionary namespace. Both properties start at the DEFAULT_ values, and ReadFrom
 * falls back to those same defaults for any attribute that is absent.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    [SerializationGuid("{C4EDAFDD-B5A9-1EB6-41B9-C720BE86F483}")]
    class SmaDictionaryItem : IRalrovoSerializable
    {
        /// <summary>
        /// Element name used for each entry inside the two lists of SmaDictionaryContent, and
        /// returned by DefaultName.
        /// </summary>
        public const string XML_NODE_SmaDicitonaryItem = "item";
        public const string XML_NODE_Key = "key";
        public const string XML_NODE_Value = "value";

        #region public properties
        public string Key { get; set; }
        public string Value { get; set; }

        #endregion

        #region constructors

        // ---------------------------------------------------------------------------
        public SmaDictionaryItem()
        {
            InitializeDefaultValues();
        }

        #endregion
        #region private functions

        // ---------------------------------------------------------------------------
        private void InitializeDefaultValues()
        {
            Key = DEFAULT_Key;
            Value = DEFAULT_Value;
        }

        #endregion
        #region public static members
        /// <summary>
        /// Static initialisers run before any instance constructor, so these fields are already set
        /// when InitializeDefaultValues copies them, even though they are declared below it.
        /// </summary>
        public static readonly string DEFAULT_Key = string.Empty;
        public static readonly string DEFAULT_Value = string.Empty;

        #endregion
        #region IRalrovoSerializable Members
        // ---------------------------------------------------------------------------
        public string DefaultName
        {
            get
            {
                return XML_NODE_SmaDicitonaryItem;
            }
        }

        // ---------------------------------------------------------------------------
        public void ReadFrom(IReader reader)
        {
            // An absent attribute reads as the matching DEFAULT_ value, so an item element missing
            // either attribute still loads instead of failing.
            Value = reader.ReadValueAsAttribute(SmaDictionaryContent.XML_NAMESPACE, XML_NODE_Value, DEFAULT_Value);
            Key = reader.ReadValueAsAttribute(SmaDictionaryContent.XML_NAMESPACE, XML_NODE_Key, DEFAULT_Key);
        }

        // ---------------------------------------------------------------------------
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        // ---------------------------------------------------------------------------
        public void WriteTo(IWriter writer)
        {
            // Uses the same attribute names that ReadFrom looks up, so an item written here reads
            // back with the same Key and Value.
            writer.WriteValueAsAttribute(SmaDictionaryContent.XML_NAMESPACE, XML_NODE_Key, Key);
            writer.WriteValueAsAttribute(SmaDictionaryContent.XML_NAMESPACE, XML_NODE_Value, Value);
        }

        #endregion
    }
}
