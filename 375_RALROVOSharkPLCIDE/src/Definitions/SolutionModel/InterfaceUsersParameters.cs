/*
 * Holds the names, levels and passwords of three interface roles: engineering, full control and
 * read-only. Each of the nine values is a static definition built by
 * PropertyDefinitions.DefineSimple from a name, a default and flags. The instance properties below
 * only forward to those definitions, passing the current object as owner, so the class keeps no
 * backing fields of its own. SscpParameters creates an instance of this type through the
 * initializer of its users definition.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Unlike its sibling settings classes, this derives from Parameters rather than
    /// ItemParameters, and its constructor passes no key. Its definitions are bound to it by type
    /// in the Definition attribute, not by a string key.
    /// </summary>
    public sealed class InterfaceUsersParameters : Parameters
    {
        [ItemDefinition]
        [Definition(typeof(InterfaceUsersParameters))]
        public static readonly PropertyDefinitionBase<string> EngineeringUserProperty =
            PropertyDefinitions.DefineSimple(
                "Engineering_User",
                "admin",
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        /// <summary>
        /// The three level definitions carry RuntimeLoad where the username and password
        /// definitions carry Load; the other three flags are the same. Defaults descend from 255
        /// for engineering to 128 for full control and 16 for read-only.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(InterfaceUsersParameters))]
        public static readonly PropertyDefinitionBase<int> EngineeringLevelProperty =
            PropertyDefinitions.DefineSimple(
                "Engineering_Level",
                255,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.RuntimeLoad | PropertyFlags.Notify);

        /// <summary>
        /// All three password definitions declare the same default string, so a fresh instance
        /// reports identical passwords for every role until one is assigned.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(InterfaceUsersParameters))]
        public static readonly PropertyDefinitionBase<string> EngineeringPassProperty =
            PropertyDefinitions.DefineSimple(
                "Engineering_Pass",
                "rw",
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(typeof(InterfaceUsersParameters))]
        public static readonly PropertyDefinitionBase<string> FullControlUserProperty =
            PropertyDefinitions.DefineSimple(
                "FullControl_User",
                "user",
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(typeof(InterfaceUsersParameters))]
        public static readonly PropertyDefinitionBase<int> FullControlLevelProperty =
            PropertyDefinitions.DefineSimple(
                "FullControl_Level",
                128,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.RuntimeLoad | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(typeof(InterfaceUsersParameters))]
        public static readonly PropertyDefinitionBase<string> FullControlPassProperty =
            PropertyDefinitions.DefineSimple(
                "FullControl_Pass",
                "rw",
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(typeof(InterfaceUsersParameters))]
        public static readonly PropertyDefinitionBase<string> ReadOnlyUserProperty =
            PropertyDefinitions.DefineSimple(
                "ReadOnly_User",
                "readonly",
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(typeof(InterfaceUsersParameters))]
        public static readonly PropertyDefinitionBase<int> ReadOnlyLevelProperty =
            PropertyDefinitions.DefineSimple(
                "ReadOnly_Level",
                16,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.RuntimeLoad | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(typeof(InterfaceUsersParameters))]
        public static readonly PropertyDefinitionBase<string> ReadOnlyPassProperty =
            PropertyDefinitions.DefineSimple(
                "ReadOnly_Pass",
                "rw",
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        /// <summary>
        /// Sets nothing itself; each value starts from what its static definition supplies, such as
        /// the declared default.
        /// </summary>
        public InterfaceUsersParameters()
        {
        }

        /// <summary>
        /// Each wrapper passes this instance to the matching definition, so assigning
        /// EngineeringUsername performs the same operation as calling
        /// EngineeringUserProperty.Set(this, value) directly.
        /// </summary>
        public string EngineeringUsername
        {
            get { return EngineeringUserProperty.Get(this); }
            set { EngineeringUserProperty.Set(this, value); }
        }

        public int EngineeringLevel
        {
            get { return EngineeringLevelProperty.Get(this); }
            set { EngineeringLevelProperty.Set(this, value); }
        }

        public string EngineeringPass
        {
            get { return EngineeringPassProperty.Get(this); }
            set { EngineeringPassProperty.Set(this, value); }
        }

        /// <summary>
        /// The wrapper names end in Username while their definitions are named ...UserProperty and
        /// registered as ..._User. When tracing uses of a value, search by definition field rather
        /// than by property name.
        /// </summary>
        public string FullControlUsername
        {
            get { return FullControlUserProperty.Get(this); }
            set { FullControlUserProperty.Set(this, value); }
        }

        public int FullControlLevel
        {
            get { return FullControlLevelProperty.Get(this); }
            set { FullControlLevelProperty.Set(this, value); }
        }

        public string FullControlPass
        {
            get { return FullControlPassProperty.Get(this); }
            set { FullControlPassProperty.Set(this, value); }
        }

        public string ReadOnlyUsername
        {
            get { return ReadOnlyUserProperty.Get(this); }
            set { ReadOnlyUserProperty.Set(this, value); }
        }

        /// <summary>
        /// Levels are plain ints read straight from their definitions. Nothing in this class keeps
        /// the three levels ordered, so a setter can give read-only a higher level than
        /// engineering.
        /// </summary>
        public int ReadOnlyLevel
        {
            get { return ReadOnlyLevelProperty.Get(this); }
            set { ReadOnlyLevelProperty.Set(this, value); }
        }

        public string ReadOnlyPass
        {
            get { return ReadOnlyPassProperty.Get(this); }
            set { ReadOnlyPassProperty.Set(this, value); }
        }
    }
}
