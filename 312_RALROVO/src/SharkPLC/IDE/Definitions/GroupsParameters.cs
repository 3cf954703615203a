/*
 * Describes one user group as a Parameters object whose values live in static property definitions
 * instead of fields. Name, ID and IsDefault read and write through their definitions, and
 * SourceGuid and Editable are defined with no instance accessor. ReadFrom and WriteTo hand the
 * whole instance to PropertySerializer, which works from these definitions. A separate holder
 * class adds AllowRead and AllowWrite flags for the same type.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Both flags default to true and carry only the Collection flag, not
    /// PublicWritableAndSerializable like the definitions in GroupsParameters.
    /// </summary>
    public class GroupsParametersInternalProperties
    {
        [ItemDefinition]
        [Definition(typeof(GroupsParameters))]
        public static readonly PropertyDefinitionBase<bool> AllowWrite = PropertyDefinitions.DefineSimple<bool>("GroupsParametersInternalProperties.AllowWriteInternal", true, null, PropertyFlags.Collection);
        
        [ItemDefinition]
        [Definition(typeof(GroupsParameters))]
        public static readonly PropertyDefinitionBase<bool> AllowRead = PropertyDefinitions.DefineSimple<bool>("GroupsParametersInternalProperties.AllowReadInternal", true, null, PropertyFlags.Collection);
    }
    
    
    /// <summary>
    /// The group type carries a fixed serialization guid, and its values are stored through the
    /// definitions declared below.
    /// </summary>
    [SerializationGuid("45D8EEBF-0FCB-4B58-8492-E7929A19DEFE")]
    public class GroupsParameters : Parameters
    {
        /// <summary>
        /// The default is null, so a group built without a name has a null Name.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GroupsParameters))]
        public static readonly PropertyDefinitionBase<string> NameProperty = PropertyDefinitions.DefineSimple<string>("Deploy.GroupsProperties.Name", null, null, PropertyFlags.PublicWritableAndSerializable | PropertyFlags.CollectionSelector);

        /// <summary>
        /// The display name, stored per instance through NameProperty.
        /// </summary>
        public string Name
        {
            get => NameProperty.Get(this);
            set => NameProperty.Set(this, value);
        }

        /// <summary>Id of group.</summary>
        [ItemDefinition]
        [Definition(typeof(GroupsParameters))]
        public static readonly PropertyDefinitionBase<int> IdProperty = PropertyDefinitions.DefineSimple<int>("Deploy.GroupsProperties.ID", 0, null, PropertyFlags.PublicWritableAndSerializable | PropertyFlags.CollectionSelector);

        /// <summary>Id of group.</summary>
        public int ID
        {
            // The default is 0. GroupsEditorHelpers treats positive IDs as ordinary groups and
            // negative IDs as internal ones.
            get => IdProperty.Get(this);
            set => IdProperty.Set(this, value);
        }

        /// <summary>Is group default for new users.</summary>
        [ItemDefinition]
        [Definition(typeof(GroupsParameters))]
        public static readonly PropertyDefinitionBase<bool> IsDefaultProperty = PropertyDefinitions.DefineSimple<bool>("Deploy.GroupsProperties.IsDefault", false, null, PropertyFlags.PublicWritableAndSerializable | PropertyFlags.CollectionSelector);

        /// <summary>Is group default for new users.</summary>
        public bool IsDefault
        {
            // GroupsEditorHelpers.GetDefaultGroup returns the first positive-ID group with this
            // set.
            get => IsDefaultProperty.Get(this);
            set => IsDefaultProperty.Set(this, value);
        }
        
        /// <summary>Global guid for sync between platforms.</summary>
        [ItemDefinition]
        [Definition(typeof(GroupsParameters))]
        public static readonly PropertyDefinitionBase<Guid> SourceGuidProperty = PropertyDefinitions.DefineSimple<Guid>("Deploy.GroupsProperties.SourceGuid", Guid.Empty, null, PropertyFlags.PublicWritableAndSerializable | PropertyFlags.CollectionSelector);
        
        /// <summary>Indicates whether the group can/can't be edited</summary>
        [ItemDefinition]
        [Definition(typeof(GroupsParameters))]
        public static readonly PropertyDefinitionBase<bool> EditableProperty = PropertyDefinitions.DefineSimple<bool>("Deploy.GroupsProperties.Editable", true, null, PropertyFlags.PublicWritableAndSerializable | PropertyFlags.CollectionSelector);
        
        /// <summary>
        /// Only three values are set, so SourceGuid stays Guid.Empty and Editable stays true.
        /// </summary>
        public GroupsParameters(int id, string name, bool isDefault)
        {
            ID = id;
            Name = name;
            IsDefault = isDefault;
        }

        /// <summary>
        /// Leaves every default in place: ID 0, Name null, IsDefault false.
        /// </summary>
        public GroupsParameters()
        {
        }

        /// <summary>
        /// Name "Operators" with ID 3 gives "Operators (3)", and a default instance gives " (0)".
        /// </summary>
        public override string ToString()
        {
            return $"{Name} ({ID})";
        }

        protected override void ReadFrom(IReader reader)
        {
            // Reads the defined properties into this instance, while WriteTo writes the same
            // definitions back out.
            PropertySerializer.ReadProperties(reader, this);
        }

        protected override void WriteTo(IWriter writer)
        {
            PropertySerializer.WriteProperties(writer, this);
        }
    }
}
