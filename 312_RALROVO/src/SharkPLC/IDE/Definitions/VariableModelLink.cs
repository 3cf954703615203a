/*
 * Links an HMI element to a variable in the code model. The link is stored as a
 * VariableModelReference plus an optional reference to a program, and the absence of that program
 * reference marks the variable as global. Every constructor chains to the parameterless one, which
 * registers the instance with HmiLinkRefactorManager.Current. When construction, ReadFrom or
 * UpdateInnerReference sets the inner reference, UpdateSubscription disposes the old
 * property-changed subscription, raises notifications for the derived properties and subscribes to
 * the new reference. After that, changes on the reference are forwarded as notifications of this
 * link. Equality and hashing depend only on the two references.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions {
  [SerializationGuid("F5CBA30F-CE04-454E-B073-FE6B473D8723")]
  public class VariableModelLink : HmiLinkBase,
                                     IHmiStronglyTypedLink,
                                     IHmiPathLink,
                                     IHmiExportableVariableLink,
                                     IHmiDeferredLink {

    #region Shark variable
    public IIdentifier SharkVarId => Reference?.GetFullNameIdent();
    /// <summary>
    /// A null Reference and an empty FieldPath both yield null, so callers must check for null
    /// before using the identifier.
    /// </summary>
    public IIdentifier FieldPath => string.IsNullOrEmpty(Reference?.FieldPath) ? null : Compiler.Utilities.IdentifierHelpers.Parse(Reference.FieldPath, true);
    public string ModuleName => Reference?.ModuleName;
    #endregion

    #region IHmiPathLink
    /// <summary>
    /// Reads the backing field directly and gives the same identifier as SharkVarId.
    /// </summary>
    public IIdentifier FullPath {
      get {
        if (m_Reference == null)
          return null;

        return m_Reference.GetFullNameIdent();
      }
    }
    #endregion

    #region IHmiExportableVariableLink
    public LibraryElement Type => TargetModel?.Type;
    #endregion

    #region IHmiLinkBase
    public override object TargetObject => TargetModel;
    /// <summary>
    /// Resolves through Reference.Element, so it is null whenever there is no reference, and
    /// TargetObject and Type build on it.
    /// </summary>
    public VariableModel TargetModel => Reference?.Element;
    #endregion

    #region Public Properties
    public LibraryElementReference ProgramReference => m_ProgramReference;
    #endregion


    #region public bool IsGlobalVariable
    /// <summary>
    /// Example: new VariableModelLink(reference) leaves the program reference null, so this returns
    /// true.
    /// </summary>
    public bool IsGlobalVariable => m_ProgramReference == null;
    #endregion
  
    #region Reference
    public VariableModelReference Reference
    {
      get => m_Reference;

      // The setter stores the value and notifies through DoPropertyChange, but unlike
      // UpdateInnerReference it does not itself call UpdateSubscription.
      protected set => DoPropertyChange(ref m_Reference, nameof(Reference), value);
    }
    #endregion

    /// <summary>
    /// This explicit implementation exposes the same reference to callers that use the
    /// IHmiDeferredLink interface.
    /// </summary>
    IDeferredReference IHmiDeferredLink.Reference => Reference;

    /// <summary>
    /// Apart from UpdateSubscription, this finalizer is the only place that disposes the
    /// subscription.
    /// </summary>
    ~VariableModelLink() {
      if (m_ReferencePropertyChangedSubscription != null) {
        m_ReferencePropertyChangedSubscription.Dispose();
        m_ReferencePropertyChangedSubscription = null;
      }

      this.m_Reference = null;
    }

    #region Constructor
    public VariableModelLink() {
      HmiLinkRefactorManager.Current.RegisterLink(this);
    }

    public VariableModelLink(VariableModel model, Program program = null) :
      this(model.GetRef(), program.GetRefSafe()) {}

    /// <summary>
    /// Chains to the parameterless constructor first, so the link is registered before its fields
    /// are set and the subscription is created.
    /// </summary>
    public VariableModelLink(VariableModelReference refer, LibraryElementReference programReference = null) : this() {
      m_Reference = refer;
      m_ProgramReference = programReference;
      UpdateSubscription();
    }

    #endregion

    #region ICloneable

    /// <summary>
    /// The copy receives the same reference objects and, through the constructor, registers itself
    /// and gets its own subscription.
    /// </summary>
    public override object Clone() => new VariableModelLink(m_Reference, m_ProgramReference);

    #endregion

    /// <summary>
    /// Must run after every replacement of m_Reference: the old handle is disposed first so a
    /// replaced reference no longer forwards notifications here, and then the handler is attached
    /// to the current reference.
    /// </summary>
    private void UpdateSubscription() {
      if (m_ReferencePropertyChangedSubscription != null) {
        m_ReferencePropertyChangedSubscription.Dispose();
        m_ReferencePropertyChangedSubscription = null;
      }

      RaisePropertyChanged("TargetObject");
      RaisePropertyChanged("TargetModel");
      RaisePropertyChanged("SharkVarId");
      RaisePropertyChanged("FieldPath");
      RaisePropertyChanged("Type");
      RaisePropertyChanged(nameof(PathPreview));

      var reference = Reference;
      if (reference != null) {
        m_ReferencePropertyChangedSubscription = reference.AddPropertyChangedHandler(OnReferencePropertyChanged, string.Empty);
      }
    }

    /// <summary>
    /// Maps each property name of the reference to the properties of this link that depend on it,
    /// and a "Variable" change refreshes every derived value.
    /// </summary>
    private void OnReferencePropertyChanged(VariableModelReference obj, string propertyName) {
      if (propertyName.Equals("FieldPath")) {
        RaisePropertyChanged("FieldPath");
        RaisePropertyChanged(nameof(PathPreview));
      }

      if (propertyName.Equals("VariableFullNameEscaped")) {
        RaisePropertyChanged("SharkVarId");
        RaisePropertyChanged(nameof(PathPreview));
      }

      if (propertyName.Equals("ModuleName")) {
        RaisePropertyChanged("ModuleName");
      }

      if (propertyName.Equals("Variable")) {
        RaisePropertyChanged("TargetObject");
        RaisePropertyChanged("TargetModel");
        RaisePropertyChanged("SharkVarId");
        RaisePropertyChanged("FieldPath");
        RaisePropertyChanged("Type");
        RaisePropertyChanged(nameof(PathPreview));
      }
    }

    /// <summary>
    /// Null references are skipped instead of written, and ReadFrom restores a missing entry as
    /// null through its default argument.
    /// </summary>
    public override void WriteTo(IWriter writer) {
      if (m_Reference != null) {
        writer.WriteObject(SerializationNamespace, "Reference", m_Reference);
      }

      if (m_ProgramReference != null) {
        writer.WriteObject(SerializationNamespace, "ProgramReference", m_ProgramReference);
      }
    }

    /// <summary>
    /// Assigns both fields directly, bypassing the Reference setter, and then relies on
    /// UpdateSubscription to resubscribe and notify.
    /// </summary>
    public override void ReadFrom(IReader reader) {
      m_Reference = reader.ReadObject<VariableModelReference>(SerializationNamespace, "Reference", null);
      m_ProgramReference = reader.ReadObject<LibraryElementReference>(SerializationNamespace, "ProgramReference", null);

      UpdateSubscription();
    }

    /// <summary>
    /// Falls back to the translated "n/a" when no reference is set, and FullPathPreview returns the
    /// same text.
    /// </summary>
    public override string PathPreview => Reference != null ? Reference.GetFullPath() : GT._("n/a");
    public override string FullPathPreview => PathPreview;

    /// <summary>
    /// Replaces the variable reference in place, resubscribes to the new reference and raises
    /// notifications for every property derived from it.
    /// </summary>
    internal void UpdateInnerReference(VariableModelReference newVmRef) {
      m_Reference = newVmRef;
      UpdateSubscription();
      RaisePropertyChanged("TargetObject");
      RaisePropertyChanged("TargetModel");
      RaisePropertyChanged("SharkVarId");
      RaisePropertyChanged("FieldPath");
      RaisePropertyChanged("Type");
      RaisePropertyChanged(nameof(PathPreview));
    }

    /// <summary>
    /// Only stores the value, so no notifications are raised and the subscription is left
    /// unchanged.
    /// </summary>
    internal void UpdateInnerProgramReference(LibraryElementReference newProgramReference) {
      m_ProgramReference = newProgramReference;
    }

    /// <summary>
    /// Combines the two hashes with XOR and uses 0 for a null side, so links holding equal
    /// reference pairs hash alike, as Equals requires.
    /// </summary>
    public override int GetHashCode() {
      return (m_ProgramReference != null ? m_ProgramReference.GetHashCode() : 0) ^ (m_Reference != null ? m_Reference.GetHashCode() : 0);
    }

    /// <summary>
    /// Each pair of references is compared in turn: two nulls match, one null does not, and two
    /// non-null values use Equals. Example: link(refA) against link(refA, progP) fails on the
    /// program pair and returns false.
    /// </summary>
    public override bool Equals(object obj) {
      if (obj is VariableModelLink) {
        var objMl = obj as VariableModelLink;

        if (objMl.m_ProgramReference != null && m_ProgramReference != null) {
          if (!objMl.m_ProgramReference.Equals(m_ProgramReference))
            return false;
        } else if (m_ProgramReference != objMl.m_ProgramReference) {
          return false;
        }

        if (objMl.m_Reference != null && m_Reference != null) {
          if (!objMl.m_Reference.Equals(m_Reference))
            return false;
        } else if (m_Reference != objMl.m_Reference) {
          return false;
        }

        return true;
      }

      return false;
    }


    #region Private

    /// <summary>
    /// WriteTo and ReadFrom both use this namespace for every entry, so they must stay in
    /// agreement.
    /// </summary>
    private const string SerializationNamespace = "http://dev.vendor.example/shark-ide-2";

    /// <summary>
    /// This is the handle returned by AddPropertyChangedHandler, and at most one is held at a time.
    /// </summary>
    private IDisposable m_ReferencePropertyChangedSubscription;
    private VariableModelReference m_Reference;
    private LibraryElementReference m_ProgramReference;

    #endregion
    
  }
}
