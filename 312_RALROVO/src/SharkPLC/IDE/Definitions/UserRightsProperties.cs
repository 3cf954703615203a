/*
 * Declares the persistent, writable "Controller.UserRights" property for controller and terminal
 * items. Its default factory is GroupsParametersManager.GetDefaultUsers, which receives the item
 * itself, so each item's default user list depends on its resolved deploy platforms.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions {

    public static class UserRightsProperties {

        [ItemDefinition, Definition( "controller" ), Definition( "terminal" )]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public static readonly SimplePropertyDefinition<IEnumerable<UserRightsParameters>> UserRightProperty =
            PropertyDefinitions.DefineSimple<IEnumerable<UserRightsParameters>>( "Controller.UserRights", null, GroupsParametersManager.GetDefaultUsers,
                    Item.IsWritableFlag | Item.IsParticipateOnChange | Item.IsPersistentFlag
            );


    }
}
