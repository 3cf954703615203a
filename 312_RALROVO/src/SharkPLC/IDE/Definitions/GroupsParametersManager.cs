/*
 * Keeps a project's user groups in line with a fixed set of group prototypes that MEF imports into
 * a lazily created singleton. Validate links each stored group to its prototype by source GUID,
 * adds groups for prototypes that have none, and renumbers IDs so internal groups sit at -2 and
 * below and public groups at 1 and above. It also makes sure some group is the default. The
 * GUID-to-prototype map is built on first need by InitPrototypes, which every path that reads the
 * map calls first. GetDefaultUsers supplies the starting user list for a controller or terminal
 * item.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Definitions {
    public class GroupsParametersManager {
        /// <summary>
        /// Internal groups take IDs counting down from -2 and public groups count up from 1. No
        /// code here ever assigns -1 or 0.
        /// </summary>
        private const int InternalGroupStartId = -2;
        private const int PublicGroupStartId = 1;

        /// <summary>
        /// Stays null until InitPrototypes publishes it. It is read without a lock, so it must only
        /// be read after InitPrototypes has run.
        /// </summary>
        private Dictionary<Guid, GroupsParametersPrototype> m_GuidToPrototype;

        /// <summary>
        /// Filled by ComposeParts in the constructor with every exported prototype. The array's
        /// order decides the order in which Validate and CreateDefaultGroups append prototype
        /// groups.
        /// </summary>
        [ImportMany]
        private Lazy<GroupsParametersPrototype>[] m_Prototypes;



        /// <summary>
        /// Lazy&lt;T&gt; created with only a factory is thread-safe by default, so the constructor
        /// and its MEF composition run once per process.
        /// </summary>
        private static readonly Lazy<GroupsParametersManager> m_Current = new Lazy<GroupsParametersManager>( () => new GroupsParametersManager() );
        public static GroupsParametersManager Current { get { return m_Current.Value; } }


        /// <summary>
        /// Starts from the three built-in users and, for an Item, reads the controller hardware
        /// capabilities. The terminal capabilities are tried only when the controller ones are
        /// missing or do not describe a deploy-platforms device. Each resolved platform whose
        /// validator implements IUserRightsValidator receives the list returned by the one before
        /// it, so with two platforms the second sees the first one's changes. A non-Item device or
        /// one with no platforms gets the built-in list unchanged.
        /// </summary>
        internal static IEnumerable<UserRightsParameters> GetDefaultUsers( object device ) {
            IEnumerable<UserRightsParameters> users = UserRightsParameters.GetDefaultData();
            DeployPlatformRegistration[] platforms = null;
            if(device is Item ) {
                ControllerHwCapabilities hwCaps = ControllerProperties.HwCapabilities.Get( device );
                if(hwCaps != null && DeployPlatformsManager.Current.IsDeployPlatformsDevice( hwCaps )) {
                    platforms = DeployPlatformsManager.Current.ResolvePlatforms( hwCaps ).ToArray();
                }
                else {
                    hwCaps = TerminalProperties.HwCapabilities.Get( device );
                    if((hwCaps != null) && DeployPlatformsManager.Current.IsDeployPlatformsDevice( hwCaps )) {
                        platforms = DeployPlatformsManager.Current.ResolvePlatforms( hwCaps ).ToArray();
                    }
                }

                if(platforms != null) {
                    for(int i = 0; i < platforms.Length; i++) {
                        IUserRightsValidator userValidator = platforms[i].Validator as IUserRightsValidator;
                        if(userValidator != null) {
                            users = userValidator.InitDefaultUsers( (Item)device, users );
                        }
                    }
                }
            }

            return users;
        }

        /// <summary>
        /// ComposeParts runs while holding CompositionLock.Locker, so it never overlaps other code
        /// that composes under the same lock.
        /// </summary>
        private GroupsParametersManager() {
            try {
                Monitor.Enter( CompositionLock.Locker );
                GlobalContext.Container.ComposeParts( this );
            }
            finally {
                Monitor.Exit( CompositionLock.Locker );
            }
        }

        private void InitPrototypes() {
            // CompareExchange with null as both value and comparand is an atomic read. A map that
            // is already published ends the call early.
            Dictionary<Guid, GroupsParametersPrototype> res = Interlocked.CompareExchange( ref m_GuidToPrototype, null, null );
            if(res != null) {
                return; // already initiated.
            }

            // A second prototype with the same GUID throws ApplicationException. The map then
            // stays unpublished, so every later call rebuilds it and throws again.
            Dictionary<Guid, GroupsParametersPrototype> newRes = new Dictionary<Guid, GroupsParametersPrototype>( m_Prototypes.Length );

            for(int i=0; i < m_Prototypes.Length; i++) {
                GroupsParametersPrototype proto;
                if(newRes.TryGetValue(m_Prototypes[i].Value.Guid, out proto)) {
                    throw new ApplicationException( String.Format( "Collision in guids of GroupsParametersPrototype ('{0}')", proto.Guid ) );
                }
                newRes.Add( m_Prototypes[i].Value.Guid, m_Prototypes[i].Value );
            }

            // Publishes only if no other thread got there first. A losing map is discarded, which
            // is harmless because both are built from the same m_Prototypes.
            Interlocked.CompareExchange( ref m_GuidToPrototype, newRes, null );
        }

        /// <summary>
        /// Linear scan that returns the first group whose source GUID equals the prototype's GUID.
        /// Null groups or no match give null. The map is not used here, so InitPrototypes is not
        /// needed.
        /// </summary>
        public GroupsParameters FindGroupFromPrototype( GroupsParametersPrototype prototype, IEnumerable<GroupsParameters> groups ) {

            if(groups != null) {
                foreach(var g in groups) {
                    if(GroupsParameters.SourceGuidProperty.Get( g ).Equals( prototype.Guid )) {
                        return g;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// An empty source GUID marks an ordinary user group and returns null without building the
        /// map. A GUID that no prototype has also returns null.
        /// </summary>
        public GroupsParametersPrototype GetPrototypeForGroup( GroupsParameters group ) {
            Guid sourcePrototype = GroupsParameters.SourceGuidProperty.Get( group );
            if(sourcePrototype != Guid.Empty) {
                InitPrototypes();

                GroupsParametersPrototype prototype;
                if(m_GuidToPrototype.TryGetValue( sourcePrototype, out prototype )) {
                    return prototype;
                }
            }

            return null;
        }

        /// <summary>
        /// Enumerates the input once and returns a new array. collectionChanged becomes true when
        /// the input is replaced by the default set or when a group is added for a prototype that
        /// had none.
        /// </summary>
        public IEnumerable<GroupsParameters> Validate( IEnumerable<GroupsParameters> parameters, out bool collectionChanged ) {
            InitPrototypes();

            collectionChanged = false;

            // Maps each prototype to the first group that claimed it. The key is the prototype
            // instance, because GroupsParametersPrototype does not override Equals.
            Dictionary<GroupsParametersPrototype, GroupsParameters> prot = new Dictionary<GroupsParametersPrototype, GroupsParameters>( m_Prototypes.Length );
            List<GroupsParameters> res = new List<GroupsParameters>( 10 ); // Intentionally, it is > then m_Prototypes.Length 

            bool hasDefaultGroup = false;

            if(parameters != null) {
                foreach(GroupsParameters param in parameters) {
                    res.Add( param );
                    if(param.IsDefault) {
                        hasDefaultGroup = true;
                    }
                    Guid sourcePrototype = GroupsParameters.SourceGuidProperty.Get( param );
                    if(sourcePrototype != Guid.Empty) {
                        bool processed = false;
                        GroupsParametersPrototype parameterPrototype;
                        GroupsParameters previous;
                        // A group is linked only if its GUID names a known prototype that no
                        // earlier group has claimed. For example, with two stored groups carrying
                        // the same prototype GUID, the first is linked and the second falls
                        // through to the unmatched branch.
                        if(m_GuidToPrototype.TryGetValue( sourcePrototype, out parameterPrototype ) && !prot.TryGetValue( parameterPrototype, out previous )) {

                            prot.Add( parameterPrototype, param );

                            processed = true;

                            // Load common prototype properties
                            GroupsParametersInternalProperties.AllowRead.Set( param, (((parameterPrototype.Access & GroupsParametersPrototype.AccessType.Read) == GroupsParametersPrototype.AccessType.Read)) );
                            // Each access bit is tested on its own. For WriteRTC, Access is Write
                            // (2), so 2 & 1 = 0 gives AllowRead false and 2 & 2 = 2 gives
                            // AllowWrite true.
                            GroupsParametersInternalProperties.AllowWrite.Set( param, (((parameterPrototype.Access & GroupsParametersPrototype.AccessType.Write) == GroupsParametersPrototype.AccessType.Write)) );
                        }
                        // Clearing the GUID and making the group editable means later Validate
                        // calls treat it as an ordinary group instead of trying to link it again.
                        if(!processed) {
                            // This group cannot be tracked anymore, so work it as usual group
                            GroupsParameters.EditableProperty.Set( param, true );
                            GroupsParameters.SourceGuidProperty.Set( param, Guid.Empty );
                        }
                    }
                }
            }

            // Null or empty input is replaced by the full default set, and the prototype and
            // default-group steps below are skipped.
            if(res.Count == 0) {
                collectionChanged = true;
                return CreateDefaultGroups();
            }

            // Missing prototype groups get their ID checked against res, which already contains
            // groups added earlier in this loop, so two new groups never share an ID.
            for(int i=0; i < m_Prototypes.Length; i++) {
                GroupsParametersPrototype proto = m_Prototypes[i].Value;
                GroupsParameters param;
                if(!prot.TryGetValue( proto, out param)) {
                    res.Add( CreatePrototype( proto, res ) );
                    collectionChanged = true;
                }
                else {
#pragma warning disable 0618
                    // A non-editable prototype forces its name back on each Validate, and the
                    // group's editability is always overwritten from the prototype.
                    if(proto.IsEditable == false) {
                        param.Name = proto.GroupName;
                    }
                    GroupsParameters.EditableProperty.Set( param, proto.IsEditable );

                    if(proto.IsInternal) {
                        // An internal group whose ID is above -2 (for example 5, 0 or -1) moves to
                        // the first unused ID at or below -2. With -2 and -3 taken it gets -4. Its
                        // own old ID is outside the scanned range and does not block anything.
                        if(param.ID > InternalGroupStartId) {
                            // First, find, unused negative number.
                            int id = InternalGroupStartId;
                            List<int> usedId = res.Select( gr => gr.ID ).Where( id1 => id1 <= InternalGroupStartId ).Select( id2 => id2 ).OrderByDescending( id3 => id3 ).ToList();
                            for(; usedId.Contains( id ); id--) ;
                            param.ID = id;
                        }
                    }
                    else {
                        // A public group whose ID is below 1 (for example -3) moves to the lowest
                        // unused ID from 1 upward. With 1, 2 and 4 taken it gets 3.
                        if(param.ID < PublicGroupStartId) {
                            // First, find, unused positibe number.
                            int id = PublicGroupStartId;
                            List<int> usedId = res.Select( gr => gr.ID ).Where( id1 => id1 >= PublicGroupStartId ).Select( id2 => id2 ).OrderByDescending( id3 => id3 ).ToList();
                            for(; usedId.Contains( id ); id++);
                            param.ID = id;
                        }
                    }
#pragma warning restore 0618
                }
            }

            // With no input group marked default, the group with the lowest positive ID becomes
            // default. If no positive ID exists at all, a new default group is appended with ID 1,
            // which cannot collide because ID 1 is known to be free.
            if(!hasDefaultGroup) {
                // We will do some fixing here.
                // We need at least one positive group with positive id
                // They will make it as default, otherwise..

                var firstIn = res.Where( gr => gr.ID > 0 ).OrderBy( gr => gr.ID ).FirstOrDefault();
                if(firstIn != null) {
                    firstIn.IsDefault = true;
                }
                else {
                    res.Add( CreateDefaultGroup() );
                }
            }


            return res.ToArray();
        }

        /// <summary>
        /// Internal prototypes get the first unused ID counting down from -2, and public ones the
        /// lowest unused ID from 1 up. Setting the source GUID is what lets Validate link this
        /// group back to its prototype later. A created group is never the default.
        /// </summary>
        private GroupsParameters CreatePrototype( GroupsParametersPrototype proto, IEnumerable<GroupsParameters> existingGroups ) {
            GroupsParameters ret;

            // First, look for proper index

            int id;
            if(proto.IsInternal) {
                // This is internal group, lets find nevative index, that is not used

                id = InternalGroupStartId;
                List<int> usedId = existingGroups.Select( gr => gr.ID ).Where( id1 => id1 <= InternalGroupStartId ).Select( id2 => id2 ).OrderByDescending( id3 => id3 ).ToList();
                for(; usedId.Contains( id ); id--) ;
            }
            else {
                // Nopth, we have to use common indexes. We have to use as low number as possible.

                id = PublicGroupStartId;
                List<int> usedId = existingGroups.Select( gr => gr.ID ).Where( id1 => id1 >= PublicGroupStartId ).Select( id2 => id2 ).OrderBy( id3 => id3 ).ToList();
                for(; usedId.Contains( id ); id++) ;
            }

            ret = new GroupsParameters {
                ID = id,
                IsDefault = false,
                Name = proto.GroupName
            };

            GroupsParametersInternalProperties.AllowRead.Set( ret, (((proto.Access & GroupsParametersPrototype.AccessType.Read) == GroupsParametersPrototype.AccessType.Read)) );
            GroupsParametersInternalProperties.AllowWrite.Set( ret, (((proto.Access & GroupsParametersPrototype.AccessType.Write) == GroupsParametersPrototype.AccessType.Write)) );
            GroupsParameters.EditableProperty.Set( ret, proto.IsEditable );
            GroupsParameters.SourceGuidProperty.Set( ret, proto.Guid );

            return ret;
        }

        /// <summary>
        /// Slot 0 holds the default group with ID 1. Each prototype's ID is chosen against Take(i +
        /// 1), so only slots already filled are read and the null ones still waiting are skipped.
        /// If the only exports are the four internal prototypes in GroupsParametersPrototypes, the
        /// IDs come out as 1, -2, -3, -4, -5.
        /// </summary>
        public GroupsParameters[] CreateDefaultGroups() {
            GroupsParameters[] ret = new GroupsParameters[m_Prototypes.Length + 1];
            GroupsParameters defaultGroup = CreateDefaultGroup();

            ret[0] = defaultGroup;

            for(int i=0; i < m_Prototypes.Length; i++) {
                ret[i + 1] = CreatePrototype( m_Prototypes[i].Value, ret.Take( i + 1 ) );
            }

            return ret;
        }

        /// <summary>
        /// Uses PublicGroupStartId, so the default group always takes the first public slot, ID 1.
        /// </summary>
        public GroupsParameters CreateDefaultGroup() {
            return new GroupsParameters( PublicGroupStartId, "DefaultGroup", true );
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Performance", "CA1822:MarkMembersAsStatic" )]
        internal void OnDeviceAdded( Item device ) {
        }

        internal void OnDeviceCapabilitiesChanged( Item device ) {
            GroupsParameters[] groups = GroupsEditorHelpers.GetGroups( true ).ToArray();
            UserRightsParameters[] users = UserRightsProperties.UserRightProperty.Get( device ).ToArray();
        }
    }
}
