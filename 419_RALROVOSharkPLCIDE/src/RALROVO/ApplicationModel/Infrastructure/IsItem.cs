using System;
using RALROVO.Core.Extensions;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// Menu predicates matching a model item by its type id (beside IsMenuClass/IsClass), written
    /// from the menu definitions that name them.
    /// </summary>
    public static partial class IsItem
    {
        public static MenuPredicate OfType( string typeid )
        {
            return new Func<object, bool>( x => x.IsItem( typeid ) ).AsPredicate();
        }

        public static readonly MenuPredicate Solution = OfType( "solution" );
        public static readonly MenuPredicate Project = OfType( "project" );
        public static readonly MenuPredicate Directory = OfType( "directory" );
        public static readonly MenuPredicate CodeUnit = OfType( "codeunit" );
        public static readonly MenuPredicate Controller = OfType( "controller" );
        public static readonly MenuPredicate Device = OfType( "device" );
        public static readonly MenuPredicate Channel = OfType( "channel" );
        public static readonly MenuPredicate DataPoint = OfType( "datapoint" );
        public static readonly MenuPredicate Group = OfType( "group" );
        public static readonly MenuPredicate Configuration = OfType( "configuration" );
        public static readonly MenuPredicate Deploy = OfType( "deploy" );
        public static readonly MenuPredicate Terminal = OfType( "terminal" );
        public static readonly MenuPredicate TerminalChannel = OfType( "terminalChannel" );
        public static readonly MenuPredicate SavedVariablesCollection = OfType( "savedvarscollection" );
        // MenuPredicates names it; of the saved-variables item types (VariableCommandsImpl) the
        // one beside the collection is its group
        public static readonly MenuPredicate SavedVariablnorvaTia = OfType( "savedvarsgroup" );
    }
}
