using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// JSON member-name constants for <see cref="AmGroup"/>.
    /// </summary>
    public static class AmGroup_Def
    {
        /// <summary>Entity logical name.</summary>
        public const string Name = "AmGroup";

        /// <summary>Positional index for <see cref="AmGroup.Guid"/>.</summary>
        public const int Guid_Index = 0;
        /// <summary>JSON property name for <see cref="AmGroup.Guid"/>.</summary>
        public const string Guid_JsonName = "guid";

        /// <summary>Positional index for <see cref="AmGroup.Name"/>.</summary>
        public const int Name_Index = 1;
        /// <summary>JSON property name for <see cref="AmGroup.Name"/>.</summary>
        public const string Name_JsonName = "name";

        /// <summary>Positional index for <see cref="AmGroup.NativeDomain"/>.</summary>
        public const int NativeDomain_Index = 2;
        /// <summary>JSON property name for <see cref="AmGroup.NativeDomain"/>.</summary>
        public const string NativeDomain_JsonName = "nativeDomain";

        /// <summary>Positional index for <see cref="AmGroup.Description"/>.</summary>
        public const int Description_Index = 3;
        /// <summary>JSON property name for <see cref="AmGroup.Description"/>.</summary>
        public const string Description_JsonName = "description";

        /// <summary>Positional index for <see cref="AmGroup.State"/>.</summary>
        public const int State_Index = 4;
        /// <summary>JSON property name for <see cref="AmGroup.State"/>.</summary>
        public const string State_JsonName = "state";

        /// <summary>Positional index for <see cref="AmGroup.Created"/>.</summary>
        public const int Created_Index = 5;
        /// <summary>JSON property name for <see cref="AmGroup.Created"/>.</summary>
        public const string Created_JsonName = "created";

        /// <summary>Positional index for <see cref="AmGroup.Creator"/>.</summary>
        public const int Creator_Index = 6;
        /// <summary>JSON property name for <see cref="AmGroup.Creator"/>.</summary>
        public const string Creator_JsonName = "creator";

        /// <summary>Positional index for <see cref="AmGroup.ExternalDomainCount"/>.</summary>
        public const int ExternalDomainCount_Index = 7;
        /// <summary>JSON property name for <see cref="AmGroup.ExternalDomainCount"/>.</summary>
        public const string ExternalDomainCount_JsonName = "externalDomainCount";

        /// <summary>Positional index for <see cref="AmGroup.ExternalDomains"/>.</summary>
        public const int ExternalDomains_Index = 8;
        /// <summary>JSON property name for <see cref="AmGroup.ExternalDomains"/>.</summary>
        public const string ExternalDomains_JsonName = "externalDomains";

        /// <summary>Positional index for <see cref="AmGroup.DirectParentGroupCount"/>.</summary>
        public const int DirectParentGroupCount_Index = 9;
        /// <summary>JSON property name for <see cref="AmGroup.DirectParentGroupCount"/>.</summary>
        public const string DirectParentGroupCount_JsonName = "directParentGroupCount";

        /// <summary>Positional index for <see cref="AmGroup.DirectParentGroups"/>.</summary>
        public const int DirectParentGroups_Index = 10;
        /// <summary>JSON property name for <see cref="AmGroup.DirectParentGroups"/>.</summary>
        public const string DirectParentGroups_JsonName = "directParentGroups";

        /// <summary>Positional index for <see cref="AmGroup.DirectChildGroupCount"/>.</summary>
        public const int DirectChildGroupCount_Index = 11;
        /// <summary>JSON property name for <see cref="AmGroup.DirectChildGroupCount"/>.</summary>
        public const string DirectChildGroupCount_JsonName = "directChildGroupCount";

        /// <summary>Positional index for <see cref="AmGroup.DirectChildGroups"/>.</summary>
        public const int DirectChildGroups_Index = 12;
        /// <summary>JSON property name for <see cref="AmGroup.DirectChildGroups"/>.</summary>
        public const string DirectChildGroups_JsonName = "directChildGroups";

        /// <summary>Positional index for <see cref="AmGroup.DirectUserCount"/>.</summary>
        public const int DirectUserCount_Index = 13;
        /// <summary>JSON property name for <see cref="AmGroup.DirectUserCount"/>.</summary>
        public const string DirectUserCount_JsonName = "directUserCount";

        /// <summary>Positional index for <see cref="AmGroup.DirectUsers"/>.</summary>
        public const int DirectUsers_Index = 14;
        /// <summary>JSON property name for <see cref="AmGroup.DirectUsers"/>.</summary>
        public const string DirectUsers_JsonName = "directUsers";

        /// <summary>Positional index for <see cref="AmGroup.IndirectParentGroupCount"/>.</summary>
        public const int IndirectParentGroupCount_Index = 15;
        /// <summary>JSON property name for <see cref="AmGroup.IndirectParentGroupCount"/>.</summary>
        public const string IndirectParentGroupCount_JsonName = "indirectParentGroupCount";

        /// <summary>Positional index for <see cref="AmGroup.IndirectParentGroups"/>.</summary>
        public const int IndirectParentGroups_Index = 16;
        /// <summary>JSON property name for <see cref="AmGroup.IndirectParentGroups"/>.</summary>
        public const string IndirectParentGroups_JsonName = "indirectParentGroups";

        /// <summary>Positional index for <see cref="AmGroup.IndirectGroupCount"/>.</summary>
        public const int IndirectGroupCount_Index = 17;
        /// <summary>JSON property name for <see cref="AmGroup.IndirectGroupCount"/>.</summary>
        public const string IndirectGroupCount_JsonName = "indirectGroupCount";

        /// <summary>Positional index for <see cref="AmGroup.IndirectGroups"/>.</summary>
        public const int IndirectGroups_Index = 18;
        /// <summary>JSON property name for <see cref="AmGroup.IndirectGroups"/>.</summary>
        public const string IndirectGroups_JsonName = "indirectGroups";

        /// <summary>Positional index for <see cref="AmGroup.IndirectUserCount"/>.</summary>
        public const int IndirectUserCount_Index = 19;
        /// <summary>JSON property name for <see cref="AmGroup.IndirectUserCount"/>.</summary>
        public const string IndirectUserCount_JsonName = "indirectUserCount";

        /// <summary>Positional index for <see cref="AmGroup.IndirectUsers"/>.</summary>
        public const int IndirectUsers_Index = 20;
        /// <summary>JSON property name for <see cref="AmGroup.IndirectUsers"/>.</summary>
        public const string IndirectUsers_JsonName = "indirectUsers";

        /// <summary>Positional index for <see cref="AmGroup.RelationType"/>.</summary>
        public const int RelationType_Index = 21;
        /// <summary>JSON property name for <see cref="AmGroup.RelationType"/>.</summary>
        public const string RelationType_JsonName = "relationType";

        /// <summary>
        /// The set of valid JSON properties, and their positions in the corresponding
        /// Properties array, for this entity.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            {Guid_JsonName, Guid_Index},
            {Name_JsonName, Name_Index},
            {NativeDomain_JsonName, NativeDomain_Index},
            {Description_JsonName, Description_Index},
            {State_JsonName, State_Index},
            {Created_JsonName, Created_Index},
            {Creator_JsonName, Creator_Index},
            {ExternalDomainCount_JsonName, ExternalDomainCount_Index},
            {ExternalDomains_JsonName, ExternalDomains_Index},
            {DirectParentGroupCount_JsonName, DirectParentGroupCount_Index},
            {DirectParentGroups_JsonName, DirectParentGroups_Index},
            {DirectChildGroupCount_JsonName, DirectChildGroupCount_Index},
            {DirectChildGroups_JsonName, DirectChildGroups_Index},
            {DirectUserCount_JsonName, DirectUserCount_Index},
            {DirectUsers_JsonName, DirectUsers_Index},
            {IndirectParentGroupCount_JsonName, IndirectParentGroupCount_Index},
            {IndirectParentGroups_JsonName, IndirectParentGroups_Index},
            {IndirectGroupCount_JsonName, IndirectGroupCount_Index},
            {IndirectGroups_JsonName, IndirectGroups_Index},
            {IndirectUserCount_JsonName, IndirectUserCount_Index},
            {IndirectUsers_JsonName, IndirectUsers_Index},
            {RelationType_JsonName, RelationType_Index},
        });
    }

    /// <summary>
    /// Detailed group information.
    /// </summary>
    public class AmGroup : Service.Shared.SerializationStj.IStjSerializable
    {
        /// <summary>
        /// Value containing the guid of the group.
        /// </summary>
        public virtual NullableStruct<Guid> Guid { get; set; }
        /// <summary>
        /// Value that names the group.
        /// </summary>
        public virtual NullableStruct<string> Name { get; set; }
        /// <summary>
        /// The AmDomainBase object that represents the domain the group exists in.
        /// </summary>
        public virtual NullableStruct<AmDomainBase> NativeDomain { get; set; }
        /// <summary>
        /// Optional description of the group.
        /// </summary>
        public virtual NullableStruct<string> Description { get; set; }
        /// <summary>
        /// Value that indicates the state of this group.
        /// </summary>
        public virtual NullableStruct<AmGroupState> State { get; set; }
        /// <summary>
        /// DateTime value that indicated when the group was created.
        /// </summary>
        public virtual NullableStruct<DateTime> Created { get; set; }
        /// <summary>
        /// The AmUserBase object that represents the user that created the group.
        /// </summary>
        public virtual NullableStruct<AmUserBase> Creator { get; set; }
        /// <summary>
        /// Value that specifies the number of foreign domains the group has access to.
        /// </summary>
        public virtual NullableStruct<int> ExternalDomainCount { get; set; }
        /// <summary>
        /// The collection of AmDomainBase objects representing the foreign domains the group has access to.
        /// </summary>
        public virtual NullableStruct<List<AmDomainBase>> ExternalDomains { get; set; }
        /// <summary>
        /// Value that specifies the number of parent groups this group belongs to. This is the number of
        ///             the groups referenced in the collection of AmGroupBase objects with the property name DirectParentGroups.
        /// </summary>
        public virtual NullableStruct<int> DirectParentGroupCount { get; set; }
        /// <summary>
        /// The collection of AmGroupBase objects representing the parent groups this group belongs to.
        /// </summary>
        public virtual NullableStruct<List<AmGroupBase>> DirectParentGroups { get; set; }
        /// <summary>
        /// Value that specifies the number of direct child groups this group has. This is
        ///             the number of the groups referenced in the collection of AmGroupBase objects with the
        ///             property name DirectChildGroups.
        /// </summary>
        public virtual NullableStruct<int> DirectChildGroupCount { get; set; }
        /// <summary>
        /// The collection of AmGroupBase objects representing the child groups directly associated with this group.
        /// </summary>
        public virtual NullableStruct<List<AmGroupBase>> DirectChildGroups { get; set; }
        /// <summary>
        /// Value that specifies the number of direct users this group has. This is
        ///             the number of the users referenced in the collection of AmUserBase objects with the
        ///             property name DirectUsers.
        /// </summary>
        public virtual NullableStruct<int> DirectUserCount { get; set; }
        /// <summary>
        /// The collection of AmUserBase objects representing the users directly associated
        ///             with this group.
        /// </summary>
        public virtual NullableStruct<List<AmUserBase>> DirectUsers { get; set; }
        /// <summary>
        /// Value that specifies the number of indirect parent groups of this group. This is
        ///             the number of the groups referenced in the collection of AmGroupBase objects with the
        ///             property name IndirectParentGroups.
        /// </summary>
        public virtual NullableStruct<int> IndirectParentGroupCount { get; set; }
        /// <summary>
        /// The collection of AmGroupBase objects representing the indirect parent groups of this group.
        /// </summary>
        public virtual NullableStruct<List<AmGroupBase>> IndirectParentGroups { get; set; }
        /// <summary>
        /// Value that specifies the number of indirect child groups this group has. This is
        ///             the number of the groups referenced in the collection of AmGroupBase objects with the
        ///             property name IndirectGroups.
        /// </summary>
        public virtual NullableStruct<int> IndirectGroupCount { get; set; }
        /// <summary>
        /// The collection of AmGroupBase objects representing the child groups indirectly associated with this group.
        /// </summary>
        public virtual NullableStruct<List<AmGroupBase>> IndirectGroups { get; set; }
        /// <summary>
        /// Value that specifies the number of users indirectly associated with this group. This is
        ///             the number of the users referenced in the collection of AmUserBase objects with the
        ///             property name IndirectUsers.
        /// </summary>
        public virtual NullableStruct<int> IndirectUserCount { get; set; }
        /// <summary>
        /// The collection of AmUserBase objects representing the users indirectly associated with this group.
        /// </summary>
        public virtual NullableStruct<List<AmUserBase>> IndirectUsers { get; set; }
        /// <summary>
        /// Value that indicates how this AmGroup (child of a parent group) is related to the
        ///             supplied group ID (parent of a child group).
        /// </summary>
        public virtual NullableStruct<AmRelationType> RelationType { get; set; }

        /// <summary>
        /// Fetches the logical alias.
        /// </summary>
        /// <returns>The alias for this entity.</returns>
        public virtual string GetAlias()
        {
            // This is the entity name that RethrowException receives from Read. Both come from the
            // same constant.
            return AmGroup_Def.Name;
        }

        /// <summary>
        /// Retrieves the static definition dictionary for this class.
        /// </summary>
        /// <returns>The logical fields for this entity.</returns>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            // This is the shared static map of 22 member names to indices 0 to 21. It is the same
            // instance for every AmGroup.
            return AmGroup_Def.Properties;
        }

        /// <summary>
        /// Parse a JSON object and use it to set the values of the public properties
        /// in this object. JSON names that are not properties of this entity are skipped.
        /// </summary>
        /// <param name="reader">The already-initialised reader providing the data.</param>
        /// <param name="context">The read context, configured with any required converters
        /// and a wire-behavior preset for this call.</param>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // This records the member being parsed for error reporting. It is null when no member
            // is active.
            string jsonName = null;
            try {
                // The reader must be on the opening brace, so a JSON null for the whole group is
                // rejected here.
                if (reader.TokenType != JsonTokenType.StartObject) {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }
                // Advance to the first member name inside the object.
                reader.Read();
                // The loop runs once per member and ends on the closing brace, leaving the reader
                // there for the caller.
                while (reader.TokenType == JsonTokenType.PropertyName) {
                    jsonName = reader.GetString();
                    reader.Read();
                    // Member names are compared ordinally and case-sensitively with the constants
                    // in AmGroup_Def.
                    switch (jsonName) {
                        // A later duplicate of any member overwrites an earlier one. Members that
                        // are missing keep the property's existing value.
                        case AmGroup_Def.Guid_JsonName: {
                                this.Guid = context.DeserializeScalarGuid(ref reader);
                                break;
                            }
                        case AmGroup_Def.Name_JsonName: {
                                // Name and Description use the nullable string reader, so an
                                // explicit JSON null is accepted for either.
                                this.Name = context.DeserializeScalarStringNullable(ref reader);
                                break;
                            }
                        case AmGroup_Def.NativeDomain_JsonName: {
                                // The nested domain is read as a full object by the context, with
                                // its own Read and its own error wrapping.
                                this.NativeDomain = context.DeserializeObject<AmDomainBase>(ref reader);
                                break;
                            }
                        case AmGroup_Def.Description_JsonName: {
                                this.Description = context.DeserializeScalarStringNullable(ref reader);
                                break;
                            }
                        case AmGroup_Def.State_JsonName: {
                                // The group state is read as an AmGroupState enum through the
                                // context's enum reader. It is written back with WriteEnum in
                                // Write.
                                this.State = context.DeserializeScalarEnum<AmGroupState>(ref reader);
                                break;
                            }
                        case AmGroup_Def.Created_JsonName: {
                                this.Created = context.DeserializeScalarDateTime(ref reader);
                                break;
                            }
                        case AmGroup_Def.Creator_JsonName: {
                                this.Creator = context.DeserializeObject<AmUserBase>(ref reader);
                                break;
                            }
                        // Each count is read on its own. Nothing here checks it against the length
                        // of the matching list, so ExternalDomainCount 3 with two listed domains
                        // is accepted as is.
                        case AmGroup_Def.ExternalDomainCount_JsonName: {
                                this.ExternalDomainCount = context.DeserializeScalarInt32(ref reader);
                                break;
                            }
                        case AmGroup_Def.ExternalDomains_JsonName: {
                                // Each element of the list is read as an AmDomainBase object
                                // through the context.
                                this.ExternalDomains = context.DeserializeListOfObjects<AmDomainBase>(ref reader);
                                break;
                            }
                        // The counts and their lists may arrive in any order, or either may be
                        // absent. Each is assigned independently.
                        case AmGroup_Def.DirectParentGroupCount_JsonName: {
                                this.DirectParentGroupCount = context.DeserializeScalarInt32(ref reader);
                                break;
                            }
                        case AmGroup_Def.DirectParentGroups_JsonName: {
                                this.DirectParentGroups = context.DeserializeListOfObjects<AmGroupBase>(ref reader);
                                break;
                            }
                        case AmGroup_Def.DirectChildGroupCount_JsonName: {
                                this.DirectChildGroupCount = context.DeserializeScalarInt32(ref reader);
                                break;
                            }
                        case AmGroup_Def.DirectChildGroups_JsonName: {
                                this.DirectChildGroups = context.DeserializeListOfObjects<AmGroupBase>(ref reader);
                                break;
                            }
                        case AmGroup_Def.DirectUserCount_JsonName: {
                                this.DirectUserCount = context.DeserializeScalarInt32(ref reader);
                                break;
                            }
                        case AmGroup_Def.DirectUsers_JsonName: {
                                this.DirectUsers = context.DeserializeListOfObjects<AmUserBase>(ref reader);
                                break;
                            }
                        case AmGroup_Def.IndirectParentGroupCount_JsonName: {
                                this.IndirectParentGroupCount = context.DeserializeScalarInt32(ref reader);
                                break;
                            }
                        case AmGroup_Def.IndirectParentGroups_JsonName: {
                                this.IndirectParentGroups = context.DeserializeListOfObjects<AmGroupBase>(ref reader);
                                break;
                            }
                        case AmGroup_Def.IndirectGroupCount_JsonName: {
                                this.IndirectGroupCount = context.DeserializeScalarInt32(ref reader);
                                break;
                            }
                        // IndirectGroups is paired with IndirectGroupCount. Its JSON name has no
                        // "child" in it, unlike DirectChildGroups.
                        case AmGroup_Def.IndirectGroups_JsonName: {
                                this.IndirectGroups = context.DeserializeListOfObjects<AmGroupBase>(ref reader);
                                break;
                            }
                        case AmGroup_Def.IndirectUserCount_JsonName: {
                                this.IndirectUserCount = context.DeserializeScalarInt32(ref reader);
                                break;
                            }
                        case AmGroup_Def.IndirectUsers_JsonName: {
                                this.IndirectUsers = context.DeserializeListOfObjects<AmUserBase>(ref reader);
                                break;
                            }
                        case AmGroup_Def.RelationType_JsonName: {
                                // RelationType is read as an AmRelationType enum, the same way
                                // AmGroupBase reads its relationType member.
                                this.RelationType = context.DeserializeScalarEnum<AmRelationType>(ref reader);
                                break;
                            }
                        default: {
                                // Skip consumes the entire value of an unknown member, so the
                                // reader can continue at the next name.
                                reader.Skip();
                                break;
                            }
                    }
                    // This is cleared so that a failure while advancing is not reported against
                    // the member just finished.
                    jsonName = null;
                    // This moves past the value's last token to the next member name or the
                    // closing brace.
                    reader.Read();
                }
            } catch (Exception ex) {
                // The context receives the original exception, the name "AmGroup" and the failing
                // member name or null.
                context.RethrowException(ex, AmGroup_Def.Name, jsonName);
            }
        }

        /// <summary>
        /// Serialise the public properties of this entity, in declaration order, as a
        /// JSON object to the <see cref="Utf8JsonWriter"/>.
        /// </summary>
        /// <param name="writer">The already-initialised writer receiving the data.</param>
        /// <param name="context">The write context, configured with a wire-behavior
        /// preset for this call.</param>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            // Members are written in the order of these calls, which follows the _Def indices from
            // 0 to 21. Reordering the calls changes the output order.
            writer.WriteStartObject();
            // Each JSON name is passed together with its _Index constant, so both constants in the
            // _Def class must change together.
            context.SerializeProperty(writer, AmGroup_Def.Guid_JsonName,
                AmGroup_Def.Guid_Index, this.Guid, v => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty(writer, AmGroup_Def.Name_JsonName,
                AmGroup_Def.Name_Index, this.Name, v => StjScalarRW.Write(writer, context, v));
            // Nested single objects go through SerializeObjectProperty and lists go through
            // SerializeListOfObjectsProperty. No scalar writer lambda is used for them.
            context.SerializeObjectProperty(writer, AmGroup_Def.NativeDomain_JsonName,
                AmGroup_Def.NativeDomain_Index, this.NativeDomain);
            context.SerializeProperty(writer, AmGroup_Def.Description_JsonName,
                AmGroup_Def.Description_Index, this.Description, v => StjScalarRW.Write(writer, context, v));
            // State is written with WriteEnum to match DeserializeScalarEnum in Read. The plain
            // scalar Write is not used for enums.
            context.SerializeProperty(writer, AmGroup_Def.State_JsonName,
                AmGroup_Def.State_Index, this.State, v => StjScalarRW.WriteEnum(writer, context, v));
            context.SerializeProperty(writer, AmGroup_Def.Created_JsonName,
                AmGroup_Def.Created_Index, this.Created, v => StjScalarRW.Write(writer, context, v));
            context.SerializeObjectProperty(writer, AmGroup_Def.Creator_JsonName,
                AmGroup_Def.Creator_Index, this.Creator);
            // Each count is written as stored, even if it no longer matches the length of the list
            // that follows it.
            context.SerializeProperty(writer, AmGroup_Def.ExternalDomainCount_JsonName,
                AmGroup_Def.ExternalDomainCount_Index, this.ExternalDomainCount, v => StjScalarRW.Write(writer, context, v));
            context.SerializeListOfObjectsProperty(writer, AmGroup_Def.ExternalDomains_JsonName,
                AmGroup_Def.ExternalDomains_Index, this.ExternalDomains);
            context.SerializeProperty(writer, AmGroup_Def.DirectParentGroupCount_JsonName,
                AmGroup_Def.DirectParentGroupCount_Index, this.DirectParentGroupCount, v => StjScalarRW.Write(writer, context, v));
            context.SerializeListOfObjectsProperty(writer, AmGroup_Def.DirectParentGroups_JsonName,
                AmGroup_Def.DirectParentGroups_Index, this.DirectParentGroups);
            context.SerializeProperty(writer, AmGroup_Def.DirectChildGroupCount_JsonName,
                AmGroup_Def.DirectChildGroupCount_Index, this.DirectChildGroupCount, v => StjScalarRW.Write(writer, context, v));
            context.SerializeListOfObjectsProperty(writer, AmGroup_Def.DirectChildGroups_JsonName,
                AmGroup_Def.DirectChildGroups_Index, this.DirectChildGroups);
            context.SerializeProperty(writer, AmGroup_Def.DirectUserCount_JsonName,
                AmGroup_Def.DirectUserCount_Index, this.DirectUserCount, v => StjScalarRW.Write(writer, context, v));
            context.SerializeListOfObjectsProperty(writer, AmGroup_Def.DirectUsers_JsonName,
                AmGroup_Def.DirectUsers_Index, this.DirectUsers);
            context.SerializeProperty(writer, AmGroup_Def.IndirectParentGroupCount_JsonName,
                AmGroup_Def.IndirectParentGroupCount_Index, this.IndirectParentGroupCount, v => StjScalarRW.Write(writer, context, v));
            context.SerializeListOfObjectsProperty(writer, AmGroup_Def.IndirectParentGroups_JsonName,
                AmGroup_Def.IndirectParentGroups_Index, this.IndirectParentGroups);
            context.SerializeProperty(writer, AmGroup_Def.IndirectGroupCount_JsonName,
                AmGroup_Def.IndirectGroupCount_Index, this.IndirectGroupCount, v => StjScalarRW.Write(writer, context, v));
            context.SerializeListOfObjectsProperty(writer, AmGroup_Def.IndirectGroups_JsonName,
                AmGroup_Def.IndirectGroups_Index, this.IndirectGroups);
            context.SerializeProperty(writer, AmGroup_Def.IndirectUserCount_JsonName,
                AmGroup_Def.IndirectUserCount_Index, this.IndirectUserCount, v => StjScalarRW.Write(writer, context, v));
            context.SerializeListOfObjectsProperty(writer, AmGroup_Def.IndirectUsers_JsonName,
                AmGroup_Def.IndirectUsers_Index, this.IndirectUsers);
            // RelationType, the last member at index 21, also uses WriteEnum.
            context.SerializeProperty(writer, AmGroup_Def.RelationType_JsonName,
                AmGroup_Def.RelationType_Index, this.RelationType, v => StjScalarRW.WriteEnum(writer, context, v));
            writer.WriteEndObject();
        }

        /// <summary>
        /// Returns the group name qualified with the name of its native domain,
        /// in the form Domain\Name.
        /// </summary>
        public string GetFullName()
        {
            // This reads NativeDomain and its Name before the group's own Name and joins them with
            // a single backslash, for example "Sales" and "Admins" give "Sales\Admins".
            if (!NativeDomain.HasValue || NativeDomain.Value == null)
                return Name.Value;
            return NativeDomain.Value.Name.Value + "\\" + Name.Value;
        }
    }
}
