/*
 * Extension methods that give library elements, deferred references, variable models and variable
 * model references one set of answers for plain, escaped and module-qualified names, namespaces,
 * module, version, lookup keys, metadata and type mapping. A deferred reference uses its resolved
 * Element when there is one and otherwise falls back to the names stored on the reference. A
 * variable model answers through VariableParentOrSelf and adds its FieldPath only in the path
 * methods. The namespace and version helpers on references parse the escaped full name with
 * ParseName, so each of them depends on GetFullNameEscaped. The rest maps compiler types to VM
 * type uids and ST target types, flattens array indexes, and looks a variable up in a controller's
 * section map.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using static RALROVO.SharkPLC.Compiler.STLib.ElementaryType;
using static RALROVO.SharkPLC.Compiler.Compiler;
using ImageVariable = RALROVO.SharkPLC.ImageParser.VariableSection;
using ImageType = RALROVO.SharkPLC.ImageParser.DataTypeSection;
using ImagePP = RALROVO.SharkPLC.ImageParser.ProgramPartSection;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;
using Metadata = RALROVO.SharkPLC.IDE.Definitions.LibraryModel.Metadata;

namespace RALROVO.Core.Extensions
{
  public static class CodeModelExtensions
  {
    public static string GetDisplayName(this LibraryElement element)
    {
      // Each step is null-conditional, so a null element, a missing ref or module-scoped ref, or
      // absent metadata all give null instead of throwing.
      Metadata metadata = element?.GetRefSafe()?.GetModuleScopedRef()?.GetMetadata();

      return metadata == null ? null : MetadataProperties.DisplayName.Get(metadata);
    }

    /// <summary>
    /// Read-only, non-serialized, transient property keyed by a GUID string; its initializer
    /// formats the element with the "p" format, and GetNamePlain reads it back through element.Get.
    /// </summary>
    static readonly PropertyDefinitionBase<string> m_NamePlain = new SimplePropertyDefinition<string>
    (
      name: "7A7CEA37-FA99-4FF7-9AA6-868FF1F9B879",
      initializer: x => (x as LibraryElement).ToString("p", null),
      isReadonly: true,
      flags: PropertyFlags.IsReadOnly | PropertyFlags.DoNotSerialize | PropertyFlags.IsTransient
    );
    public static string GetNamePlain(this LibraryElement element) => element.Get(m_NamePlain);
    /// <summary>
    /// An unresolved reference has no element to read the property from, so its own ToString text
    /// is used instead.
    /// </summary>
    public static string GetNamePlain(this DeferredReference reference) => reference.Element == null ? reference.ToString() : reference.Element.Get(m_NamePlain);

    /// <summary>
    /// Same pattern as m_NamePlain, but the initializer uses the "fp" format.
    /// </summary>
    static readonly PropertyDefinitionBase<string> m_FullNamePlain = new SimplePropertyDefinition<string>
    (
      name: "B5D4097A-8140-4571-985D-B685A614E2D8",
      initializer: x => (x as LibraryElement).ToString("fp", null),
      isReadonly: true,
      flags: PropertyFlags.IsReadOnly | PropertyFlags.DoNotSerialize | PropertyFlags.IsTransient
    );
    public static string GetFullNamePlain(this LibraryElement element) => element.Get(m_FullNamePlain);
    public static string GetFullNamePlain(this DeferredReference reference) => reference.Element == null ? reference.ToString() : reference.Element.Get(m_FullNamePlain);

    /// <summary>
    /// The namespace is the parent's full plain name, so a depth-0 element has the empty string as
    /// its namespace.
    /// </summary>
    public static string GetNamespacePlain(this LibraryElement element) => element.Depth == 0 ? string.Empty : element.ParentElement.Get(m_FullNamePlain);
    /// <summary>
    /// When unresolved, the parts come from parsing the escaped full name without its last part,
    /// joined with dots.
    /// </summary>
    public static string GetNamespacePlain(this DeferredReference reference) => reference.Element == null ? string.Join(".", reference.GetNamespaceArray()) : reference.Element.GetNamespacePlain();

    /// <summary>
    /// Element references prefer the resolved element's identifier and fall back to the one stored
    /// on the reference; scoped variables and expressions return their own identifiers; any other
    /// kind gets a placeholder identifier built from "unknown reference".
    /// </summary>
    public static IIdentifier GetNameIdentifier(this DeferredReference reference)
    {
      switch (reference)
      {
        case ExternalElementReference erf:
            return erf.Element?.FullNameIdentifier ?? erf.FullNameIdentifier;
        case LibraryElementReference lerf:
            return lerf.Element?.FullNameIdentifier ?? lerf.FullNameIdentifier;
        case ScopedVariableReference serf:
            return serf.NameIdentifier;
        case ExpressionReference eerf:
            return eerf.ExpressionIdentifier;
        default:
            return "unknown reference".AsIdentifier();
      }
    }
    
    /// <summary>
    /// (written from its caller, the manager's rebuild): the variable models under the manager, each
    /// root followed by the models below it, depth first, given one by one as the walk reaches them.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<VariableModel> DescendantsLazy(this RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service.VariableManager manager)
    {
      // Only direct children that are VariableModel act as roots; children of any other type are
      // skipped along with everything below them.
      foreach (var root in manager.Children.OfType<VariableModel>())
        foreach (var model in SelfAndDescendantsLazy(root))
          yield return model;
    }
    private static System.Collections.Generic.IEnumerable<VariableModel> SelfAndDescendantsLazy(VariableModel model)
    {
      // The model is yielded before its children, which gives pre-order. Every nested item is
      // handed up through one iterator per tree level.
      yield return model;
      foreach (var child in model.Children)
        foreach (var descendant in SelfAndDescendantsLazy(child))
          yield return descendant;
    }

    /// <summary>
    /// A field model answers with the full name of its enclosing variable, so the field path is not
    /// part of this identifier.
    /// </summary>
    public static IIdentifier GetFullNameIdent(this VariableModel element)
    {
      return element.VariableParentOrSelf.FullNameIdentifier;
    }
    public static IIdentifier GetFullNameIdent(this VariableModelReference reference)
    {
      // If the reference is unresolved or its element has no variable parent, the stored
      // EnclosingGlobalOrSelfIdentifier is used.
      return reference.Element?.VariableParentOrSelf?.FullNameIdentifier ?? reference.EnclosingGlobalOrSelfIdentifier;

    }
    public static IIdentifier GetFullNameWithModuleIdent(this LibraryElement element)
    {
      // The result is a two-part compound identifier: the library's name identifier, then the
      // element's full name identifier.
      return CasePreservingCompoundIdentifier.Create(new[] { element.Library.NameIdentifier, element.FullNameIdentifier });
    }
    /// <summary>
    /// Resolved element references use the element's library name. Unresolved ones build the same
    /// two-part compound from the stored ModuleName. Scoped variables and expressions get no module
    /// part.
    /// </summary>
    public static IIdentifier GetFullNameWithModuleIdent(this DeferredReference reference)
    {
      switch (reference)
      {
        case ExternalElementReference erf:
            return erf.Element == null
              ? CasePreservingCompoundIdentifier.Create(new IIdentifier[] { CasePreservingIdentifier.Create(erf.ModuleName), erf.FullNameIdentifier })
              : erf.Element.GetFullNameWithModuleIdent();
        case LibraryElementReference lerf:
            return lerf.Element == null
               ? CasePreservingCompoundIdentifier.Create(new IIdentifier[] { CasePreservingIdentifier.Create(lerf.ModuleName), lerf.FullNameIdentifier })
               : lerf.Element.GetFullNameWithModuleIdent();
        case ScopedVariableReference serf:
            return serf.NameIdentifier;
        case ExpressionReference eerf:
            return eerf.ExpressionIdentifier;
        default:
            return "unknown reference".AsIdentifier();
      }
    }
    /// <summary>
    /// The module name is paired with the enclosing variable's full name, so any field path is left
    /// out, as in GetFullNameIdent.
    /// </summary>
    public static IIdentifier GetFullNameWithModuleIdent(this VariableModel element)
    {
      return CasePreservingCompoundIdentifier.Create(new IIdentifier[] { CasePreservingIdentifier.Create(element.ModuleName), element.VariableParentOrSelf.FullNameIdentifier });
    }
    public static IIdentifier GetFullNameWithModuleIdent(this VariableModelReference reference)
    {
      // The resolved path is chosen only when the element has a variable parent. Otherwise the
      // identifier is built from the reference's stored ModuleName and enclosing identifier.
      return reference.Element?.VariableParentOrSelf != null
        ? reference.Element.GetFullNameWithModuleIdent()
        : CasePreservingCompoundIdentifier.Create(new IIdentifier[] { CasePreservingIdentifier.Create(reference.ModuleName), reference.EnclosingGlobalOrSelfIdentifier });
    }


    public static string GetFullNameEscaped(this LibraryElement element)
    {
      return element.FullNameIdentifier.EscapedValue;
    }
    /// <summary>
    /// This text feeds GetNamespaceArray and GetFullNameArray on references through ParseName. For
    /// scoped variables that text is the plain Name, and for expressions it is the raw expression
    /// text.
    /// </summary>
    public static string GetFullNameEscaped(this DeferredReference reference)
    {
      switch (reference)
      {
        case ExternalElementReference erf:
            return erf.Element == null ? erf.FullNameEscaped : erf.Element.FullNameIdentifier.EscapedValue;
        case LibraryElementReference lerf:
            return lerf.Element == null ? lerf.FullNameEscaped : lerf.Element.FullNameIdentifier.EscapedValue;
        case ScopedVariableReference serf:
            return serf.Name;
        case ExpressionReference eerf:
            return eerf.Expression;
        default:
            return "unknown reference";
      }
    }

    /// <summary>
    /// Passes the element's full name parts to SolutionRules.GetFullNameNoVersion.
    /// </summary>
    public static string GetFullNameNoVersion(this LibraryElement element)
    {
      return SolutionRules.GetFullNameNoVersion(element.GetFullNameArray());
    }

    public static string GetFullNameNoVersion(this DeferredReference reference)
    {
      return SolutionRules.GetFullNameNoVersion(reference.GetFullNameArray());
    }

    public static string GetNamespaceNoVersion(this LibraryElement element)
    {
      string[] nsArray = element.GetNamespaceArray();

      // An empty namespace returns the empty string before SolutionRules is called.
      if (nsArray.Length == 0)
      {
        return string.Empty;
      }

      return SolutionRules.GetNamespaceNoVersion(nsArray);
    }

    /// <summary>
    /// Same as the element overload, but the parts are parsed from the reference's escaped full
    /// name.
    /// </summary>
    public static string GetNamespaceNoVersion(this DeferredReference reference)
    {
      string[] nsArray = reference.GetNamespaceArray();

      if (nsArray.Length == 0)
      {
        return string.Empty;
      }

      return SolutionRules.GetNamespaceNoVersion(nsArray);
    }

    public static string GetNamespaceNoVersion(this VariableModel element)
    {
      // Goes through VariableParentOrSelf, so a field answers with its enclosing variable's
      // namespace.
      return element.VariableParentOrSelf.GetNamespaceNoVersion();
    }

    public static string GetNamespaceNoVersion(this VariableModelReference reference)
    {
      // A null reference gives null.
      if (reference == null)
      {
        return null;
      }

      // Without a resolved variable parent, the escaped value of EnclosingGlobalOrSelfIdentifier
      // is returned whole. The cast reaches EscapedValue through the IIdentifier interface.
      return reference.Element?.VariableParentOrSelf != null 
        ? reference.Element.GetNamespaceNoVersion() 
        : ((IIdentifier)reference.EnclosingGlobalOrSelfIdentifier).EscapedValue;
    }

    /// <summary>
    /// Each part is wrapped in '$' and the parts are joined with dots, so the parts A and B give
    /// "$A$.$B$"; an empty namespace gives the empty string.
    /// </summary>
    public static string GetNamespaceEscaped(this LibraryElement reference)
    {
      string[] nsArray = reference.GetNamespaceArray();

      if (nsArray.Length == 0)
      {
        return string.Empty;
      }

      return $"${string.Join("$.$", nsArray)}$";
    }

    /// <summary>
    /// Same format as the element overload, using parts parsed from the reference's escaped full
    /// name.
    /// </summary>
    public static string GetNamespaceEscaped(this DeferredReference reference)
    {
      string[] nsArray = reference.GetNamespaceArray();

      if (nsArray.Length == 0)
      {
        return string.Empty;
      }

      return $"${string.Join("$.$", nsArray)}$";
    }

    public static string GetNamespaceEscaped(this VariableModel element)
    {
      LibraryElement varRef = element.VariableParentOrSelf;

      // A missing variable parent gives null rather than the empty string used for top-level
      // elements.
      return varRef == null ? null : varRef.GetNamespaceEscaped();
    }

    public static string GetNamespaceEscaped(this VariableModelReference reference)
    {
      // Same fallback as GetNamespaceNoVersion: without a resolved parent, the escaped enclosing
      // identifier is returned unchanged.
      return reference.Element?.VariableParentOrSelf != null
        ? reference.Element.GetNamespaceEscaped()
        : ((IIdentifier)reference.EnclosingGlobalOrSelfIdentifier).EscapedValue;
    }

    public static string GetFullPath(this VariableModelReference reference)
    {
      if (reference == null)
      {
        return null;
      }

      // When unresolved, FieldPath is appended to the enclosing identifier's Value. A null
      // identifier contributes nothing, so only the field path is left.
      return reference.Element?.VariableParentOrSelf != null
        ? reference.Element.FullPath
        : ((IIdentifier)reference.EnclosingGlobalOrSelfIdentifier)?.Value + reference.FieldPath;
    }

    public static IIdentifier GetFullPathIdent(this VariableModel element)
    {
      // FieldPath is appended straight after the escaped parent name, with no separator added, and
      // the combined text is parsed back into one identifier.
      if (element.FieldPath != "")
      {
        return IdentifierHelpers.Parse(element.VariableParentOrSelf.FullNameIdentifier.EscapedValue + element.FieldPath);
      }
      else
      {
        return element.GetFullNameIdent();
      }
    }

    public static IIdentifier GetFullPathIdent(this VariableModelReference reference)
    {
      VariableModel refElem = reference.Element;

      // A resolved element with a variable parent builds its own path. Otherwise the reference's
      // escaped full name and FieldPath are joined and parsed.
      if (reference.FieldPath != "")
      {
        return 
          refElem?.VariableParentOrSelf != null ? refElem.GetFullPathIdent() :
          IdentifierHelpers.Parse(reference.GetFullNameIdent().EscapedValue + reference.FieldPath);
      }
      else
      {
        return reference.GetFullNameIdent();
      }
    }

    /// <summary>
    /// A dot is put after the module name, but FieldPath follows the escaped variable name
    /// directly.
    /// </summary>
    public static IIdentifier GetFullPathWithModuleIdent(this VariableModel element)
    {
      if (element.FieldPath != "")
      {
        return IdentifierHelpers.Parse($"{element.ModuleName}.{element.VariableParentOrSelf.FullNameIdentifier.EscapedValue}{element.FieldPath}");
      }
      else
      {
        return element.GetFullNameWithModuleIdent();
      }
    }

    public static IIdentifier GetFullPathWithModuleIdent(this VariableModelReference reference)
    {
      VariableModel refElem = reference.Element;
      
      // Mirrors the VariableModel overload. It uses the stored ModuleName and enclosing identifier
      // when the reference has no resolved variable parent.
      if (reference.FieldPath != "")
      {
        return 
          refElem?.VariableParentOrSelf != null ? refElem.GetFullPathWithModuleIdent() :
          IdentifierHelpers.Parse($"{reference.ModuleName}.{reference.GetFullNameIdent().EscapedValue}{reference.FieldPath}");
      }
      else
      {
        return reference.GetFullNameWithModuleIdent();
      }
    }
   
    /// <summary>
    /// Passes the parsed namespace parts to SimplifyNameParts.
    /// </summary>
    public static string[] GetNamespaceSimplifiedArray(this DeferredReference reference)
    {
      return SimplifyNameParts(reference.GetNamespaceArray());
    }

    /// <summary>
    /// Uses the parent's full name parts directly, whereas the reference overload parses them from
    /// text.
    /// </summary>
    public static string[] GetNamespaceArray(this LibraryElement reference)
    {
      // A top-level element without a parent has an empty namespace.
      return reference.Depth == 0 ? Array.Empty<string>() : reference.ParentElement.FullNameIdentifier.Value;
    }

    public static string[] GetNamespaceArray(this DeferredReference reference)
    {
      // Every parsed part except the last is kept. A name that parses into three parts yields the
      // first two, and one part yields an empty array. If ParseName returned an empty array,
      // Take(-1) would also yield an empty array.
      var parts = ParseName(reference.GetFullNameEscaped());
      return parts.Take(parts.Length - 1).ToArray();
    }

    public static string[] GetFullNameArray(this LibraryElement reference)
    {
      return reference.FullNameIdentifier.Value;
    }

    public static string[] GetFullNameArray(this DeferredReference reference)
    {
      return ParseName(reference.GetFullNameEscaped());
    }

    /// <summary>
    /// For an element, the module is the name of its library.
    /// </summary>
    public static string GetModuleName(this LibraryElement element)
    {
      return element.Library.Name;
    }

    public static string GetModuleName(this DeferredReference reference)
    {
      // Scoped variables and expressions have no module and give null. Unrecognised reference
      // kinds give the text "unknown module" rather than null.
      switch (reference)
      {
        case ExternalElementReference erf:
            return erf.ModuleName;
        case ScopedVariableReference serf:
          return null;
        case LibraryElementReference lerf:
            return lerf.ModuleName;
        case ExpressionReference eerf:
          return null;
        default:
          return "unknown module";
      }
    }

    /// <summary>
    /// The version is taken from the namespace parts only, not from the element's own name part.
    /// </summary>
    public static CodeVersion GetVersion(this LibraryElement reference)
    {
      return SolutionRules.GetVersion(reference.GetNamespaceArray());
    }

    public static CodeVersion GetVersion(this DeferredReference reference)
    {
      return SolutionRules.GetVersion(reference.GetNamespaceArray());
    }

    /// <summary>
    /// These overloads let compiler variables and types, library elements, variable models and
    /// image-parser sections all produce the same SectionMapKey type through SectionMapKey.Create.
    /// </summary>
    public static SectionMapKey GetSectionMapKey(this Variable variable) => SectionMapKey.Create(variable);
    public static SectionMapKey GetSectionMapKey(this Type type) => SectionMapKey.Create(type);
    public static SectionMapKey GetSectionMapKey(this LibraryElement elem) => SectionMapKey.Create(elem);
    public static SectionMapKey GetSectionMapKey(this VariableModel variable) => SectionMapKey.Create(variable);
    public static SectionMapKey GetSectionMapKey(this ImageVariable variable) => SectionMapKey.Create(variable);
    public static SectionMapKey GetSectionMapKey(this ImageType type) => SectionMapKey.Create(type);
    public static SectionMapKey GetSectionMapKey(this ImagePP pp) => SectionMapKey.Create(pp);

    public static IdMapKey GetIdKey(this LibraryElement variable) => IdMapKey.Create(variable);
    public static IdMapKey GetIdKey(this LibraryElement variable, out string nameWithoutHash)
    {
      // The library name is joined directly to the escaped canonical full name with no separator.
      // The returned key comes from IdMapKey.Create and not from this string.
      nameWithoutHash = variable.Library.Name + ((IIdentifier)variable.FullNameIdentifier.CanonicalForm).EscapedValue;
      return IdMapKey.Create(variable);
    }
    public static IdMapKey GetIdKey(this VariableModel variable) => IdMapKey.Create(variable);
    public static IdMapKey GetIdKey(this ImageVariable variable) => IdMapKey.Create(variable);

    /// <summary>
    /// Null metadata gives a null image.
    /// </summary>
    public static BitmapSource GetImage(this DeferredReference reference)
    {
      Metadata metadata = reference.GetModuleScopedRef().GetMetadata();

      return metadata == null ? null : MetadataProperties.Image.Get(metadata);
    }
    /// <summary>
    /// Casting to the nullable type lets the conditional return null when metadata is missing,
    /// instead of a default status.
    /// </summary>
    public static LibraryElementStatus? GetStatus(this DeferredReference reference)
    {
      Metadata metadata = reference.GetModuleScopedRef().GetMetadata();

      return metadata == null ? null : (LibraryElementStatus?)MetadataProperties.Status.Get(metadata); 
    }
    public static string GetStatusInfo(this DeferredReference reference)
    {
      Metadata metadata = reference.GetModuleScopedRef().GetMetadata();

      return metadata == null ? null : MetadataProperties.StatusInfo.Get(metadata);
    }

    /// <summary>
    /// True only for a Variable whose VarKind is ExternalKind.
    /// </summary>
    public static bool IsGlobVar(this LibraryElement element) => element is Variable && (element as Variable).VarKind == Variable.Kind.ExternalKind;

    // Returns the outermost element of the chain of non-namespace parents, starting with the element itself; null for a null element or a namespace.
    public static LibraryElement GetFurthestNonNamespaceParent(this LibraryElement element)
    {
      if (element == null || element is Namespace)
      {
        return null;
      }
      else
      {
        return element.ParentElement.GetFurthestNonNamespaceParent() ?? element;
      }
    }

    public static int GetLinearizedIndex(this ArrayType arrayType, int[] indexes)
    {
      // Wraps the array as a span so both overloads share the same loop.
      return GetLinearizedIndex(arrayType, indexes.AsSpan());
    }

    /// <summary>
    /// Computes a row-major offset with a running product, Horner style. For dimensions 1..3 and
    /// 0..4 with indexes (2,3), the first step gives 0*3+(2-1)=1 and the second gives 1*5+(3-0)=8.
    /// The first dimension's size only multiplies zero. Each index is used as given; only the
    /// number of indexes is checked.
    /// </summary>
    public static int GetLinearizedIndex(this ArrayType arrayType, System.ReadOnlySpan<int> indexes)
    {
      int ret = 0;
      // iidx advances in step with i, so it always equals the current dimension number.
      int iidx = 0;

      // The exception text reports the type's dimension count as T and the index count as I.
      if (indexes.Length != arrayType.Dimensions.Length)
      {
        throw new ArgumentException($"Element number mismatch - T: {arrayType.Dimensions.Length}, I: {indexes.Length}");
      }

      for (int i = 0; i < arrayType.Dimensions.Length; i++)
      {
        ret *= arrayType.Dimensions[i].HighIndex - arrayType.Dimensions[i].LowIndex + 1;
        ret += indexes[iidx++] - arrayType.Dimensions[i].LowIndex;
      }

      return ret;
    }

    public static ElementaryType TryToGetElementaryType(this LibraryElement type, bool includeEnumAsElementary)
    {
      // The argument is cast with 'as', so a LibraryElement that is not a Type reaches
      // GetTypeBaseType as null. Only the resolved base type is tested below.
      type = BackendHelpers.GetTypeBaseType(type as Type);

      if (type is ElementaryType elemType)
      {
        return elemType;
      }
      else if (type is EnumeratedType && includeEnumAsElementary)
      {
        // With includeEnumAsElementary set, an enumerated base type is reported as the Udint
        // elementary type, so enums map like UDINT in both mapping methods below.
        return Udint;
      }
      return null;
    }

    /// <summary>
    /// Several kinds share one uid by size and sign. Bool and Byte map like Usint, Word like Uint,
    /// Dword like Udint, Lword like Ulint, and Time, Date, Tod and Dt like Lint. An enum, when
    /// included, maps to UdintTypeUid.
    /// </summary>
    public static BuiltInTypeVmUids GetBuiltinTypeVmUid(this LibraryElement element, bool includeEnumAsElementary)
    {
      var elementaryType = element.TryToGetElementaryType(includeEnumAsElementary);

      if (elementaryType != null)
      {
        switch (elementaryType.Type)
        {
          case ElementaryType.Kind.Usint:
          case ElementaryType.Kind.Bool:
          case ElementaryType.Kind.Byte:
              return BuiltInTypeVmUids.UsintTypeUid;
          case ElementaryType.Kind.Sint:
              return BuiltInTypeVmUids.SintTypeUid;
          case ElementaryType.Kind.Uint:
          case ElementaryType.Kind.Word:
              return BuiltInTypeVmUids.UintTypeUid;
          case ElementaryType.Kind.Int:
              return BuiltInTypeVmUids.IntTypeUid;
          case ElementaryType.Kind.Udint:
          case ElementaryType.Kind.Dword:
              return BuiltInTypeVmUids.UdintTypeUid;
          case ElementaryType.Kind.Dint:
              return BuiltInTypeVmUids.DintTypeUid;
          case ElementaryType.Kind.Ulint:
          case ElementaryType.Kind.Lword:
              return BuiltInTypeVmUids.UlintTypeUid;
          case ElementaryType.Kind.Lint:
          case ElementaryType.Kind.Time:
          case ElementaryType.Kind.Date:
          case ElementaryType.Kind.Tod:
          case ElementaryType.Kind.Dt:
              return BuiltInTypeVmUids.LintTypeUid;
          case ElementaryType.Kind.Real:
              return BuiltInTypeVmUids.RealTypeUid;
          case ElementaryType.Kind.Lreal:
              return BuiltInTypeVmUids.LrealTypeUid;
          default:
              break;
        }
      }

      // Reached when there is no elementary type, such as a string or struct, or when the kind is
      // not listed above.
      throw new ArgumentException("Not a direct built in type.");
    }

    /// <summary>
    /// Each listed elementary kind maps to the ST target type of the same name. An unlisted
    /// elementary kind returns NotAvailable at once, without reaching the string check.
    /// </summary>
    public static StTargetType GetStTargetType(this LibraryElement element, bool includeEnumAsElementary)
    {
      ElementaryType elementaryType = element.TryToGetElementaryType(includeEnumAsElementary);

      if (elementaryType != null)
      {
        switch (elementaryType.Type)
        {
          case ElementaryType.Kind.Bool:
            return StTargetType.Bool;
          case ElementaryType.Kind.Byte:
            return StTargetType.Byte;
          case ElementaryType.Kind.Date:
            return StTargetType.Date;
          case ElementaryType.Kind.Dint:
            return StTargetType.Dint;
          case ElementaryType.Kind.Dt:
            return StTargetType.DT;
          case ElementaryType.Kind.Dword:
            return StTargetType.Dword;
          case ElementaryType.Kind.Int:
            return StTargetType.Int;
          case ElementaryType.Kind.Lint:
            return StTargetType.Lint;
          case ElementaryType.Kind.Lreal:
            return StTargetType.Lreal;
          case ElementaryType.Kind.Lword:
            return StTargetType.Lword;
          case ElementaryType.Kind.Real:
            return StTargetType.Real;
          case ElementaryType.Kind.Sint:
            return StTargetType.Sint;
          case ElementaryType.Kind.Time:
            return StTargetType.Time;
          case ElementaryType.Kind.Tod:
            return StTargetType.Tod;
          case ElementaryType.Kind.Udint:
            return StTargetType.Udint;
          case ElementaryType.Kind.Uint:
            return StTargetType.Uint;
          case ElementaryType.Kind.Ulint:
            return StTargetType.Ulint;
          case ElementaryType.Kind.Usint:
            return StTargetType.Usint;
          case ElementaryType.Kind.Word:
            return StTargetType.Word;
          default:
            return StTargetType.NotAvailable;
        }
      }

      // The string check is made on the element passed in, not on the base type found by
      // TryToGetElementaryType.
      switch (element)
      {
        case StringType _:
          return StTargetType.String;
        default:
          break;
      }

      return StTargetType.NotAvailable;
    }

    /// <summary>
    /// The return value tells whether the check could be made at all, and exists carries its
    /// answer. A null controller, a null element or a missing section map return false with exists
    /// left false.
    /// </summary>
    public static bool TryCheckIfExistsOnController(
      this VariableModel element, RALROVO.ApplicationModel.Infrastructure.Document.Item controller, out bool exists)
    {
      exists = false;

      if (controller == null || element == null)
      {
        return false;
      }

      var sectionMap = CompilationProperties.SectionMapProperty.Get(controller);

      if (sectionMap == null)
      {
        return false;
      }

      // Only the boolean result of GetOffsetAndLength is kept; its three out values are discarded.
      exists = element.GetOffsetAndLength(sectionMap, out bool _, out uint _, out uint __);

      return true;
    }
  }
}
