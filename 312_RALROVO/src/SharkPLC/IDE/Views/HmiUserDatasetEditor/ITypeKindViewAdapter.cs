/*
 * Internal adapter for one TypeKind that turns type nodes into editor entry views: it says whether
 * parts can be hosted, checks and creates part views from serializable objects, and builds a
 * parameters context with parts, either from a node or from an optional old context and old parts.
 */
using System.Collections.Generic;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    internal interface ITypeKindViewAdapter
    {
        TypeKind Kind { get; }
        bool CanHostParts { get; }
        bool CanCreatePartFor(IRalrovoSerializable o, TypeNodeView target);

        ITypeEditorEntryView CreatePartFor(IRalrovoSerializable o, TypeNodeView target);

        (TypeParametersContext context, IEnumerable<ITypeEditorEntryView> parts) InitializeContextAndParts(TypeNode node);
        (TypeParametersContext context, IEnumerable<ITypeEditorEntryView> parts) CreateContextAndParts(TypeParametersContext oldContext = null, IEnumerable<ITypeEditorEntryView> oldParts = null);
        ITypeEditorEntryView CreateNewPartView();
        IEnumerable<ITypeEditorEntryView> GenerateParts(TypeParametersBase parameters);
        /// <summary>
        /// Produces the parameter object that GenerateParts accepts, taking a node view as input.
        /// </summary>
        TypeParametersBase CreateParameters(TypeNodeView nodeView);
    }
}
