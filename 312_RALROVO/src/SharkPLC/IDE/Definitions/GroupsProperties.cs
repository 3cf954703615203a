/*
 * Declares the persistent, writable "Deploy.GroupsDefinitions" property for items defined as
 * "deploy". When no value is stored, its default factory calls CreateDefaultGroups, which builds a
 * new array each time it runs.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions {

    public static class GroupsProperties {

        [ItemDefinition, Definition("deploy")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public static readonly SimplePropertyDefinition<IEnumerable<GroupsParameters>> Groups =
            PropertyDefinitions.DefineSimple<IEnumerable<GroupsParameters>>( "Deploy.GroupsDefinitions", null, arg => GroupsParametersManager.Current.CreateDefaultGroups(),
                        Item.IsWritableFlag | Item.IsParticipateOnChange | Item.IsPersistentFlag);
    }
}
