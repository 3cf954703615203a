/*
 * Acts as the single shared registry that links document editors to deploy platforms, target
 * devices, exporters and validators, all discovered through MEF imports. The constructor composes
 * the imports first, and the platform, exporter, validator and sub-platform lookups then read
 * those arrays. ResolvePlatforms turns controller hardware capabilities into
 * DeployPlatformRegistration objects, creating memoized unknown placeholders for keys that match
 * no import. Editors are registered and deregistered under m_EditorLock, and each registration
 * subscribes to the editor's focus and activation changes. When an editor is both active and
 * focused, UpdateActiveEditor makes its registration the active one and drives the shared target
 * and platform selectors from it. Selector change handlers feed user choices back into that active
 * registration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Services.Interfaces;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Delegation;
using RALROVO.Core.Diagnostics;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.DeployEngine;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.EditorDeployment;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.Exporter;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.Platform;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.Validator;
using RALROVO.SharkPLC.IDE.Definitions.Migration;
using RALROVO.SharkPLC.IDE.Definitions.OnlineEngine;
using RALROVO.SharkPLC.IDE.Definitions.ProgramEngine;
using RALROVO.SharkPLC.IDE.Definitions.SolutionConfiguration;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Validation;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
   public sealed class DeployPlatformsManager : PropertyChangedNotifierBase
   {
      /// <summary>
      /// We cannot bloat our memory by creating arbitrarily many new unknown platforms at will.
      /// Therefore we memoize all unknown platforms according to their key.
      /// </summary>
      private readonly Dictionary< string, UnknownPlatform > m_UnknownPlatforms;
      
      /// <summary>
      /// We cannot bloat our memory by creating arbitrarily many new unknown exporter at will.
      /// Therefore we memoize all unknown exporter according to their key.
      /// </summary>
      private readonly Dictionary< string, UnknownExporter > m_UnknownExporters;

      /// <summary>
      /// We cannot bloat our memory by creating arbitrarily many new unknown validator at will.
      /// Therefore we memoize all unknown validator according to their key.
      /// </summary>
      private readonly Dictionary< string, UnknownValidator > m_UnknownValidators;

      /// <summary>
      /// All discovered DeployPlatform exports; constructor composition fills this and the other
      /// import arrays, and every platform lookup enumerates it.
      /// </summary>
      [ImportMany]
      private Lazy< DeployPlatform >[] m_DeployPlatforms;

      /// <summary>
      /// Exporters whose metadata lists platform keys and part keys as parallel arrays; index j
      /// pairs PlatformKey[j] with PartKey[j].
      /// </summary>
      [ImportMany( "RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.DeployPlatformExporterDefaultContract", typeof( IDeployPlatformExporter ) )]
      private Lazy< IDeployPlatformExporter, IDeployPlatformPartMetadata >[] m_Exporters;

      [ImportMany( "RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.DeployPlatformValidatorDefaultContract", typeof( IDeployPlatformValidator ) )]
      private Lazy< IDeployPlatformValidator, IDeployPlatformPartMetadata >[] m_Validators;

      /// <summary>
      /// Sub-platform registrations: each export's value is a parent platform, and its metadata
      /// pairs contained platform keys (PlatformKey) with suffixes (PartKey) used by GetCapsKey.
      /// </summary>
      [ImportMany( "RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.DeployPlatformSubPlatformRegistrationDefaultContract", typeof( DeployPlatform ) )]
      private Lazy< DeployPlatform, IDeployPlatformPartMetadata >[] m_SubPlatforms;

      /// <summary>
      /// Platforms registered for editors; metadata EditorType lists the editor types (or base
      /// types) a platform applies to.
      /// </summary>
      [ImportMany( "RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.DeployPlatformEditorRegistrationDefaultContract", typeof( DeployPlatform ) )]
      private Lazy< DeployPlatform, IDeployPlatformEditorRegistrationMetadata >[] m_EditorsForPlatform;

      /// <summary>
      /// Snapshot taken once in the constructor, so IsValidCommissioningTarget only sees platforms
      /// present at composition time.
      /// </summary>
      private IReadOnlyList< DeployPlatform > m_CommissioningPlatforms;



      /// <summary>
      /// Both editor dictionaries are read and written only inside m_EditorLock; entries are added
      /// by RegisterEditor and removed by DeregisterEditor.
      /// </summary>
      private readonly Dictionary< IDeployPlatformSensitiveEditor, IEditorRegistration > m_RegisteredEditors;
      private readonly Dictionary< IDeployPlatformSensitiveEditor, IDisposable > m_ActivableSubscriptions;

      /// <summary>
      /// Volatile so the public getters and TryGetActiveValidator can read it without taking
      /// m_EditorLock.
      /// </summary>
      private volatile IEditorRegistration m_ActiveRegistration;

      private readonly SelectorViewFactory.ItemSelectorView m_TargetSelector;
      private readonly SelectorView< DeployPlatformRegistration > m_PlatformSelector;

      /// <summary>
      /// m_EditorLock guards the editor dictionaries, m_CompositionLocker is handed to every
      /// GetValue call on lazy imports, and m_UnknownLock guards the three unknown-part memo
      /// dictionaries.
      /// </summary>
      private readonly object m_EditorLock = new object();
      private readonly object m_CompositionLocker = new object();
      private readonly object m_UnknownLock = new object();

      /// <summary>
      /// Thread-safe lazy singleton; the manager is built on the first access to Current.
      /// </summary>
      private static readonly Lazy< DeployPlatformsManager > m_Current = new Lazy< DeployPlatformsManager >( () => new DeployPlatformsManager(), true );

      private IEditorRegistration ActiveRegistration
      {
         get { return this.m_ActiveRegistration; }
         set
         {
            // The field is assigned before notifications are raised, so handlers of the three
            // dependent properties read the new registration; assigning the same instance raises
            // nothing.
            var changed = ! ReferenceEquals( m_ActiveRegistration, value );
            m_ActiveRegistration = value;
            if ( changed )
            {
               RaisePropertyChanged( nameof( this.ActiveDevice ) );
               RaisePropertyChanged( nameof( this.ActivePlatform ) );
               RaisePropertyChanged( nameof( this.ActiveRegistrationContext ) );
            }
         }
      }

      private DeployPlatformsManager()
      {
         GlobalContext.Container.ComposeParts( this );

         m_RegisteredEditors = new Dictionary< IDeployPlatformSensitiveEditor, IEditorRegistration >();
         m_ActivableSubscriptions = new Dictionary< IDeployPlatformSensitiveEditor, IDisposable >();

         m_UnknownExporters = new Dictionary< string, UnknownExporter >();
         m_UnknownPlatforms = new Dictionary< string, UnknownPlatform >();
         m_UnknownValidators = new Dictionary< string, UnknownValidator >();
         
         m_CommissioningPlatforms = DeployPlatforms.Where( p => p.IsCommissioningPlatform ).ToList();

         // The target selector is filtered to items for which IsAnyItemOf holds with the two given
         // names; the factory result is unwrapped through Value.
         m_TargetSelector = SelectorViewFactory.CreateItemSelector(
            item => item.IsAnyItemOf( "controller", "terminal" )
         ).Value;

         // Platform entries are shown by platform name, and the selector starts with the empty
         // registration list until an editor becomes active.
         m_PlatformSelector = new SelectorView< DeployPlatformRegistration >(
            reg => reg.Platform.Name
         )
         {
            ItemsSource = DeployPlatformRegistration.Empty
         };
      }

      public static DeployPlatformsManager Current => m_Current.Value;

      /// <summary>
      /// Deferred: each enumeration obtains the platform values again through GetValue under the
      /// composition lock.
      /// </summary>
      public IEnumerable<DeployPlatform> DeployPlatforms => 
         m_DeployPlatforms.Select( p => p.GetValue( m_CompositionLocker ) );

      public ISelectorView< Item > TargetSelector => this.m_TargetSelector;
      public ISelectorView< DeployPlatformRegistration > PlatformSelector => this.m_PlatformSelector;
      public Item ActiveDevice => this.m_ActiveRegistration?.ActiveTarget;
      public DeployPlatformRegistration ActivePlatform => this.m_ActiveRegistration?.ActivePlatform;
      public IEditorDeployContext ActiveRegistrationContext => this.m_ActiveRegistration;

      /// <summary>
      /// Yields an exporter for each position in its PlatformKey metadata that matches the platform
      /// key, ignoring case; part keys are not checked here.
      /// </summary>
      public IEnumerable< IDeployPlatformExporter > GetExportersForPlatform( DeployPlatform platform )
      {
         for ( int i = 0; i < m_Exporters.Length; i++ )
         {
            var exporter = m_Exporters[ i ];
            for ( int j = 0; j < exporter.Metadata.PlatformKey.Length; j++ )
            {
               if ( string.Equals( platform.Key, exporter.Metadata.PlatformKey[ j ], StringComparison.InvariantCultureIgnoreCase ) )
               {
                  yield return exporter.GetValue( m_CompositionLocker );
               }
            }
         }
      }

      public IEnumerable< IDeployPlatformValidator > GetValidatorsForPlatform( DeployPlatform platform )
      {
         for ( int i = 0; i < this.m_Validators.Length; i++ )
         {
            var validator = m_Validators[ i ];
            for ( int j = 0; j < validator.Metadata.PlatformKey.Length; j++ )
            {
               if ( string.Equals( platform.Key, validator.Metadata.PlatformKey[ j ], StringComparison.InvariantCultureIgnoreCase ) )
               {
                  yield return validator.GetValue( m_CompositionLocker );
               }
            }
         }
      }

      /// <summary>
      /// Returns exporters with a position j where both PlatformKey[j] equals the platform key and
      /// PartKey[j] equals exporterKey, ignoring case. For example, PlatformKey {"a","b"} and
      /// PartKey {"x","y"} match platform "b" with key "y" only.
      /// </summary>
      public IEnumerable< IDeployPlatformExporter > GetExportersForPlatformAndKey( DeployPlatform platform, string exporterKey )
      {
         for ( int i = 0; i < this.m_Exporters.Length; i++ )
         {
            var exporter = m_Exporters[ i ];
            // The loop bound is PartKey.Length and PlatformKey is read at the same index, so both
            // metadata arrays must be at least that long.
            for ( int j = 0; j < exporter.Metadata.PartKey.Length; j++ )
            {
               if ( string.Equals( platform.Key, exporter.Metadata.PlatformKey[ j ], StringComparison.InvariantCultureIgnoreCase ) && string.Equals( exporterKey, exporter.Metadata.PartKey[ j ], StringComparison.InvariantCultureIgnoreCase ) )
               {
                  yield return exporter.GetValue( m_CompositionLocker );
                  // Stops after the first matching position, so each export yields at most once.
                  break;
               }
            }
         }
      }

      /// <summary>
      /// Same paired-key lookup as GetExportersForPlatformAndKey, applied to the validator imports.
      /// </summary>
      public IEnumerable< IDeployPlatformValidator > GetValidatorsForPlatformAndKey( DeployPlatform platform, string validatorKey )
      {
         for ( int i = 0; i < this.m_Validators.Length; i++ )
         {
            var validator = m_Validators[ i ];
            for ( int j = 0; j < validator.Metadata.PartKey.Length; j++ )
            {
               if ( string.Equals( platform.Key, validator.Metadata.PlatformKey[ j ], StringComparison.InvariantCultureIgnoreCase ) && string.Equals( validatorKey, validator.Metadata.PartKey[ j ], StringComparison.InvariantCultureIgnoreCase ) )
               {
                  yield return validator.GetValue( m_CompositionLocker );
                  break;
               }
            }
         }
      }

      /// <summary>
      /// True when platform is null or equals currentPlatform; otherwise true only if the first
      /// sub-platform export whose value equals currentPlatform lists platform.Key among its
      /// PlatformKey entries.
      /// </summary>
      public bool IsPlatformSubPlatform( DeployPlatform platform, DeployPlatform currentPlatform )
      {
         if ( Equals( currentPlatform, platform ) || platform == null )
            return true;

         foreach ( var subPlatform in m_SubPlatforms )
            if ( subPlatform.Value.Equals( currentPlatform ) )
            {
               for ( int i = 0; i < subPlatform.Metadata.PlatformKey.Length; i++ )
                  if ( string.Equals( subPlatform.Metadata.PlatformKey[ i ], platform.Key ) )
                     return true;
               // Only the first sub-platform export equal to currentPlatform is examined; later
               // ones with the same value are skipped.
               break;
            }

         return false;
      }

      /// <summary>
      /// Builds the capability key for currentPlatform, adding the sub-platform part key when
      /// nativePlatform is one of its sub-platforms. Example: CapsKey "a" with a matching entry
      /// whose PartKey is "b" gives "a.b"; with no match the result is plain "a".
      /// </summary>
      public string GetCapsKey( DeployPlatform currentPlatform, DeployPlatform nativePlatform )
      {
         if ( Equals( currentPlatform, nativePlatform ) || nativePlatform == null )
            return currentPlatform.CapsKey;

         foreach ( var subPlatform in m_SubPlatforms )
            if ( subPlatform.GetValue( m_CompositionLocker ).Equals( currentPlatform ) )
            {
               for ( int i = 0; i < subPlatform.Metadata.PlatformKey.Length; i++ )
                  if ( string.Equals( subPlatform.Metadata.PlatformKey[ i ], nativePlatform.Key ) )
                     return $"{currentPlatform.CapsKey}.{subPlatform.Metadata.PartKey[ i ]}";
               break;
            }

         return currentPlatform.CapsKey;
      }

      /// <summary>
      /// Deferred; a null editor type yields nothing. This is the same EditorType assignability
      /// filter that RegisterEditor applies.
      /// </summary>
      public IEnumerable< DeployPlatform > GetPlatformsForEditor( Type editorType )
      {
         if ( editorType == null )
            yield break;

         foreach ( var dp in this.m_EditorsForPlatform )
            if ( dp.Metadata.EditorType.Any( t => t.IsAssignableFrom( editorType ) ) )
               yield return dp.GetValue( m_CompositionLocker );
      }

      public bool IsDeployPlatformsDevice( ControllerHwCapabilities hwCaps )
      {
         // The capability defaults to 0 when absent, so only an explicit value of 1 counts; a null
         // capability set gives false.
         return hwCaps != null && hwCaps.TryGetValue( "capabilities.deployplatforms.available", 0 ) == 1;
      }

      /// <summary>
      /// Lazily yields one registration per platform id listed in the capabilities; nothing is
      /// yielded for null caps, a missing id list or an empty one. Each enumeration resolves again,
      /// but unknown placeholders are reused through the memo dictionaries.
      /// </summary>
      public IEnumerable< DeployPlatformRegistration > ResolvePlatforms( ControllerHwCapabilities hwCaps )
      {
         if ( hwCaps == null )
         {
            yield break;
         }

         var rawCollectionOfPlatformKeys = hwCaps.TryGetValue< IList< string > >(
            "capabilities.deployplatforms.deployplatform.id",
            null
         );

         if ( rawCollectionOfPlatformKeys != null )
         {
            if ( rawCollectionOfPlatformKeys.Count == 0 )
            {
               // there is a node 'deployplatforms' but no information about target platforms
               yield break;
            }

            foreach ( var key in rawCollectionOfPlatformKeys )
            {
               yield return ResolvePlatformRegistration( key, hwCaps );
            }
         }
      }

      /// <summary>
      /// This operates on the active validator. If there's no active validator available, this method will do nothing.
      /// </summary>
      public void ValidateDataModel()
      {
         if ( TryGetActiveValidator( out IDeployPlatformValidator validator, out IDeployPlatformSensitiveEditor editor, out DeployPlatformRegistration platform, out Item activeDevice ) )
         {
            validator.ValidateDataModel( editor, platform, activeDevice );
         }
      }

      /// <summary>
      /// Uses the same checks as ValidateDataModel, so true means ValidateDataModel would call a
      /// validator.
      /// </summary>
      public bool CanValidateDataModel()
      {
         return TryGetActiveValidator( out _, out _, out _, out _ );
      }

      public bool TryGetRegistration( IDeployPlatformSensitiveEditor editor, out IEditorRegistration registration )
      {
         lock ( this.m_EditorLock )
         {
            return m_RegisteredEditors.TryGetValue( editor, out registration );
         }
      }

      /// <summary>
      /// Returns the existing context if the editor is already registered, so repeated calls
      /// neither create a second registration nor add another subscription.
      /// </summary>
      public IEditorDeployContext RegisterEditor( EditorRegistrationParameters parameters )
      {
         if ( parameters == null )
            throw new ArgumentNullException( nameof( parameters ) );

         var editor = parameters.Editor;
         var resolutionBehaviour = parameters.ResolutionBehaviour;


         lock ( m_EditorLock )
         {
            // The lookup and later insertion share one lock, so two threads registering the same
            // editor cannot both create registrations.
            if ( m_RegisteredEditors.TryGetValue( editor, out var registration ) )
            {
               return registration;
            }

            // The runtime type of the editor is matched, so a platform declared for a base type or
            // interface also applies to derived editors.
            var type = editor.GetType();
            var platforms = m_EditorsForPlatform.Where( dp => dp.Metadata.EditorType.Any( t => t.IsAssignableFrom( type ) ) )
               .Select( dp => dp.GetValue( m_CompositionLocker ) )
               .ToArray();

            // Target-anchored registrations derive available platforms from the chosen target;
            // platform-anchored ones derive the target filter from the chosen platform, which the
            // selector handlers below rely on.
            switch ( resolutionBehaviour )
            {
               case ResolutionBehaviour.TargetDeterminesPlatforms:
                  registration = new TargetAnchoredEditorRegistration(
                     editor,
                     platforms,
                     parameters.DefaultTarget,
                     parameters.IsTargetEditable,
                     parameters.IsPlatformEditable
                  );
                  break;
               case ResolutionBehaviour.PlatformDeterminesTargets:
                  registration = new PlatformAnchoredEditorRegistration(
                     editor,
                     platforms,
                     parameters.DefaultPlatformKey,
                     parameters.DefaultTarget,
                     parameters.IsTargetEditable,
                     parameters.IsPlatformEditable
                  );
                  break;
            }


            // Fires on changes to IsFocused or IsActive and activates the editor only when both
            // are true; losing focus does not clear the active registration.
            this.m_ActivableSubscriptions[ editor ] = editor.AddPropertyChangedHandler(
               self =>
               {
                  if ( self.IsActive && self.IsFocused )
                  {
                     UpdateActiveEditor( self );
                  }
               },
               nameof(IFocusable.IsFocused),
               nameof(IActivable.IsActive)
            );

            // Stored after the subscription so both dictionaries hold an entry for the editor once
            // the lock is released.
            this.m_RegisteredEditors[ editor ] = registration;

            return registration;
         }
      }

      /// <summary>
      /// Unknown editors are ignored. The subscription is disposed first so no focus event can
      /// reactivate the editor while its registration is being torn down.
      /// </summary>
      public void DeregisterEditor( IDeployPlatformSensitiveEditor editor )
      {
         lock ( m_EditorLock )
         {
            if ( m_ActivableSubscriptions.TryGetValue( editor, out IDisposable subscription ) )
            {
               subscription.Dispose();
               m_ActivableSubscriptions.Remove( editor );
            }

            if ( m_RegisteredEditors.TryGetValue( editor, out IEditorRegistration registration ) )
            {
               registration.Dispose();
               m_RegisteredEditors.Remove( editor );
               // Clears the shared selectors if the removed registration was the active one, so
               // they do not keep pointing at a disposed registration.
               if ( ReferenceEquals( m_ActiveRegistration, registration ) )
                  UpdateActiveEditor( null );
            }
         }
      }



      /// <summary>
      /// Reads the dependency ids, exporter key and validator key under the platform's capability
      /// node. Unknown platform ids and unmatched exporter or validator keys become memoized
      /// placeholders, while absent keys give null or empty results.
      /// </summary>
      private DeployPlatformRegistration ResolvePlatformRegistration( string key, ControllerHwCapabilities hwCaps )
      {
         // object instantiation
         var platform = GetDeployPlatform( key );

         // Example: key "p1" yields the node "capabilities.deployplatforms.deployplatform.id=p1",
         // from which ".exporter" and similar suffixes are read.
         var capsKey = $"capabilities.deployplatforms.deployplatform.id={key}";

         // retrieve caps
         var rawCollectionOfDependencies = hwCaps.TryGetValue< IList< string > >(
            capsKey + ".dependencies.dependency.id",
            null
         );

         var exporterKey = hwCaps.TryGetValue< string >(
            capsKey + ".exporter",
            null
         );

         var validatorKey = hwCaps.TryGetValue< string >(
            capsKey + ".validator",
            null
         );

         // Each dependency id goes through GetDeployPlatform with fallback, so the array has no
         // null entries; an absent list gives an empty array.
         DeployPlatform[] dependencies;
         if ( rawCollectionOfDependencies != null )
         {
            dependencies = new DeployPlatform[rawCollectionOfDependencies.Count];

            for ( int i = 0; i < rawCollectionOfDependencies.Count; i++ )
            {
               dependencies[ i ] = GetDeployPlatform( rawCollectionOfDependencies[ i ] );
            }
         }
         else dependencies = new DeployPlatform[0];

         // Stays null when the capabilities name no exporter; a named but unmatched key gets one
         // shared UnknownExporter per key string.
         IDeployPlatformExporter exporter;
         if ( exporterKey != null )
         {
            exporter = GetExportersForPlatformAndKey( platform, exporterKey ).FirstOrDefault();
            if ( exporter == null )
            {
               lock ( this.m_UnknownLock )
               {
                  // if no exporter is found, an unknown exporter instance is being used
                  exporter = m_UnknownExporters.GetCreate( exporterKey, () => new UnknownExporter( exporterKey ) );
               }
            }
         }
         else exporter = null;

         IDeployPlatformValidator validator;
         if ( validatorKey != null )
         {
            validator = GetValidatorsForPlatformAndKey( platform, validatorKey ).FirstOrDefault();
            if ( validator == null )
            {
               lock ( this.m_UnknownLock )
               {
                  // if no validator is found, an unknown validator instance is being used
                  validator = m_UnknownValidators.GetCreate( validatorKey, () => new UnknownValidator( validatorKey ) );
               }
            }
         }
         else validator = null;

         return new DeployPlatformRegistration( platform, dependencies, exporter, validator );
      }


      /// <summary>
      /// Imported platforms are matched ignoring case, while the unknown memo uses the dictionary's
      /// default string comparison, so "P1" and "p1" would get separate placeholders. With
      /// fallbackToUnknown false an unmatched key returns null.
      /// </summary>
      private DeployPlatform GetDeployPlatform( string key, bool fallbackToUnknown = true )
      {
         var platform = DeployPlatforms.FirstOrDefault( p => string.Equals( p.Key, key, StringComparison.InvariantCultureIgnoreCase ) );
         if ( platform is null && fallbackToUnknown )
         {
            lock ( this.m_UnknownLock )
            {
               platform = m_UnknownPlatforms.GetCreate( key, () => new UnknownPlatform( key ) );
            }
         }
         return platform;
      }


      /// <summary>
      /// All out values are reset first, so on a false result callers never see values from an
      /// earlier call.
      /// </summary>
      private bool TryGetActiveValidator( out IDeployPlatformValidator validator, out IDeployPlatformSensitiveEditor editor, out DeployPlatformRegistration platform, out Item activeDevice )
      {
         validator = null;
         editor = null;
         platform = null;
         activeDevice = null;

         // The volatile field is read once into a local so every later check uses the same
         // registration even if another thread swaps it.
         var reg = m_ActiveRegistration;
         if ( reg == null )
         {
            return false;
         }

         platform = reg.ActivePlatform;
         activeDevice = reg.ActiveTarget;
         editor = reg.Editor;

         // Validation needs an editor, a selected platform and a selected target; the validator
         // itself comes from the platform registration and may be null.
         if ( platform == null || editor == null || activeDevice == null )
         {
            return false;
         }

         validator = platform.Validator;
         return validator != null;
      }


      /// <summary>
      /// Switches the shared selectors to the registration of the given editor, or resets them when
      /// the editor is null, unregistered or not an EditorRegistrationBase.
      /// </summary>
      public void UpdateActiveEditor( IDeployPlatformSensitiveEditor editor )
      {
         // Skips the reset when nothing is active and nothing is requested, avoiding redundant
         // selector updates and notifications.
         if ( ActiveRegistration == null && editor == null )
            return;

         // Handlers are detached before the selectors are repopulated so that setting SelectedItem
         // below is not written back into the registration.
         m_TargetSelector.PropertyChanged -= OnActiveTargetChanged;
         m_PlatformSelector.PropertyChanged -= OnActivePlatformChanged;

         if ( editor == null || !TryGetRegistration( editor, out var regBase ) || !( regBase is EditorRegistrationBase editorRegistration ) )
         {
            // if there's no registration, reset everything
            ActiveRegistration = null;
            // A filter rejecting every item empties the target selector while no editor is active.
            m_TargetSelector.SetFilter( _ => false );
            m_TargetSelector.SelectedItem = null;
            m_PlatformSelector.ItemsSource = DeployPlatformRegistration.Empty;
            m_PlatformSelector.SelectedItem = null;
         }
         else
         {
            ActiveRegistration = editorRegistration;
            m_TargetSelector.SetFilter( editorRegistration.TargetFilter );
            m_TargetSelector.SelectedItem = editorRegistration.ActiveTarget;
            m_PlatformSelector.ItemsSource = editorRegistration.AvailablePlatforms;
            m_PlatformSelector.SelectedItem = editorRegistration.ActivePlatform;

            // Handlers are reattached only for an active registration; after a reset the selectors
            // stay unobserved until another editor becomes active.
            m_TargetSelector.PropertyChanged += OnActiveTargetChanged;
            m_PlatformSelector.PropertyChanged += OnActivePlatformChanged;
         }
      }

      /// <summary>
      /// Writes the user's target choice into the active registration; other property changes on
      /// the selector are ignored.
      /// </summary>
      private void OnActiveTargetChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
      {
         if ( e.PropertyName != nameof( m_TargetSelector.SelectedItem ) || m_ActiveRegistration == null )
            return;
         // A selected item that is not an Item is passed as null.
         m_ActiveRegistration.UpdateActiveTarget( m_TargetSelector.SelectedItem as Item );
         if ( m_ActiveRegistration is TargetAnchoredEditorRegistration targetAnchoredRegistration )
         {
            // resetting the observer for the active platform is necessary to prevent unwanted loops that trigger registration calculation
            m_PlatformSelector.PropertyChanged -= OnActivePlatformChanged;
            // For target-anchored registrations the platform list depends on the target, so the
            // platform selector is refreshed with its handler detached.
            m_PlatformSelector.ItemsSource = targetAnchoredRegistration.AvailablePlatforms;
            m_PlatformSelector.SelectedItem = targetAnchoredRegistration.ActivePlatform;
            m_PlatformSelector.PropertyChanged += OnActivePlatformChanged;
         }
      }

      /// <summary>
      /// Mirror of OnActiveTargetChanged: writes the platform choice into the active registration
      /// and, for platform-anchored ones, refreshes the target filter and selection.
      /// </summary>
      private void OnActivePlatformChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
      {
         if ( e.PropertyName != nameof( m_PlatformSelector.SelectedItem ) || m_ActiveRegistration == null )
            return;
         m_ActiveRegistration.UpdateActivePlatform( m_PlatformSelector.SelectedItem as DeployPlatformRegistration );
         if ( m_ActiveRegistration is PlatformAnchoredEditorRegistration platformAnchoredRegistration )
         {
            // resetting the observer for the active target is necessary to prevent unwanted loops that trigger registration calculation
            m_TargetSelector.PropertyChanged -= OnActiveTargetChanged;
            // The platform handler stays attached while only the target handler is removed, so
            // this refresh cannot call back into UpdateActiveTarget.
            m_TargetSelector.SetFilter( platformAnchoredRegistration.TargetFilter );
            m_TargetSelector.SelectedItem = platformAnchoredRegistration.ActiveTarget;
            m_TargetSelector.PropertyChanged += OnActiveTargetChanged;
         }
      }
      

      /// <summary>
      /// Convenience function for evaluating whether an object is a valid target for commissioning.
      /// </summary>
      /// <param name="target">Object that shall be tested against the commissioning platforms' filter rules.</param>
      /// <returns>True if the commissioning filter rules accept the object as valid commissioning target, otherwise false.</returns>
      public bool IsValidCommissioningTarget( object target )
      {
         // Anything other than an Item, including null, is rejected without consulting any
         // platform.
         if ( !( target is Item item ) )
            return false;

         // True if at least one commissioning platform's target filter accepts the item; with no
         // commissioning platforms the result is false.
         return m_CommissioningPlatforms.Any( platform => platform.TargetFilter( item ) );
      }
   }
}
