using RALROVO.Core.Access.Control;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Rights
{
    /// <summary>
    /// Schema permission item that can be persisted and also bound to an external permission.
    /// </summary>
    [SerializationGuid ("317D8EEE-73F8-43E0-A612-AE45FD2385D8")]
    public class SchemaPermissionItem : PermissionItem, IExternalPermissionItem
    {
        public static readonly IList<PermissionItem> AllAvailablePermissionItemPrototypes;

        private static ILogger m_Logger;

        public static readonly SchemaPermissionItem ViewSchemaItem;
        public static readonly SchemaPermissionItem EditSchemaItem;
        public static readonly SchemaPermissionItem DeleteSchemaItem;

        /// <summary>
        /// The prototype list holds deep clones, so changes made to an entry in it do not reach the
        /// shared static items.
        /// </summary>
        static SchemaPermissionItem ()
        {
          // The logger stays null when no logger factory is set, so every later use goes through a
          // null-conditional call.
          m_Logger = SCADA.Shared.ScadaServerTraceSource.LoggerFactory?.CreateLogger<SchemaPermissionItem>();
          ViewSchemaItem = new SchemaPermissionItem (SchemaPermission.View, false);
          EditSchemaItem = new SchemaPermissionItem (SchemaPermission.Edit, false);
          DeleteSchemaItem = new SchemaPermissionItem (SchemaPermission.Delete, false);
          AllAvailablePermissionItemPrototypes = new List<PermissionItem> ();
          AllAvailablePermissionItemPrototypes.Add (ViewSchemaItem.DeepClone ());
          AllAvailablePermissionItemPrototypes.Add (EditSchemaItem.DeepClone ());
          AllAvailablePermissionItemPrototypes.Add (DeleteSchemaItem.DeepClone ());
        }

        #region Data
        private SchemaPermission m_SchemaPermission;

        #endregion

        #region Constructors
        /// <summary>
        /// Parameterless constructor for deserialization; ReadFrom sets the permission from the
        /// stored name afterwards.
        /// </summary>
        public SchemaPermissionItem () : base(string.Empty, false)
        {
        }

        public SchemaPermissionItem (string name, bool allow) : base(name, allow)
        {
            SetSchemaPermission (name);
        }

        public SchemaPermissionItem (SchemaPermission SchemaPermission, bool allow) : base(SchemaPermission.ToString (), allow)
        {
            m_SchemaPermission = SchemaPermission;
        }
        #endregion

        /// <summary>
        /// Parses the name case-insensitively; an unknown, empty or null name becomes
        /// SchemaPermission.Nothing and is logged instead of thrown.
        /// </summary>
        private void SetSchemaPermission (string name)
        {
            try
            {
                m_SchemaPermission = (SchemaPermission)Enum.Parse (typeof (SchemaPermission), name, true);
            }
            catch
            {
                m_SchemaPermission = SchemaPermission.Nothing;
                m_Logger?.LogError ($"Unknown SchemaPermission '{name}' ignored.");
            }
        }

        #region Overriden methods
        /// <summary>
        /// Method implementing equality of two permission items, ignoring the allow flag.
        /// </summary>
        /// <param name="anotherItem"> Item to be compared. </param>
        /// <returns> TRUE if both items are considered to be equal, FALSE otherwise. </returns>
        public override bool EqualsButOmittingAllowFlag(PermissionItem anotherItem)
        {
            // Items of any other permission type never compare equal, even when their names match.
            SchemaPermissionItem anotherSpi = anotherItem as SchemaPermissionItem;
            if (anotherSpi != null)
                if (this.m_SchemaPermission == anotherSpi.m_SchemaPermission)
                    return true;
            return false;
        }

        /// <summary>
        /// Method implementing deep-copying of the actual object instance.
        /// </summary>
        /// <returns> Returns deep clone of the actual object instance. </returns>
        public override PermissionItem DeepClone()
        {
            // Copies only the permission and the allow flag; ExternalPermissionInfo is not carried
            // over into the clone.
            return new SchemaPermissionItem (m_SchemaPermission, this.Allow);
        }

        /// <summary>
        /// Gets Guid of this serializable object type as an object instance. The Guid is then serialized as a value and persisted within the stream.
        /// </summary>
        public override System.Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid (GetType ()); }
        }

        /// <summary>
        /// Gets default name for the serializable object. Default name is used when serializing to data formats (e.g. XML) that require a unique name of serialized elements. Unique name for top-level root element can be given.
        /// </summary>
        public override string DefaultName
        {
            get { return "SchemaPermissionItem"; }
        }

        /// <summary>
        /// The overriden method for deserialization of the serializable object from the reader.
        /// </summary>
        /// <param name="reader"> An object used for persisting the object data properties. </param>
        public override void ReadFrom (IReader reader)
        {
            base.ReadFrom (reader);
            // The base read fills only Name, so the typed permission has to be derived again from
            // it here.
            SetSchemaPermission (Name);
        }

        public ExternalPermissionInfo ExternalPermissionInfo
        {
            get;
            set;
        }
        #endregion
    }
}
