/*
 * Registers, through MEF exports, handlers that let the FBD editor's property system reach the
 * data behind diagram nodes and ports: a "Metadata" target and a "LibraryElementSource" target for
 * each of FbdNode and FbdPort. Each metadata handler supplies a read getter, a writable getter and
 * a subscription factory, and all three apply the same choice of source. A variable that is global
 * or sits under a Program uses the variable model's own metadata; any other variable uses the
 * metadata of the library element it refers to. The port handler adds one further case based on
 * the port's node, and when a model is not yet resolved the subscription factories pass that model
 * itself to PropertyTargetHandlerDeclarations.CreateDeferredReferenceResolvedSubscription.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Property targets for FbdEditor.
    /// </summary>
    public static class PropertyTargetHandlerDeclarationsFbdEditor
    {
        /// <summary>
        /// Fbd Node metadata handler.
        /// </summary>
        [Export]
        [PropertyTargetHandlerExport("Metadata", typeof(FbdNode))]
        private static IPropertyTargetHandler m_FbdNodeHandler = new GenericDeferredPropertyTargetHandler<FbdNode>(
            fbdNode =>
            {
                if (fbdNode == null)
                    return null;
                var variableModel = fbdNode.GetVariableModel();
                // Metadata can be chosen only once the model has resolved to an element; until
                // then the getter reports null, while the subscription lambda below waits on the
                // model instead.
                if (variableModel == null || !variableModel.IsResolved)
                    return null;
                var variable = variableModel.Element.Variable;
                // Globals and variables whose outermost non-namespace parent is a Program carry
                // their own metadata on the variable model; every other variable falls through to
                // the metadata of the library element it refers to.
                if (variable.IsGlobVar() || variable.GetFurthestNonNamespaceParent() is Compiler.STLib.Program)
                    return variableModel.GetMetadata();
                // When GetRefSafe gives no reference, the getter returns null rather than taking
                // metadata from any other source.
                var libraryElementRef = variable.GetRefSafe();
                return libraryElementRef != null ? libraryElementRef.GetMetadata() : null;
            },
            fbdNode =>
            {
                if (fbdNode == null)
                    return null;
                var variableModel = fbdNode.GetVariableModel();
                if (variableModel == null || !variableModel.IsResolved)
                    return null;
                var variable = variableModel.Element.Variable;
                // Same selection as the read getter above, but returning the writable view; the
                // two must stay in step so that reads and writes reach the same metadata.
                if (variable.IsGlobVar() || variable.GetFurthestNonNamespaceParent() is Compiler.STLib.Program)
                    return variableModel.GetMetadataWritable();
                var libraryElementRef = variable.GetRefSafe();
                return libraryElementRef != null ? libraryElementRef.GetMetadataWritable() : null;
            },
            (fbdNode, callback) =>
            {
                if (fbdNode == null)
                    return null;
                IDeferredReference reference = null;
                var variableModel = fbdNode.GetVariableModel();
                // A resolved model picks the same metadata source as the getters, but as a
                // deferred reference that the subscription can track.
                if (variableModel != null && variableModel.IsResolved)
                {
                    var variable = variableModel.Element.Variable;
                    if (variable.IsGlobVar() || variable.GetFurthestNonNamespaceParent() is Compiler.STLib.Program)
                    {
                        reference = variableModel.GetMetadataRef();
                    }
                    else
                    {
                        var libraryElementRef = variable.GetRefSafe();
                        // A missing library element reference yields no subscription at all, which
                        // matches the null result of the getters.
                        if (libraryElementRef == null)
                            return null;
                        reference = libraryElementRef.GetMetadataRef();
                    }
                }
                else
                {
                    // Reached both for a null model and for an unresolved one; an unresolved model
                    // is itself the deferred reference, so the subscription is tied to its
                    // resolution rather than to metadata that does not exist yet.
                    reference = variableModel;
                }
                return PropertyTargetHandlerDeclarations.CreateDeferredReferenceResolvedSubscription(reference, callback);
            });
        /// <summary>
        /// Fbd Port metadata handler.
        /// </summary>
        [Export]
        [PropertyTargetHandlerExport("Metadata", typeof(FbdPort))]
        private static IPropertyTargetHandler m_FbdPortHandler = new GenericDeferredPropertyTargetHandler<FbdPort>(
            fbdPort =>
            {
                if (fbdPort == null)
                    return null;
                var variableModel = fbdPort.GetVariableModel();
                if (variableModel == null || !variableModel.IsResolved)
                    return null;
                var variable = variableModel.Element.Variable;
                // The first two rules match the node handler: globals and Program-scoped variables
                // use the model's own metadata.
                if (variable.IsGlobVar() || variable.GetFurthestNonNamespaceParent() is Compiler.STLib.Program)
                    return variableModel.GetMetadata();
                // Port-only case: when the port's variable is neither global nor under a Program,
                // but the port's node resolves to a variable under a Program, the port still uses
                // its own model's metadata instead of the library element's; an absent or
                // unresolved node skips this check.
                if (fbdPort.Node != null)
                {
                    var nodeModel = fbdPort.Node.GetVariableModel();
                    if (nodeModel != null && nodeModel.IsResolved && nodeModel.Element.Variable.GetFurthestNonNamespaceParent() is Compiler.STLib.Program)
                        return variableModel.GetMetadata();
                }
                var libraryElementRef = variable.GetRefSafe();
                return libraryElementRef != null ? libraryElementRef.GetMetadata() : null;
            },
            fbdPort =>
            {
                if (fbdPort == null)
                    return null;
                var variableModel = fbdPort.GetVariableModel();
                if (variableModel == null || !variableModel.IsResolved)
                    return null;
                var variable = variableModel.Element.Variable;
                // Writable counterpart of the port read getter; its three-step choice must match
                // the one above.
                if (variable.IsGlobVar() || variable.GetFurthestNonNamespaceParent() is Compiler.STLib.Program)
                    return variableModel.GetMetadataWritable();
                if (fbdPort.Node != null)
                {
                    var nodeModel = fbdPort.Node.GetVariableModel();
                    if (nodeModel != null && nodeModel.IsResolved && nodeModel.Element.Variable.GetFurthestNonNamespaceParent() is Compiler.STLib.Program)
                        return variableModel.GetMetadataWritable();
                }
                var libraryElementRef = variable.GetRefSafe();
                return libraryElementRef != null ? libraryElementRef.GetMetadataWritable() : null;
            },
            (fbdPort, callback) =>
            {
                if (fbdPort == null)
                    return null;
                IDeferredReference reference = null;
                var variableModel = fbdPort.GetVariableModel();
                // A resolved port model applies the getters' rules in the same order, so the
                // subscription watches the same metadata they return.
                if (variableModel != null && variableModel.IsResolved)
                {
                    var variable = variableModel.Element.Variable;
                    if (variable.IsGlobVar() || variable.GetFurthestNonNamespaceParent() is Compiler.STLib.Program)
                    {
                        reference = variableModel.GetMetadataRef();
                    }
                    else
                    {
                        var nodeModel = fbdPort.Node != null ? fbdPort.Node.GetVariableModel() : null;
                        // A resolved node inside a Program is watched through the port's own
                        // metadata; otherwise the library element is used, as in the getters.
                        if (nodeModel != null && nodeModel.IsResolved && nodeModel.Element.Variable.GetFurthestNonNamespaceParent() is Compiler.STLib.Program)
                        {
                            reference = variableModel.GetMetadataRef();
                        }
                        else if (nodeModel != null && !nodeModel.IsResolved)
                        {
                            // The node is not resolved yet, so the subscription follows the node's
                            // model; the getters meanwhile fall through to the library element in
                            // this case.
                            reference = nodeModel;
                        }
                        else
                        {
                            // Reached when the port has no node, the node has no variable model,
                            // or the resolved node is not inside a Program.
                            var libraryElementRef = variable.GetRefSafe();
                            // No library element reference means no subscription, which matches
                            // the null from the getters.
                            if (libraryElementRef == null)
                                return null;
                            reference = libraryElementRef.GetMetadataRef();
                        }
                    }
                }
                else
                {
                    // Covers both a null and an unresolved port model; an unresolved model becomes
                    // the reference, so the callback is tied to its resolution.
                    reference = variableModel;
                }
                return PropertyTargetHandlerDeclarations.CreateDeferredReferenceResolvedSubscription(reference, callback);
            });
        /// <summary>
        /// Fbd Node library element source handler.
        /// </summary>
        [Export]
        [PropertyTargetHandlerExport("LibraryElementSource", typeof(FbdNode))]
        private static IPropertyTargetHandler m_FbdNodeToLibElHandler = new GenericPropertyTargetHandler<FbdNode>(
            fbdNode =>
            {
                if (fbdNode == null)
                    return null;
                var variableModel = fbdNode.GetVariableModel();
                // Returns the Variable behind the node's resolved model, or null while the model
                // is unresolved or has no element.
                if (variableModel == null || !variableModel.IsResolved)
                    return null;
                var element = variableModel.Element;
                return element != null ? element.Variable : null;
            },
            fbdNode =>
            {
                // The second accessor repeats the first exactly, so both views give the same
                // Variable.
                if (fbdNode == null)
                    return null;
                var variableModel = fbdNode.GetVariableModel();
                if (variableModel == null || !variableModel.IsResolved)
                    return null;
                var element = variableModel.Element;
                return element != null ? element.Variable : null;
            });
        /// <summary>
        /// Fbd Port library element source handler.
        /// </summary>
        [Export]
        [PropertyTargetHandlerExport("LibraryElementSource", typeof(FbdPort))]
        private static IPropertyTargetHandler m_FbdPortToLibElHandler = new GenericPropertyTargetHandler<FbdPort>(
            fbdPort =>
            {
                if (fbdPort == null)
                    return null;
                var variableModel = fbdPort.GetVariableModel();
                if (variableModel == null || !variableModel.IsResolved)
                    return null;
                var element = variableModel.Element;
                // A resolved model with an element yields its Variable directly, as in the node
                // handler.
                if (element != null)
                    return element.Variable;
                if (fbdPort.Node != null)
                {
                    var nodeModel = fbdPort.Node.GetVariableModel();
                    if (nodeModel != null && nodeModel.IsResolved)
                        return variableModel.Element?.Variable;
                }
                return element?.Variable;
            },
            fbdPort =>
            {
                // Mirrors the first port accessor step for step, so both views return the same
                // Variable.
                if (fbdPort == null)
                    return null;
                var variableModel = fbdPort.GetVariableModel();
                if (variableModel == null || !variableModel.IsResolved)
                    return null;
                var element = variableModel.Element;
                if (element != null)
                    return element.Variable;
                if (fbdPort.Node != null)
                {
                    var nodeModel = fbdPort.Node.GetVariableModel();
                    if (nodeModel != null && nodeModel.IsResolved)
                        return variableModel.Element?.Variable;
                }
                return element?.Variable;
            });
    }
}
