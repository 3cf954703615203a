using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;

namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
    /// <summary>
    /// The properties of a code unit (a "codeunit" item: one ST or FBD document declaring a program,
    /// function or function block), written from their callers: the namespace, version, kind and
    /// language are stored; the declaration's full name, the reference to the declared element, the
    /// path name and the lock are derived from them.
    /// </summary>
    public static class CodeUnitProperties
    {
        [ItemDefinition, Definition(FragmentDefinitions.CODEUNIT)]
        public static readonly SimplePropertyDefinition<string> CodeUnitNamespaceProperty =
            PropertyDefinitions.DefineSimple<string>(nameof(CodeUnitProperties) + ".Namespace", string.Empty, flags: PropertyFlags.Normal);

        [ItemDefinition, Definition(FragmentDefinitions.CODEUNIT)]
        public static readonly SimplePropertyDefinition<CodeVersion> VersionProperty =
            PropertyDefinitions.DefineSimple<CodeVersion>(nameof(CodeUnitProperties) + ".Version", CodeVersion.None, flags: PropertyFlags.Normal);

        [ItemDefinition, Definition(FragmentDefinitions.CODEUNIT)]
        public static readonly SimplePropertyDefinition<CodeUnitKind> CodeUnitKindProperty =
            PropertyDefinitions.DefineSimple<CodeUnitKind>(nameof(CodeUnitProperties) + ".CodeUnitKind", CodeUnitKind.Mixed, flags: PropertyFlags.Normal);

        /// <summary>The name of the document language ("st", "fbd"); documents and views override it to read their code unit's.</summary>
        [ItemDefinition, Definition(FragmentDefinitions.CODEUNIT)]
        public static readonly SimplePropertyDefinition<string> CodeUnitLanguageTypeProperty =
            PropertyDefinitions.DefineSimple<string>(nameof(CodeUnitProperties) + ".CodeUnitLanguageType", null, flags: PropertyFlags.Normal);

        /// <summary>The declaration's full name as the compiler writes it: namespace, version (libraries), name.</summary>
        [ItemDefinition, Definition(FragmentDefinitions.CODEUNIT)]
        public static readonly GetPropertyDefinition<string> DeclarationFullNameEscapedProperty =
            PropertyDefinitions.DefineGet<string>(nameof(CodeUnitProperties) + ".DeclarationFullNameEscaped",
                x => ProjectModelRules.DetermineCodeUnitDeclarationFullName((Item)x), PropertyFlags.Internal);

        /// <summary>The declaration's full name, canonical (the form uniqueness is checked in).</summary>
        [ItemDefinition, Definition(FragmentDefinitions.CODEUNIT)]
        public static readonly GetPropertyDefinition<CanonicalCompoundIdentifier> DeclarationFullNameProperty =
            PropertyDefinitions.DefineGet<CanonicalCompoundIdentifier>(nameof(CodeUnitProperties) + ".DeclarationFullName",
                x => CanonicalCompoundIdentifier.Create(Compiler.Compiler.ParseName(DeclarationFullNameEscapedProperty.Get(x)), false), PropertyFlags.Internal);

        /// <summary>The element the code unit declares, in its project's module.</summary>
        [ItemDefinition, Definition(FragmentDefinitions.CODEUNIT)]
        public static readonly GetPropertyDefinition<LibraryElementReference> DeclarationReference =
            PropertyDefinitions.DefineGet<LibraryElementReference>(nameof(CodeUnitProperties) + ".DeclarationReference",
                x => LibraryElementReference.Create(DeclarationFullNameEscapedProperty.Get(x), CompilationProperties.ModuleNameProperty.Get(x) ?? string.Empty), PropertyFlags.Internal);

        /// <summary>The code unit's names from its project down, '/'-separated.</summary>
        [ItemDefinition, Definition(FragmentDefinitions.CODEUNIT)]
        public static readonly GetPropertyDefinition<string> FullnameProperty =
            PropertyDefinitions.DefineGet<string>(nameof(CodeUnitProperties) + ".Fullname", x =>
            {
                var item = (Item)x;
                var result = item.GetName();
                for (var parent = item.Parent as Item; parent != null && !parent.IsItem("solution"); parent = parent.Parent as Item)
                {
                    result = parent.GetName() + "/" + result;
                    if (parent.IsItem("project"))
                        break;
                }
                return result;
            }, PropertyFlags.Internal);

        /// <summary>The object a code unit's document and its editors lock on (one per code unit).</summary>
        [ItemDefinition, Definition(FragmentDefinitions.CODEUNIT)]
        public static readonly SimplePropertyDefinition<LockingObject> LockingObjectProperty =
            PropertyDefinitions.DefineSimple<LockingObject>(nameof(CodeUnitProperties) + ".LockingObject", null, x => new LockingObject(), PropertyFlags.Internal);
    }
}
