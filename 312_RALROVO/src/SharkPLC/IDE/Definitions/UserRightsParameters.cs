/*
 * Holds one user account for a controller: a login name, a password, the groups it may read, the
 * groups it may read and write, and four flags. Each public property stores its value through a
 * static property definition, so the value lives in the item framework rather than in a field.
 * ReadFrom and WriteTo map the same eight properties to attributes in one schema namespace. The
 * constructors set starting values, and the static helpers build a starting list of three accounts
 * with random passwords for two of them.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;
using RALROVO.Core.Persistence.Serialization;
using System.Collections.Generic;
using System.Security.Cryptography;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions {
    [SerializationGuid( "3AF4E8D5-3D69-46E1-AB51-7BF75BCD73A4" )]
    public class UserRightsParameters: Parameters {

        /// <summary>
        /// Reads object's state.
        /// </summary>
        /// <param name="reader">Reader to read parameters from</param>
        protected override void ReadFrom( IReader reader ) {
            // Each missing attribute falls back to an empty string or to false. These fallbacks
            // differ from the parameterless constructor's values, so a stored account without
            // ReadGroups loads with an empty group list, not with "1".
            Name = reader.ReadValueAsAttribute<string>( "http://schemas.vendor.example/shark-ide-2", "Name", String.Empty );
            Password = reader.ReadValueAsAttribute<string>( "http://schemas.vendor.example/shark-ide-2", "Password", String.Empty );
            ReadGroups = reader.ReadValueAsAttribute<string>( "http://schemas.vendor.example/shark-ide-2", "ReadGroups", String.Empty );
            ReadWriteGroups = reader.ReadValueAsAttribute<string>( "http://schemas.vendor.example/shark-ide-2", "ReadWriteGroups", String.Empty );
            IsDefault = reader.ReadValueAsAttribute<bool>( "http://schemas.vendor.example/shark-ide-2", "IsDefault", false );
            IsAdmin = reader.ReadValueAsAttribute<bool>( "http://schemas.vendor.example/shark-ide-2", "IsAdmin", false );
            IsReadGroupsLocked = reader.ReadValueAsAttribute<bool>( "http://schemas.vendor.example/shark-ide-2", "IsReadGroupsLocked", false );
            IsWriteGroupsLocked = reader.ReadValueAsAttribute<bool>( "http://schemas.vendor.example/shark-ide-2", "IsWriteGroupsLocked", false );
        }

        /// <summary>
        /// Writes object's state.
        /// </summary>
        /// <param name="writer">Writer to write parameters to</param>
        protected override void WriteTo( IWriter writer ) {
            // The namespace and attribute names here must match those in ReadFrom one for one. If
            // a name is renamed on only one side, that value is written but never read back, and
            // it reloads as its fallback.
            writer.WriteValueAsAttribute<String>( "http://schemas.vendor.example/shark-ide-2", "Name", Name );
            writer.WriteValueAsAttribute<String>( "http://schemas.vendor.example/shark-ide-2", "Password", Password );
            writer.WriteValueAsAttribute<String>( "http://schemas.vendor.example/shark-ide-2", "ReadGroups", ReadGroups );
            writer.WriteValueAsAttribute<String>( "http://schemas.vendor.example/shark-ide-2", "ReadWriteGroups", ReadWriteGroups );
            writer.WriteValueAsAttribute<bool>( "http://schemas.vendor.example/shark-ide-2", "IsDefault", IsDefault );
            writer.WriteValueAsAttribute<bool>( "http://schemas.vendor.example/shark-ide-2", "IsAdmin", IsAdmin );
            writer.WriteValueAsAttribute<bool>( "http://schemas.vendor.example/shark-ide-2", "IsReadGroupsLocked", IsReadGroupsLocked );
            writer.WriteValueAsAttribute<bool>( "http://schemas.vendor.example/shark-ide-2", "IsWriteGroupsLocked", IsWriteGroupsLocked );
        }

        /// <summary>
        /// Every definition in this block takes the same three flags: writable, participating on
        /// change, and persistent. The string definitions pass null as their default value, and the
        /// bool definitions pass false. Each key string is "Controller.UserRightsParameters."
        /// followed by the property name, and a new property should follow the same pattern.
        /// </summary>
        [ItemDefinition, Definition( typeof( UserRightsParameters ) )]
        public static readonly PropertyDefinitionBase<String> NameProperty = PropertyDefinitions.DefineSimple<String>( "Controller.UserRightsParameters.Name",
                               null, null, Item.IsWritableFlag | Item.IsParticipateOnChange | Item.IsPersistentFlag );


        [ItemDefinition, Definition( typeof( UserRightsParameters ) )]
        public static readonly PropertyDefinitionBase<String> PasswordProperty = PropertyDefinitions.DefineSimple<String>( "Controller.UserRightsParameters.Password",
                               null, null, Item.IsWritableFlag | Item.IsParticipateOnChange | Item.IsPersistentFlag );

        [ItemDefinition, Definition( typeof( UserRightsParameters ) )]
        public static readonly PropertyDefinitionBase<String> ReadWriteGroupsProperty = PropertyDefinitions.DefineSimple<String>( "Controller.UserRightsParameters.ReadWriteGroups",
                               null, null, Item.IsWritableFlag | Item.IsParticipateOnChange | Item.IsPersistentFlag );

        [ItemDefinition, Definition( typeof( UserRightsParameters ) )]
        public static readonly PropertyDefinitionBase<String> ReadGroupsProperty = PropertyDefinitions.DefineSimple<String>( "Controller.UserRightsParameters.ReadGroups",
                               null, null, Item.IsWritableFlag | Item.IsParticipateOnChange | Item.IsPersistentFlag );

        [ItemDefinition, Definition( typeof( UserRightsParameters ) )]
        public static readonly PropertyDefinitionBase<bool> IsDefaultProperty = PropertyDefinitions.DefineSimple<bool>( "Controller.UserRightsParameters.IsDefault",
                               false, null, Item.IsWritableFlag | Item.IsParticipateOnChange | Item.IsPersistentFlag );

        [ItemDefinition, Definition( typeof( UserRightsParameters ) )]
        public static readonly PropertyDefinitionBase<bool> IsAdminProperty = PropertyDefinitions.DefineSimple<bool>( "Controller.UserRightsParameters.IsAdmin",
                               false, null, Item.IsWritableFlag | Item.IsParticipateOnChange | Item.IsPersistentFlag );

        [ItemDefinition, Definition( typeof( UserRightsParameters ) )]
        public static readonly PropertyDefinitionBase<bool> IsReadGroupsLockedProperty = PropertyDefinitions.DefineSimple<bool>( "Controller.UserRightsParameters.IsReadGroupsLocked",
                               false, null, Item.IsWritableFlag | Item.IsParticipateOnChange | Item.IsPersistentFlag );

        [ItemDefinition, Definition( typeof( UserRightsParameters ) )]
        public static readonly PropertyDefinitionBase<bool> IsWriteGroupsLockedProperty = PropertyDefinitions.DefineSimple<bool>( "Controller.UserRightsParameters.IsWriteGroupsLocked",
                               false, null, Item.IsWritableFlag | Item.IsParticipateOnChange | Item.IsPersistentFlag );


        #region Public properties

        /// <summary>
        /// The getters and setters hold no state of their own. Each one reads or writes through its
        /// static definition with this instance as the owner, so the property keeps no value apart
        /// from the one its definition stores for this object.
        /// </summary>
        public String Name { get { return NameProperty.Get( this ); } set { NameProperty.Set( this, value ); } }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId="string")]
        public String Password { get { return PasswordProperty.Get( this ); } set { PasswordProperty.Set( this, value ); } }
        /// <summary>
        /// String containing groups with write access rights( separeted with ";" )
        /// </summary>
        public String ReadWriteGroups { get { return ReadWriteGroupsProperty.Get( this ); } set { ReadWriteGroupsProperty.Set( this, value ); } }
        /// <summary>
        /// String containing groups with read access rights ( separeted with ";" )
        /// </summary>
        public String ReadGroups { get { return ReadGroupsProperty.Get( this ); } set { ReadGroupsProperty.Set( this, value ); } }
        public Boolean IsDefault { get { return IsDefaultProperty.Get( this ); } set { IsDefaultProperty.Set( this, value ); } }
        public Boolean IsAdmin { get { return IsAdminProperty.Get( this ); } set { IsAdminProperty.Set( this, value ); } }
        /// <summary>
        /// The two locking flags are only stored, read and written here. Nothing in this class
        /// reads them to limit changes to ReadGroups or ReadWriteGroups.
        /// </summary>
        public Boolean IsReadGroupsLocked { get { return IsReadGroupsLockedProperty.Get( this ); } set { IsReadGroupsLockedProperty.Set( this, value ); } }
        public Boolean IsWriteGroupsLocked { get { return IsWriteGroupsLockedProperty.Get( this ); } set { IsWriteGroupsLockedProperty.Set( this, value ); } }
        #endregion public properties

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId="string")]
        public UserRightsParameters() {
            // Object initializers run after this body, so any property an initializer leaves out
            // keeps these values. For example, the Visitor account in GetDefaultData keeps the
            // empty password and a ReadGroups value of "1".
            Name = "User";
            Password = String.Empty;
            ReadWriteGroups = "1";
            ReadGroups = "1";
            IsReadGroupsLocked = false;
            IsWriteGroupsLocked = false;
            IsDefault = false;
            IsAdmin = false;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId="string[]")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public UserRightsParameters( String name, String password, String readWriteGroups, String readGroups, bool isDefault, bool isAdmin,
                                     bool isReadGroupsLocked = false, bool isWriteGroupsLocked = false ) {
            // The arguments are stored exactly as given, with no checks, so a null name or group
            // string is kept as null. When a caller leaves out the two locking arguments, both
            // flags are false.
            Name = name;
            Password = password;
            ReadWriteGroups = readWriteGroups;
            ReadGroups = readGroups;
            IsDefault = isDefault;
            IsAdmin = isAdmin;
            IsReadGroupsLocked = isReadGroupsLocked;
            IsWriteGroupsLocked = isWriteGroupsLocked;
        }

        /// <summary>
        /// A new random password for a default account: 12 characters of the set the user editor allows
        /// (letters, digits, '_' and '-').
        /// </summary>
        public static String NewDefaultPassword() {
            // The set has 26 + 26 + 10 + 2 = 64 characters. Since 256 divides evenly by 64, each
            // byte value maps to a character with equal weight. For example, byte 200 gives 200 %
            // 64 = 8, which is 'I', and byte 63 gives '-'. Adding or removing a character would
            // break this even spread.
            const String chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789_-";
            byte[] random = new byte[12];
            // The generator comes from the cryptographic RandomNumberGenerator API. It is disposed
            // as soon as the 12 bytes are filled, since it is needed only once.
            using( RandomNumberGenerator rng = RandomNumberGenerator.Create() ) {
                rng.GetBytes( random );
            }
            char[] password = new char[random.Length];
            for( int i = 0; i < random.Length; i++ ) {
                password[i] = chars[random[i] % chars.Length];
            }
            return new String( password );
        }

        public static List<UserRightsParameters> GetDefaultData() {
            // Each call builds a new list and draws new passwords, so two calls give different
            // passwords for Admin and Servis. Admin gets "All" for both groups, with both locked,
            // and is the only admin. Servis reads "All" with reading locked, but writes only group
            // "1", and that is not locked. Visitor takes no password, so it keeps the
            // constructor's empty string, and it is the only account marked IsDefault.
            return new List<UserRightsParameters>() { new UserRightsParameters() { Name = "Admin", Password = NewDefaultPassword(), ReadGroups = "All", IsReadGroupsLocked = true, ReadWriteGroups = "All", IsWriteGroupsLocked = true, IsAdmin = true },
                                                              new UserRightsParameters() { Name = "Servis", Password = NewDefaultPassword(), ReadGroups = "All", IsReadGroupsLocked = true, ReadWriteGroups = "1" },
                                                              new UserRightsParameters() { Name = "Visitor", ReadWriteGroups = "1", IsDefault = true }
            };
        }
    }
}
