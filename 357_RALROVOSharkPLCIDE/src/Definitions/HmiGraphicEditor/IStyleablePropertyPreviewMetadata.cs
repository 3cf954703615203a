/*
 * Metadata that carries an array of preview part types and an array of int priorities.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public interface IStyleablePropertyPreviewMetadata
    {
        public Type[] PreviewParts { get; }
        public int[] Priorities { get; }
    }
}
