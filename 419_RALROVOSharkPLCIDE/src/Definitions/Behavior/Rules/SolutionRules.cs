using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.ImageParser;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules
{
    /// <summary>
    /// The solution's shared rules, written from their callers in the solution module: when a command
    /// may run, names that don't collide, uniqueness of a property among items, name and path
    /// validation (the dialogs' validators: a success flag and the message shown on failure), the
    /// file names items are saved under, copy/paste/delete of solution items, and the versioned
    /// namespaces of library declarations ("lib.v1_0.name").
    /// </summary>
    public static partial class SolutionRules
    {
        /// <summary>The suffix a repeated name gets ("name_1", "name_2"…).</summary>
        public const string DuplicitFormat = "_{0}";

        /// <summary>Characters that may not stand in a name taken over into the solution tree.</summary>
        public static readonly Regex InvalidCharacters = new Regex("[^A-Za-z0-9_]", RegexOptions.Compiled);

        private static readonly Regex m_StName = new Regex("^[A-Za-z_][A-Za-z0-9_]*$", RegexOptions.Compiled);

        #region Command predicates

        /// <summary>Global commands run when no other command runs, in the default editing mode.</summary>
        public static bool GlobalCommandCanExecutePredicate(object parameter)
        {
            return !CommandExtensions.IsActiveAnyCommand(GlobalContext.CommandManager)
                   && ModeManagerExtensions.IsCurrent(EditingModes.Default);
        }

        /// <summary>As <see cref="GlobalCommandCanExecutePredicate"/>, with a solution open.</summary>
        public static bool GlobalSolutionCommandCanExecutePredicate(object parameter = null)
        {
            return GlobalCommandCanExecutePredicate(parameter) && IsSolutionOpen();
        }

        /// <summary>A solution command that may also run in the debug and deploy modes.</summary>
        public static bool GlobalSolutionCommandCanExecuteAnyModePredicate(object parameter)
        {
            return !CommandExtensions.IsActiveAnyCommand(GlobalContext.CommandManager) && IsSolutionOpen();
        }

        /// <summary>An item command runs on an item of the tree, as a global command does.</summary>
        public static bool ItemCommandCanExecutePredicate(Item item, object parameter)
        {
            return item != null && GlobalCommandCanExecutePredicate(parameter);
        }

        private static bool IsSolutionOpen()
        {
            return GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<Item>().WhereIsItem("solution").Any();
        }

        #endregion

        #region Names

        /// <summary>
        /// The desired name when none of the names has it (compared ignoring case), else the first
        /// of "desired_0", "desired_1"… that is free.
        /// </summary>
        public static string DetermineNonCollidingNewName(string desiredName, IEnumerable<string> names)
        {
            var taken = new HashSet<string>(names.Where(x => x != null), StringComparer.InvariantCultureIgnoreCase);
            var result = desiredName;
            for (int counter = 0; taken.Contains(result); ++counter)
                result = desiredName + SH.Format(DuplicitFormat, counter);
            return result;
        }

        /// <summary>A name for the new item under the parent no child of the parent has.</summary>
        public static string DetermineNonCollidingNewName(Item newItem, Item parent, string desiredName)
        {
            return DetermineNonCollidingNewName(desiredName, ChildNames(parent, newItem));
        }

        /// <summary>Names for new items under the parent, distinct from the children's and from each other.</summary>
        public static string[] DetermineNonCollidingNewNames(Item[] newItems, Item parent, string[] desiredNames)
        {
            var taken = ChildNames(parent, null).ToList();
            var result = new string[desiredNames.Length];
            for (int i = 0; i < desiredNames.Length; i++)
            {
                result[i] = DetermineNonCollidingNewName(desiredNames[i], taken);
                taken.Add(result[i]);
            }
            return result;
        }

        /// <summary>
        /// (written from 424's and 332's table imports): names for new items under the parent, the
        /// base name followed by a sequence number in <see cref="DuplicitFormat"/> ("Element_0", "Element_1"…),
        /// the numbers counted up from 0 and skipping names an item below the parent has (case ignored).
        /// </summary>
        public static string[] DetermineNonCollidingSequencedNewNames(Item[] newItems, Item parent, string baseName)
        {
            var taken = new HashSet<string>(
                parent == null ? Enumerable.Empty<string>() : SelfAndDescendants(parent).Select(x => x.GetName()).Where(x => x != null),
                StringComparer.InvariantCultureIgnoreCase);
            var result = new string[newItems.Length];
            int counter = 0;
            for (int i = 0; i < newItems.Length; i++)
            {
                string name;
                do
                    name = baseName + SH.Format(DuplicitFormat, counter++);
                while (taken.Contains(name));
                result[i] = name;
            }
            return result;
        }

        /// <summary>
        /// (written from 424's processor template editor and 315's MQTT parser editor): the names of
        /// the items of the type below the scope (the scope included), the items being edited left out.
        /// </summary>
        public static HashSet<string> GetNamesInScope(Item scope, IEnumerable<Item> except, string typeId, IEqualityComparer<string> comparer)
        {
            var left = new HashSet<Item>(except ?? Enumerable.Empty<Item>());
            return new HashSet<string>(
                scope == null
                    ? Enumerable.Empty<string>()
                    : SelfAndDescendants(scope).Where(x => x.IsItem(typeId) && !left.Contains(x)).Select(x => x.GetName()).Where(x => x != null),
                comparer);
        }

        private static IEnumerable<string> ChildNames(Item parent, Item except)
        {
            if (parent == null)
                return Enumerable.Empty<string>();
            return parent.Children.OfType<Item>().Where(x => x != except).Select(x => x.GetName());
        }

        /// <summary>
        /// Whether no item of the type below the scope (the scope itself included, <paramref name="except"/>
        /// left out) has the value in the property; texts are compared ignoring case.
        /// </summary>
        public static bool IsUnique<T>(T value, PropertyDefinitionBase property, string typeId, Item scope, Item except = null)
        {
            if (scope == null)
                return true;
            return !SelfAndDescendants(scope)
                .Where(x => x != except && x.IsItem(typeId))
                .Any(x => AreEqual(property.Get(x), value));
        }

        /// <summary>Whether no other item of the item's type below the scope has the value in the property.</summary>
        public static bool IsUnique<T>(T value, PropertyDefinitionBase property, Item item, Item scope)
        {
            return IsUnique(value, property, item.TypeId, scope, item);
        }

        private static bool AreEqual(object a, object b)
        {
            if (a is string sa && b is string sb)
                return string.Equals(sa, sb, StringComparison.InvariantCultureIgnoreCase);
            return Equals(a, b);
        }

        private static IEnumerable<Item> SelfAndDescendants(Item item)
        {
            yield return item;
            foreach (var child in item.Children.OfType<Item>())
                foreach (var x in SelfAndDescendants(child))
                    yield return x;
        }

        #endregion

        #region Validation

        public static bool IsValidStName(string name)
        {
            return !string.IsNullOrEmpty(name) && m_StName.IsMatch(name);
        }

        public static Tuple<bool, string> ValidateStName(string name)
        {
            return Tuple.Create(IsValidStName(name), GT._("The name must start with a letter or '_' and hold only letters, digits and '_'."));
        }

        public static Tuple<bool, string> ValidateNameNotEmpty(string name)
        {
            return Tuple.Create(!string.IsNullOrWhiteSpace(name), GT._("The name must not be empty."));
        }

        public static Tuple<bool, string> ValidateFileName(string name)
        {
            return Tuple.Create(name != null && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0, GT._("The name holds characters a file name may not hold."));
        }

        public static Tuple<bool, string> ValidatePathName(string path)
        {
            return Tuple.Create(path != null && path.IndexOfAny(Path.GetInvalidPathChars()) < 0, GT._("The path holds characters a path may not hold."));
        }

        /// <summary>As <see cref="ValidatePathName"/>, and the path must be absolute.</summary>
        public static Tuple<bool, string> ValidatePathNameStrict(string path)
        {
            var result = ValidatePathName(path);
            if (!result.Item1)
                return result;
            return Tuple.Create(Path.IsPathRooted(path), GT._("The path must be a full path."));
        }

        /// <summary>The name of a code unit: a valid ST name (the declaration takes it) and a valid file name.</summary>
        public static Tuple<bool, string> ValidateName(Item item, string name)
        {
            if (item != null && item.IsItem("codeunit"))
            {
                var result = ValidateStName(name);
                if (!result.Item1)
                    return result;
            }
            var notEmpty = ValidateNameNotEmpty(name);
            return notEmpty.Item1 ? ValidateFileName(name) : notEmpty;
        }

        /// <summary>
        /// Whether the item may be renamed to the name: a valid name no sibling of the same type has;
        /// the reason is told to the user when not.
        /// </summary>
        public static bool ValidateRenameDialog(Item item, string name)
        {
            var result = ValidateName(item, name);
            if (result.Item1 && item.Parent is Item parent && !IsUnique(name, ItemProperties.NameProperty, item.TypeId, parent, item))
                result = Tuple.Create(false, GT._("An item with the same name already exists."));
            if (!result.Item1)
                System.Windows.MessageBox.Show(result.Item2, GT._("Rename"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return result.Item1;
        }

        #endregion

        #region Files

        /// <summary>The file name the item's document is saved under: its name with its document extension.</summary>
        public static string DetermineDocumentName(Item item)
        {
            var extension = MetadataProperties.DocumentFileExtension.Get(item);
            return string.IsNullOrEmpty(extension) ? item.GetName() : item.GetName() + "." + extension;
        }

        /// <summary>The file name a standalone part of the item is saved under.</summary>
        public static string DetermineDocumentName(Item item, StandalonePartMetadata part)
        {
            var name = part.GetFileName(item) ?? item.GetName();
            var extension = part.GetExtension(item);
            return string.IsNullOrEmpty(extension) ? name : name + "." + extension;
        }

        /// <summary>The file name of a project's or solution's definition, in the item's own folder.</summary>
        public static string DetermineDefinitionPath(Item item)
        {
            return DetermineDocumentName(item);
        }

        #endregion

        #region Copy, paste, delete

        public static bool CanCopy(Item item)
        {
            return item != null && ItemProperties.SupportsCopyProperty.Get(item) && GlobalCommandCanExecutePredicate(null);
        }

        public static bool CanDelete(Item item)
        {
            return item != null && item.Parent != null && !ItemProperties.NotRemovableProperty.Get(item) && GlobalCommandCanExecutePredicate(null);
        }

        public static void Delete(Item item)
        {
            if (CanDelete(item))
                item.Parent.Children.Remove(item);
        }

        /// <summary>Whether the item the metadata lets stand under the parent (its ValidChildKeys hold the item's type).</summary>
        public static bool IsValidChildItem(Item parent, Item child)
        {
            var keys = MetadataProperties.ValidChildKeys.Get(parent);
            return child != null && keys != null && keys.Contains(child.TypeId);
        }

        /// <summary>
        /// An item is pasted into the target when the target takes it as a child, else next to the
        /// target, through the target's parent view.
        /// </summary>
        public static bool CanPaste(ICopyPaste parent, Item target, Item pasted)
        {
            if (pasted == null || !GlobalCommandCanExecutePredicate(null))
                return false;
            if (target != null && ItemProperties.SupportsPasteProperty.Get(target) && IsValidChildItem(target, pasted))
                return true;
            return parent != null && parent.CanPaste(pasted);
        }

        public static void Paste(ICopyPaste parent, Item target, Item pasted)
        {
            if (target != null && ItemProperties.SupportsPasteProperty.Get(target) && IsValidChildItem(target, pasted))
            {
                pasted.SetName(DetermineNonCollidingNewName(pasted, target, pasted.GetName()));
                target.Children.Add(pasted);
            }
            else if (parent != null && parent.CanPaste(pasted))
            {
                parent.Paste(pasted);
            }
        }

        #endregion

        #region Types and values

        /// <summary>A type a data point can carry: an elementary type or a string.</summary>
        public static bool IsDataPointType(Type type)
        {
            return type is ElementaryType || type is StringType;
        }

        /// <summary>A transformation: a function block implementing ITRANSFORMATION (itself or through its super blocks).</summary>
        public static bool IsTransform(Type type)
        {
            for (var block = type as FunctionBlockType; block != null; block = block.SuperBlock)
                if (block.Implements.Any(x => x.NameIdentifier.CanonicalForm.Equals(KnownStIdentifiers.ITRANSFORMATION)))
                    return true;
            return false;
        }

        /// <summary>The text a value of the type is shown as; false with no text when there is no value.</summary>
        public static Tuple<bool, string> GetDisplayValue(LibraryElement type, Value value)
        {
            if (value == null || value.Type == null)
                return Tuple.Create(false, (string)null);
            return Tuple.Create(true, value.Type.FormatData(value));
        }

        public static Tuple<bool, string> GetDisplayValue(VariableModel variable, Value value)
        {
            return GetDisplayValue(variable?.Type, value);
        }

        #endregion

        #region Versions

        /// <summary>The version a namespace path holds ("v1_0"), or <see cref="CodeVersion.None"/>.</summary>
        public static CodeVersion GetVersion(string[] namespaceArray)
        {
            foreach (var part in namespaceArray)
                if (CodeVersion.TryParse(part, out var version))
                    return version;
            return CodeVersion.None;
        }

        /// <summary>The namespace path without its version part, dot-separated.</summary>
        public static string GetNamespaceNoVersion(string[] namespaceArray)
        {
            return string.Join(".", namespaceArray.Where(x => !CodeVersion.TryParse(x, out _)));
        }

        /// <summary>The full name without its version part, dot-separated.</summary>
        public static string GetFullNameNoVersion(string[] fullNameArray)
        {
            return string.Join(".", fullNameArray.Where(x => !CodeVersion.TryParse(x, out _)));
        }

        #endregion
    }
}
