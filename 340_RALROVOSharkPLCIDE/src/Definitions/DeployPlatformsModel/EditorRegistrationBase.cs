using System;
using System.ComponentModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Services.Interfaces;
using RALROVO.Core.Collections;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
   /// <summary>
   /// Provides a common base class for each type of reigstration of a single document editor to the deploy platforms manager.
   /// </summary>
   public abstract class EditorRegistrationBase : PropertyChangedNotifierBase, IEditorRegistration
   {
      /// <summary>
      /// Backing fields are changed through ChangeProperty so that bound selectors are notified.
      /// </summary>
      private Item m_ActiveTarget;
      private DeployPlatformRegistration m_ActivePlatform;
      protected DeployPlatform[] m_DeclaredPlatforms;
      protected DeployPlatformRegistration[] m_AvailablePlatforms;
      protected IDeployPlatformValidator m_Validator;
      protected IDisposable m_ValidatorAttachment;

      /// <summary>
      /// Initializes a new <see cref="EditorRegistrationBase"/> with the necessary parameters that resemble
      /// an editor registration.
      /// </summary>
      /// <param name="editor">The editor being registered.</param>
      /// <param name="declaredPlatforms">The deploy platforms the editor is registered for.</param>
      /// <param name="isTargetEditable">Indicates whether the target in the form view should be selectable</param>
      /// <param name="isPlatformEditable">Indicates whether the platform in the form view should be selectable</param>
      protected EditorRegistrationBase( IDeployPlatformSensitiveEditor editor, DeployPlatform[] declaredPlatforms, bool isTargetEditable, bool isPlatformEditable )
      {
         // Created first, so the dictionary exists before any subclass logic or binding can reach
         // it.
         this.ValidationDictionary = new ObservableDictionary< string, ValidationResult >() { Wrapped = new System.Collections.Generic.Dictionary< string, ValidationResult >() };

         this.Editor = editor;
         this.m_DeclaredPlatforms = declaredPlatforms;
         // Starts empty rather than null. Subclasses are expected to fill it from the declared
         // platforms.
         this.AvailablePlatforms = DeployPlatformRegistration.Empty;
         this.IsTargetEditable = isTargetEditable;
         this.IsPlatformEditable = isPlatformEditable;
      }


      public IDeployPlatformSensitiveEditor Editor { get; }

      
      /// <summary>
      /// Gets or sets the designated array of available platforms to choose from for the selected controller type in the form view.
      /// </summary>
      public DeployPlatformRegistration[] AvailablePlatforms
      {
         get { return this.m_AvailablePlatforms; }
         set { ChangeProperty( ref m_AvailablePlatforms, value, nameof( AvailablePlatforms ) ); }
      }


      /// <summary>
      /// Left null by this base class; the manager passes it to SetFilter as it stands, so
      /// subclasses must set it before activation.
      /// </summary>
      public virtual Func< Item, bool > TargetFilter { get; protected set; }

      /// <summary>
      /// Gets the active target in the deploy engine's target selector. This is set when activating the target selector
      /// and serves the purpose to reset the target when switching editors.
      /// </summary>
      public Item ActiveTarget
      {
         get { return this.m_ActiveTarget; }
         protected set { ChangeProperty( ref m_ActiveTarget, value, nameof( this.ActiveTarget ) ); }
      }

      /// <summary>
      /// Gets the active platform in the deploy engine's platform selector. This is set when activating the platform selector
      /// and serves the purpose to reset the platform when switching editors.
      /// </summary>
      public DeployPlatformRegistration ActivePlatform
      {
         get { return this.m_ActivePlatform; }
         protected set { ChangeProperty( ref m_ActivePlatform, value, nameof( this.ActivePlatform ) ); }
      }

      /// <summary>
      /// Maintains all validation results that pertain to the editor that is registered with this registration.
      /// </summary>
      public ObservableDictionary< string, ValidationResult > ValidationDictionary { get; }

      public bool IsPlatformEditable { get; }
      public bool IsTargetEditable { get; }


      /// <summary>
      /// Tries to set the active device and platform. This method only succeeds if the supplied device is
      /// resolvable by <see cref="DeployPlatformsManager"/> and part of the list of devices supported by this platform.
      /// </summary>
      /// <param name="update">The updated device</param>
      /// <param name="oldActivePlatform">
      ///   Indicates whether the active platform should remain untouched. If this is not null, the active platform
      ///   is replaced by it.
      /// </param>
      public abstract void UpdateActiveTarget( Item update, DeployPlatformRegistration oldActivePlatform = null );

      /// <summary>
      /// Tries to set the active platform. This method will only succeed if the supplied platform is part of the list of
      /// platforms to choose from.
      /// </summary>
      public abstract void UpdateActivePlatform( DeployPlatformRegistration update, Item oldActiveTarget = null );

      /// <summary>
      /// Matches the ResolutionBehaviour the manager used to pick the concrete subclass.
      /// </summary>
      public abstract ResolutionBehaviour ResolutionBehaviour { get; }

      /// <summary>
      /// Called when the <see cref="EditorRegistrationBase"/> registry context is to be disposed. This must
      /// be called to avoid memleaks and other unwanted phenomena.
      /// </summary>
      public virtual void Dispose()
      {
         // when the registration is cleaned up. this must be cleaned up as well
         DisposeHelpers.Cleanup( ref m_ValidatorAttachment );
      }
   }
}
