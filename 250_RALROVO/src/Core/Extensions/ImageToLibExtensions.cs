/*
 * Wraps name and classification lookups on parsed image sections as extension methods, mostly by
 * delegating to NameHelper and building case-preserving identifiers from the resulting strings. It
 * also drops a variable's initial value when that value equals the default the resolver gives for
 * its type.
 */
using RALROVO.SharkPLC.ImageParser;
using System;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser.Utilities;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.Core.Extensions
{
    public static partial class ImageToLibExtensions
    {
        /// <summary>
        /// Builds the compound identifier from the array form of the full name rather than from the
        /// joined string.
        /// </summary>
        public static CasePreservingCompoundIdentifier GetFullNameIdentifier(this ProgramPartSection section) =>
            CasePreservingCompoundIdentifier.Create(section.StFullNameArray(), false);
        public static CasePreservingIdentifier GetNameIdentifier(this ProgramPartSection section) =>
            CasePreservingIdentifier.Create(section.StName());
        public static CasePreservingIdentifier GetNameIdentifier(this FieldDescriptor section) =>
            CasePreservingIdentifier.Create(section.StName());
        public static CasePreservingIdentifier GetNameIdentifier(this MethodDescriptor section) =>
            CasePreservingIdentifier.Create(section.StName());
        public static CasePreservingIdentifier GetNameIdentifier(this ParameterDescriptor section) =>
            CasePreservingIdentifier.Create(section.StName());
        public static CasePreservingIdentifier GetNameIdentifier(this EnumSection.ValueName section) =>
            CasePreservingIdentifier.Create(section.StName());

        public static string StFullName(this ProgramPartSection section) => NameHelper.GetStFullName(section);
        public static string StFullNameEscaped(this ProgramPartSection section) => NameHelper.GetStFullNameEscaped(section);
        public static string[] StFullNameArray(this ProgramPartSection section) => NameHelper.GetStFullNameArray(section);
        public static string StName(this ProgramPartSection section) => NameHelper.GetStName(section);
        public static string StName(this FieldDescriptor section) => NameHelper.GetStName(section);
        public static string StName(this MethodDescriptor section) => NameHelper.GetStName(section);
        public static string StName(this ParameterDescriptor section) => NameHelper.GetStName(section);
        public static string StName(this EnumSection.ValueName section) => NameHelper.GetStName(section);

        /// <summary>
        /// Compares the module name with the exact string base, so case matters here.
        /// </summary>
        public static bool IsInBaselib(this ProgramPartSection section) => NameHelper.GetModuleName(section) == "base";
        /// <summary>
        /// A field named vmt counts as internal even when NameHelper does not mark it.
        /// </summary>
        public static bool IsInternal(this FieldDescriptor field) => NameHelper.IsInternal(field) || field.Name == "vmt"; //vmt can occur in base fbs

        public static bool IsInternal(this MethodDescriptor method) => NameHelper.IsInternal(method);

        public static bool IsInternal(this ParameterDescriptor par) => NameHelper.IsInternal(par);

        /// <summary>
        /// Besides NameHelper's rule, a section with no module name, or one named vmt, __vmt_t or
        /// this, is treated as internal; these name checks are case-sensitive.
        /// </summary>
        public static bool IsInternal(this ProgramPartSection section) => NameHelper.IsInternal(section) ||
                                                                         NameHelper.GetModuleName(section) == null || // refers to global variables special module
                                                                         section.Name == "vmt" ||
                                                                         section.Name == "__vmt_t" ||
                                                                         section.Name == "this";

        /// <summary>Returns true if the section is internal and unnamed.</summary>
        public static bool IsUnnamed(this ProgramPartSection section) => NameHelper.IsUnnamed(section);

        /// <summary>
        /// A namespace with no parent section is taken as a module.
        /// </summary>
        public static bool IsModule(this NamespaceSection section) => section.ParentSection == null;

        /// <summary>
        /// Mutates and returns the same variable, so calls can be chained.
        /// </summary>
        public static Variable OptimizeInitVal(this Variable variable, SharkPLC.Compiler.STLib.InitialValueResolver resolver)
        {
            // Structural rather than reference equality is used, so an initial value rebuilt with
            // the same content as the type's default is also removed; a null initial value is left
            // alone.
            if (variable.InitialValue != null && LibraryElementStructuralEqualityComparer.Instance.Equals(variable.InitialValue, resolver.GetInitialValue(variable.Type)))
                variable.InitialValue = null;
            return variable;
        }

    }
}
