/*
 * Decides which ST types get alarm-style editing in the property grid, and builds the grid pieces
 * for them. AlarmTypeDescriptor keeps an array of AlarmTypeItem entries, each holding one fully
 * qualified type identifier, and Match checks a type's full name against that array. The
 * string-based CreateValueProperty forwards the caller's getter and setter through a
 * TemporaryPropertyDefinition, while the Value-based overload yields null. The rules methods build
 * a string view with an editable wrapper, the ST variant adds a reset wrapper, and the dialog
 * variants reuse both.
 */
using System;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules;
using RALROVO.SharkPLC.Compiler.Backend;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules
{
  /// <summary>
  /// Wraps one known type identifier; the setter is internal, so only code in this assembly can
  /// change an entry after construction.
  /// </summary>
  public class AlarmTypeItem
  {
    public IIdentifier TypeName { get; internal set; }

    public AlarmTypeItem(IIdentifier typeName)
    {
      this.TypeName = typeName;
    }
  }

  public class AlarmTypeDescriptor : ITypePropertyGridDescriptor
  {
    /// <summary>
    /// Namespace prefixes for the known names; combined with a short name they form identifiers
    /// such as lib.core.v1_0.bd50_alarm_memory.
    /// </summary>
    private static readonly IIdentifier m_NamespaceV10 = CanonicalCompoundIdentifier.Create(new string[3] { "lib", "core", "v1_0" });
    private static readonly IIdentifier m_NamespaceV11 = CanonicalCompoundIdentifier.Create(new string[3] { "lib", "core", "v1_1" });
    /// <summary>
    /// Protected so derived descriptors can read it; it may be null or empty when passed to the
    /// second constructor, which FindAlarmItemForIdentifier tolerates.
    /// </summary>
    protected AlarmTypeItem[] m_KnownTypes;

    /// <summary>
    /// Runtime only, whereas the scheduler descriptors also report Dialog.
    /// </summary>
    public TargetEditor TargetEditors
    {
      get
      {
        return TargetEditor.Runtime;
      }
    }

    /// <summary>
    /// Four names under v1_0 and two under v1_1; bd56_singlealarmmemorydelay and
    /// bd57_alarmmemoryext appear under both versions as separate entries, so each version matches
    /// on its own.
    /// </summary>
    public AlarmTypeDescriptor()
    : this(new AlarmTypeItem[6] { new AlarmTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV10, (IIdentifier) CanonicalIdentifier.Create("bd49_singlealarmmemory"))), new AlarmTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV10, (IIdentifier) CanonicalIdentifier.Create("bd50_alarm_memory"))), new AlarmTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV10, (IIdentifier) CanonicalIdentifier.Create("bd56_singlealarmmemorydelay"))), new AlarmTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV10, (IIdentifier) CanonicalIdentifier.Create("bd57_alarmmemoryext"))), new AlarmTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV11, (IIdentifier) CanonicalIdentifier.Create("bd56_singlealarmmemorydelay"))), new AlarmTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV11, (IIdentifier) CanonicalIdentifier.Create("bd57_alarmmemoryext"))) })
    {
    }

    /// <summary>
    /// The array is stored as given, not copied, so later changes to it by the caller change what
    /// Match accepts.
    /// </summary>
    public AlarmTypeDescriptor(AlarmTypeItem[] knownTypes)
    {
      this.m_KnownTypes = knownTypes;
    }

    /// <summary>
    /// Linear scan that returns the first entry whose TypeName equals the identifier, so a
    /// duplicate entry never wins; for example lib.core.v1_1.bd57_alarmmemoryext stops at the sixth
    /// default entry. Returns null when nothing matches or the list is null or empty.
    /// </summary>
    protected AlarmTypeItem FindAlarmItemForIdentifier(IIdentifier identifier)
    {
      if (this.m_KnownTypes == null || this.m_KnownTypes.Length == 0)
        return (AlarmTypeItem) null;
      for (int index = 0; index < this.m_KnownTypes.Length; ++index)
      {
        if (this.m_KnownTypes[index].TypeName.Equals(identifier))
          return this.m_KnownTypes[index];
      }
      return (AlarmTypeItem) null;
    }

    /// <summary>
    /// Matching uses only the full name, and basetype is dereferenced, so it must not be null.
    /// </summary>
    public bool Match(Type basetype)
    {
      return this.FindAlarmItemForIdentifier(basetype.FullNameIdentifier) != null;
    }

    /// <summary>
    /// The Value-based path is not supported here and yields no property.
    /// </summary>
    public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, Type type, Func<Ttarget, Value> getter, Action<Ttarget, object, Func<object, Value, Value>> setter) where Ttarget : class
    {
      return null;
    }

    public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, Type type, Func<Ttarget, string> getter, Action<Ttarget, string> setter) where Ttarget : class
    {
      // The lambdas pass values straight through; the last argument is a library reference built
      // from the base type that BackendHelpers.GetTypeBaseType returns for the given type.
      return (PropertyDefinitionBase) new TemporaryPropertyDefinition<string, Ttarget>(propname, (Func<Ttarget, string>) (x =>
      {
          return getter(x);
      }), (Action<Ttarget, string>) ((x, value) =>
        {
            setter(x, value);
        }), (object) LibraryElementReference.Create((LibraryElement) BackendHelpers.GetTypeBaseType(type)));
    }

    public SimplePropertyGridRules CreateRules(Type type, PropertyDefinitionBase p)
    {
      // The inner view gets null source and definition, and the editable wrapper gets null
      // delegates; the type and p arguments are ignored.
      return (SimplePropertyGridRules) new SimplePropertyGridRules<string>()
      {
        View = (SimplePropertyView<string>) new EditablePropertyViewWrapper<string>((SimplePropertyView<string>) new SimplePropertyView<string>((object) null, (PropertyDefinitionBase) null), (Func<string, string>) null, (Func<string, Action, IDisposable>) null)
      };
    }

    public SimplePropertyGridRules CreateStRules(Type type, PropertyDefinitionBase p)
    {
      return (SimplePropertyGridRules) new SimplePropertyGridRules<string>()
      {
        // Same chain as CreateRules with a ResetPropertyViewWrapper as the outermost layer.
        View = (SimplePropertyView<string>) new ResetPropertyViewWrapper<string>((SimplePropertyView<string>) new EditablePropertyViewWrapper<string>((SimplePropertyView<string>) new SimplePropertyView<string>((object) null, (PropertyDefinitionBase) null), (Func<string, string>) null, (Func<string, Action, IDisposable>) null))
      };
    }

    /// <summary>
    /// Dialogs get exactly the runtime rules, and CreateDialogStRules below likewise reuses
    /// CreateStRules.
    /// </summary>
    public SimplePropertyGridRules CreateDialogRules(Type type, PropertyDefinitionBase p)
    {
      return this.CreateRules(type, p);
    }

    public SimplePropertyGridRules CreateDialogStRules(Type type, PropertyDefinitionBase p)
    {
      return this.CreateStRules(type, p);
    }
  }
}
