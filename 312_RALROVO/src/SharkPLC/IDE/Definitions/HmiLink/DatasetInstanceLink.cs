/*
 * Links an HMI element to one instance in a user dataset, identified by the dataset item reference
 * and the instance's full-name identifier rather than by an object. Both values are persisted in
 * one XML namespace, the reference as a child object and the path as an attribute. The previews
 * render the path for display; the short form keeps the last named compound plus any trailing
 * subscripts.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.Core.Gettext;

using RALROVO.Core.Persistence.Serialization;

#nullable enable

namespace RALROVO.SharkPLC.IDE.Definitions.HmiLink
{
    [SerializationGuid("13BFC090-82CC-4A39-BEA6-E9CF0526AE3E")]
    public class DatasetInstanceLink : HmiLinkBase, IHmiPathLink
    {
        private const string SerializationNamespace = "http://dev.vendor.example/shark-ide-2";

        public DatasetInstanceLink(ItemReference reference, HmiUserDatasetModel.InstanceModel model)
        {
            DatasetReference = reference;
            FullPath = model.FullNameIdentifier;
        }

        public DatasetInstanceLink()
        {
        }

        private DatasetInstanceLink(DatasetInstanceLink other)
        {
            DatasetReference = other.DatasetReference;
            FullPath = other.FullPath;
        }

        public ItemReference DatasetReference { get; set; }

        public IIdentifier FullPath { get; set; }

        /// <summary>
        /// Always null: the link carries only the dataset reference and the path.
        /// </summary>
        public override object? TargetObject => null;

        public override string? PathPreview => GetPathPreview();

        public override string FullPathPreview => FullPath?.OptEscapedValue ?? GT._("n/a");

        public override object Clone()
        {
            return new DatasetInstanceLink(this);
        }

        public override void ReadFrom(IReader reader)
        {
            DatasetReference = reader.ReadObject<ItemReference>(
                SerializationNamespace, nameof(DatasetReference))!;

            string fullPathString = reader.ReadValueAsAttribute(SerializationNamespace, nameof(FullPath), string.Empty);
            // A missing or empty attribute leaves FullPath as it was, which pairs with WriteTo
            // skipping a null FullPath.
            if (!string.IsNullOrEmpty(fullPathString))
            {
                FullPath = IdentifierHelpers.Parse(fullPathString);
            }
        }

        public override void WriteTo(IWriter writer)
        {
            if (DatasetReference != null)
            {
                writer.WriteObject(SerializationNamespace, nameof(DatasetReference), DatasetReference);
            }

            if (FullPath != null)
            {
                writer.WriteValueAsAttribute(
                    SerializationNamespace, nameof(FullPath), FullPath.OptEscapedValue);
            }
        }

        private string GetPathPreview()
        {
            IIdentifier? path = FullPath;
            // A path with a single compound, or one that is not compound, falls through to the
            // full escaped text, or n/a when null.
            if (path is ICompoundIdentifier { Count: > 1 } compound)
            {
                ReadOnlySpan<object?> all = compound.Compounds;

                // Take up to and including the first occurrence of a non-subscript compound
                int takeFromEnd = 1;
                // For compounds [Motor, Speed, 2, 3], where the numbers are subscripts, the loop
                // counts 3 and 2 and stops at Speed. That gives takeFromEnd 3, so the preview is
                // Speed with its two subscripts.
                for (int i = all.Length - 1; i >= 0; i--)
                {
                    if (all[i] is IIdentifier)
                        break;

                    takeFromEnd++;
                }

                // Slices the last takeFromEnd compounds and composes them with optional escaping,
                // the same rendering the full preview uses.
                return IdentifierHelpers.ComposeStringValue(all.Slice(all.Length - takeFromEnd, takeFromEnd), IdentifierRenderType.OptEscapedValue);
            }

            return path?.OptEscapedValue ?? GT._("n/a");
        }
    }
}
