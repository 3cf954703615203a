/*
 * Decides, after a source edit, which nodes of a newly parsed ST syntax tree can take over the
 * semantic results of matching nodes in the previous tree, so that later phases can skip them.
 * Check first pairs old and new nodes by runtime type and by source offset around the edited
 * range, or pairs each node with itself when there is no old tree. A ReuseCheck visitor then
 * confirms or rejects each pairing in its OnVisited callbacks using comparisons specific to each
 * node kind. Confirmed nodes take the old metadata and are flagged to be ignored in the
 * Declarations and Analysis phases, while nested visitors wipe rejected subtrees. The old-to-new
 * node map, the "newnode" tag left on old nodes and the stored semantic messages let the second
 * Check overload re-emit earlier errors on reused nodes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.Core.VisitorPattern;
using SimpleTraverser = RALROVO.SharkPLC.Compiler.Ast.SimpleTraverser;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.STLib;
using Antlr.Runtime.Tree;
using System.Collections;

namespace RALROVO.SharkPLC.Compiler.Frontend
{
	public class ReuseCheck : VisitorBase
	{
		private CompilationUnitNode m_RootNode;

		private CompilationResults m_Results;

		public CompilationResults Results
		{
			get
			{
				return this.m_Results;
			}
			private set
			{
				this.m_Results = value;
			}
		}

		public CompilationUnitNode RootNode
		{
			get
			{
				return this.m_RootNode;
			}
			private set
			{
				this.m_RootNode = value;
			}
		}

		/// <summary>
		/// Maps each old node whose results were taken over to the new node that took them,
		/// including self-pairs. It is fetched from pass metadata keyed by the compilation unit,
		/// and Check reads it after the visitor pass, so Check relies on that visitor filling this
		/// same dictionary.
		/// </summary>
		public Dictionary<STNode, STNode> MetadataReuseMap { get; private set; }

		/// <summary>
		/// Clears three per-results buffers (definition map, pending dependencies and dependency
		/// graph), creating each first if the results do not hold it yet.
		/// </summary>
		public static void ResetBuffers(CompilationResults results)
		{
			Dictionary<LibraryElement, STNode> definitionMap = results.GetPassMetadata<Dictionary<LibraryElement, STNode>>("reusecheck.defmap", delegate
			{
				return new Dictionary<LibraryElement, STNode>();
			});
			Dictionary<LibraryElement, List<STNode>> pendingDependencies = results.GetPassMetadata<Dictionary<LibraryElement, List<STNode>>>("reusecheck.pendingdependencies", delegate
			{
				return new Dictionary<LibraryElement, List<STNode>>();
			});
			results.GetPassMetadata<DependencyGraph2<STNode>>("reusecheck.dependencies", () => new DependencyGraph2<STNode>()).Reset();
			definitionMap.Clear();
			pendingDependencies.Clear();
		}

		/// <summary>
		/// Only the static entry points construct this visitor. Each instance records its results
		/// and root and binds to the compilation unit's shared reuse map.
		/// </summary>
		protected ReuseCheck(CompilationResults results, CompilationUnitNode root)
			: base(true)
		{
			Results = results;
			RootNode = root;
			this.MetadataReuseMap = results.GetPassMetadata<Dictionary<STNode, STNode>>("ReuseCheck_metadatamapping", root.CompilationUnit, () => new Dictionary<STNode, STNode>(1000));
		}

		/// <summary>
		/// Returning true lets every child be visited, so every decision is made in OnVisited,
		/// after a node's children have already been judged.
		/// </summary>
		public override bool OnVisiting(object o)
		{
			return true;
		}

		/// <summary>
		/// Dispatches on the runtime type. Derived types must be tested before their bases:
		/// IterStatementNode before StatementNode, the LED and method nodes before
		/// ExecutableBlockNode, each specific type spec before TypeSpecNode, and ConstantNode
		/// before ExpressionNode. Otherwise the specific checks would never run.
		/// </summary>
		public override void OnVisited(object o)
		{
			IterStatementNode iterStatementNode;
			if ((iterStatementNode = (o as IterStatementNode)) != null)
			{
				this.OnVisited(iterStatementNode);
				return;
			}
			FunctionBlockLED functionBlockLED;
			if ((functionBlockLED = (o as FunctionBlockLED)) != null)
			{
				this.OnVisited(functionBlockLED);
				return;
			}
			InterfaceLED interfaceLED;
			if ((interfaceLED = (o as InterfaceLED)) != null)
			{
				this.OnVisited(interfaceLED);
				return;
			}
			MethodNode methodNode;
			if ((methodNode = (o as MethodNode)) != null)
			{
				this.OnVisited(methodNode);
				return;
			}
			DerivedTypeSpecNode derivedTypeSpecNode;
			if ((derivedTypeSpecNode = (o as DerivedTypeSpecNode)) != null)
			{
				this.OnVisited(derivedTypeSpecNode);
				return;
			}
			ArrayTypeSpecNode arrayTypeSpecNode;
			if ((arrayTypeSpecNode = (o as ArrayTypeSpecNode)) != null)
			{
				this.OnVisited(arrayTypeSpecNode);
				return;
			}
			SubrangeTypeSpecNode subrangeTypeSpecNode;
			if ((subrangeTypeSpecNode = (o as SubrangeTypeSpecNode)) != null)
			{
				this.OnVisited(subrangeTypeSpecNode);
				return;
			}
			PointerTypeSpecNode pointerTypeSpecNode;
			if ((pointerTypeSpecNode = (o as PointerTypeSpecNode)) != null)
			{
				this.OnVisited(pointerTypeSpecNode);
				return;
			}
			ReferenceTypeSpecNode referenceTypeSpecNode;
			if ((referenceTypeSpecNode = (o as ReferenceTypeSpecNode)) != null)
			{
				this.OnVisited(referenceTypeSpecNode);
				return;
			}
			StructureTypeSpecNode structureTypeSpecNode;
			if ((structureTypeSpecNode = (o as StructureTypeSpecNode)) != null)
			{
				this.OnVisited(structureTypeSpecNode);
				return;
			}
			ConstantNode constantNode;
			if ((constantNode = (o as ConstantNode)) != null)
			{
				this.OnVisited(constantNode);
				return;
			}
			UsingNode usingNode;
			if ((usingNode = (o as UsingNode)) != null)
			{
				this.OnVisited(usingNode);
				return;
			}
			NamespaceNode namespaceNode;
			if ((namespaceNode = (o as NamespaceNode)) != null)
			{
				this.OnVisited(namespaceNode);
				return;
			}
			ExecutableBlockNode executableBlockNode;
			if ((executableBlockNode = (o as ExecutableBlockNode)) != null)
			{
				this.OnVisited(executableBlockNode);
				return;
			}
			TypeSpecNode typeSpecNode;
			if ((typeSpecNode = (o as TypeSpecNode)) != null)
			{
				this.OnVisited(typeSpecNode);
				return;
			}
			StructureFieldSpecNode structureFieldSpecNode;
			if ((structureFieldSpecNode = (o as StructureFieldSpecNode)) != null)
			{
				this.OnVisited(structureFieldSpecNode);
				return;
			}
			StructureFieldInitialValueNode structureFieldInitialValueNode;
			if ((structureFieldInitialValueNode = (o as StructureFieldInitialValueNode)) != null)
			{
				this.OnVisited(structureFieldInitialValueNode);
				return;
			}
			VarDeclNode varDeclNode;
			if ((varDeclNode = (o as VarDeclNode)) != null)
			{
				this.OnVisited(varDeclNode);
				return;
			}
			VarDeclGroupNode varDeclGroupNode;
			if ((varDeclGroupNode = (o as VarDeclGroupNode)) != null)
			{
				this.OnVisited(varDeclGroupNode);
				return;
			}
			ExpressionNode expressionNode;
			if ((expressionNode = (o as ExpressionNode)) != null)
			{
				this.OnVisited(expressionNode);
				return;
			}
			StatementNode statementNode;
			if ((statementNode = (o as StatementNode)) != null)
			{
				this.OnVisited(statementNode);
			}
		}

		/// <summary>
		/// Order matters here. The pairs are computed, then confirmed by the visitor, then old root
		/// metadata entries are copied across through the reuse map, and only then is the old
		/// tree's remaining metadata discarded. Discarding earlier would remove library elements
		/// that the new tree still needs.
		/// </summary>
		public static void Check(CompilationResults results, CompilationUnitNode root)
		{
			CompilationUnit oldCompilationUnit = results.GetOldCompilationUnit(root.CompilationUnit);
			// Prefers the old unit's library so reused metadata keeps pointing into the library it
			// was built in, and falls back to the new unit's library.
			Library library = (oldCompilationUnit == null || oldCompilationUnit.Library == null) ? root.CompilationUnit.Library : oldCompilationUnit.Library;
			// Without any library, nothing can be reused. Every node is marked as not reused
			// against itself, and generated nodes are removed.
			if (library == null)
			{
				ReuseCheck.DiscardReuseInfo(root);
				return;
			}
			// The instance is built only to reach the shared reuse map, which is cleared so that
			// pairs from an earlier run do not leak in.
			Dictionary<STNode, STNode> metadataReuseMap = new ReuseCheck(results, root).MetadataReuseMap;
			metadataReuseMap.Clear();
			root.CompilationUnit.Library = library;
			ReuseCheck.ComputeReuseInfo(results, root.CompilationUnit);
			ReuseCheck.ComputeReuseInfoCheckMeta(results, root.CompilationUnit);
			if (oldCompilationUnit != null && oldCompilationUnit.AstRoot != null)
			{
				foreach (KeyValuePair<STNode, STNode> entry in metadataReuseMap)
				{
					entry.Key.CopyUpMetadata();
				}
				Dictionary<object, object> oldMetadataDictionary = results.GetOldCompilationUnit(root.CompilationUnit).AstRoot.CompilationUnitNode.MetadataDictionary;
				Dictionary<object, object> newMetadataDictionary = root.MetadataDictionary;
				// Old root-level entries are carried over only when TryGenerateNewKey can
				// translate the key through the reuse map. An entry already present in the new
				// dictionary is never overwritten.
				foreach (KeyValuePair<object, object> entry in oldMetadataDictionary)
				{
					object newKey;
					if (STNode.TryGenerateNewKey(metadataReuseMap, entry.Key, out newKey) && !newMetadataDictionary.ContainsKey(newKey))
					{
						newMetadataDictionary[newKey] = entry.Value;
					}
				}
			}
			// Old nodes whose Metadata was moved had it set to null during the visit, so
			// discarding the old tree leaves their library elements attached to the new nodes.
			ReuseCheck.DiscardOldMetadata(results, root.CompilationUnit);
		}

		private static void ComputeReuseInfoCheckMeta(CompilationResults results, CompilationUnit cunit)
		{
			// A fresh ReuseCheck traversal over the new tree. Its results land in the shared map
			// that Check reads afterwards.
			SimpleTraverser simpleTraverser = new SimpleTraverser(new ReuseCheck(results, cunit.AstRoot), CompilationPhases.ReuseCheck);
			simpleTraverser.RunVisitorOn(cunit.AstRoot);
		}

		/// <summary>
		/// Reuse is assigned outright from the match, so an earlier false can be turned true.
		/// Imported lists are compared element by element, not by reference.
		/// </summary>
		public void OnVisited(UsingNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			UsingNode usingNode = reuseInfo.OldNode as UsingNode;
			reuseInfo.Reuse = (usingNode == node || (usingNode != null && StructuralComparisons.StructuralEqualityComparer.Equals(usingNode.Imported, node.Imported)));
		}

		/// <summary>
		/// A namespace is kept only when the paired node has the same name. Otherwise the whole
		/// subtree loses its metadata and reuse flags.
		/// </summary>
		public void OnVisited(NamespaceNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			NamespaceNode namespaceNode = reuseInfo.OldNode as NamespaceNode;
			reuseInfo.Reuse = (namespaceNode == node || (namespaceNode != null && namespaceNode.Name == node.Name));
			if (!reuseInfo.Reuse)
			{
				ReuseCheck.DiscardMetadataAndReuseInfo(node);
				return;
			}
			// For a real old/new pair, the new node keeps its own metadata when it already has
			// some and otherwise takes the old node's. The old node's metadata is then cleared so
			// it is not discarded with the old tree.
			if (namespaceNode != node)
			{
				this.MetadataReuseMap.Add(reuseInfo.OldNode, node);
				object metadata = node.Metadata;
				object keptMetadata;
				if ((keptMetadata = metadata) == null)
				{
					STNode oldNode = reuseInfo.OldNode;
					keptMetadata = ((oldNode != null) ? oldNode.Metadata : null);
				}
				node.Metadata = keptMetadata;
				reuseInfo.OldNode.Metadata = null;
			}
		}

		public void OnVisited(ExecutableBlockNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			IEqualityComparer structuralEqualityComparer = StructuralComparisons.StructuralEqualityComparer;
			ExecutableBlockNode executableBlockNode = reuseInfo.OldNode as ExecutableBlockNode;
			// Statements never block reuse of the enclosing block. Only non-statement children
			// such as declarations must be reused themselves. ChildrenReused is read with .Value,
			// so it must have been set, as both self-match and discard visitors do.
			bool declarationReusable = reuseInfo.Reuse || reuseInfo.ChildrenReused.Value || node.Children.All((STNode c) => c is StatementNode || c.GetReuseInfo().Reuse);
			bool sameSignature = executableBlockNode == node || (executableBlockNode != null && executableBlockNode.Name == node.Name && executableBlockNode.HasReturnType == node.HasReturnType && structuralEqualityComparer.Equals(executableBlockNode.ReturnType, node.ReturnType));
			// The old block's type must have resolved. A block whose metadata is null, InvalidType
			// or UnresolvedType is rebuilt even when its signature is unchanged.
			bool oldTypeResolved = executableBlockNode != null && executableBlockNode.Metadata != null && !(executableBlockNode.Metadata is InvalidType) && !(executableBlockNode.Metadata is UnresolvedType);
			if (sameSignature && oldTypeResolved)
			{
				reuseInfo.Reuse = declarationReusable;
				this.OnVisitedDeclaration(node);
				return;
			}
			ReuseCheck.DiscardMetadataAndReuseInfo(node);
		}

		public void OnVisited(FunctionBlockLED node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			IEqualityComparer structuralEqualityComparer = StructuralComparisons.StructuralEqualityComparer;
			FunctionBlockLED functionBlockLED;
			// Beyond the common block checks, a function block must keep the same super type and
			// the same implemented interfaces in the same order. Both lists are converted to
			// arrays so the structural comparer compares element by element.
			if ((functionBlockLED = (reuseInfo.OldNode as FunctionBlockLED)) == node || (functionBlockLED != null && structuralEqualityComparer.Equals(functionBlockLED.Super, node.Super) && structuralEqualityComparer.Equals(functionBlockLED.Implements.ToArray(), node.Implements.ToArray())))
			{
				this.OnVisited((ExecutableBlockNode)node);
				return;
			}
			ReuseCheck.DiscardMetadataAndReuseInfo(node);
		}

		public void OnVisited(InterfaceLED node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			IEqualityComparer structuralEqualityComparer = StructuralComparisons.StructuralEqualityComparer;
			InterfaceLED interfaceLED;
			// An interface must keep the same extended interfaces, in the same order, before the
			// common block checks run.
			if ((interfaceLED = (reuseInfo.OldNode as InterfaceLED)) == node || (interfaceLED != null && structuralEqualityComparer.Equals(interfaceLED.Extends.ToArray(), node.Extends.ToArray())))
			{
				this.OnVisited((ExecutableBlockNode)node);
				return;
			}
			ReuseCheck.DiscardMetadataAndReuseInfo(node);
		}

		public void OnVisited(MethodNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			MethodNode methodNode;
			// A method must keep its block kind and virtual flag. Name and return type are checked
			// afterwards by the ExecutableBlockNode overload.
			if ((methodNode = (reuseInfo.OldNode as MethodNode)) == node || (methodNode != null && methodNode.BlockKind == node.BlockKind && methodNode.Virtual == node.Virtual))
			{
				this.OnVisited((ExecutableBlockNode)node);
				return;
			}
			ReuseCheck.DiscardMetadataAndReuseInfo(node);
		}

		public void OnVisited(TypeSpecNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			// After both assignments, Reuse survives only if it was already true and the old
			// node's metadata is non-null and neither InvalidType nor UnresolvedType. This holds
			// even when the node is paired with itself.
			reuseInfo.Reuse = (reuseInfo.Reuse && reuseInfo.OldNode == node) || (reuseInfo.Reuse && reuseInfo.OldNode != null && reuseInfo.OldNode.Metadata != null && !(reuseInfo.OldNode.Metadata is InvalidType) && !(reuseInfo.OldNode.Metadata is UnresolvedType));
			reuseInfo.Reuse = (reuseInfo.Reuse && reuseInfo.OldNode.Metadata != null && !(reuseInfo.OldNode.Metadata is InvalidType) && !(reuseInfo.OldNode.Metadata is UnresolvedType));
			TypeLED parent;
			// A type spec directly under a TypeLED is reusable only if the TypeLED is reused and
			// kept its name. The cast of the old parent holds because matching pairs only nodes of
			// identical runtime type.
			if ((parent = (node.Parent as TypeLED)) == null || (parent != null && reuseInfo.Reuse && parent.GetReuseInfo().Reuse && ((TypeLED)parent.GetReuseInfo().OldNode).Name == parent.Name))
			{
				this.OnVisitedDeclaration(node);
				return;
			}
			ReuseCheck.DiscardMetadataAndReuseInfo(node);
		}

		public void OnVisited(DerivedTypeSpecNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			DerivedTypeSpecNode derivedTypeSpecNode = reuseInfo.OldNode as DerivedTypeSpecNode;
			// The derived base type must be unchanged. The TypeSpecNode check then moves the old
			// metadata onto this node, and that moved metadata is inspected below.
			reuseInfo.Reuse &= (derivedTypeSpecNode == node || (derivedTypeSpecNode != null && StructuralComparisons.StructuralEqualityComparer.Equals(derivedTypeSpecNode.BaseType, node.BaseType)));
			this.OnVisited((TypeSpecNode)node);
			if (reuseInfo.Reuse)
			{
				// The metadata is now the reused type. For a DerivedType, its base type must still
				// be resolved, so a reference to a type that has become unresolvable forces a
				// rebuild.
				STLib.Type type = (node.Metadata is DerivedType) ? ((DerivedType)node.Metadata).BaseType : ((STLib.Type)node.Metadata);
				reuseInfo.Reuse &= (!(type is InvalidType) && !(type is UnresolvedType));
				if (!reuseInfo.Reuse)
				{
					ReuseCheck.DiscardMetadataAndReuseInfo(node);
				}
			}
		}

		public void OnVisited(ArrayTypeSpecNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			ArrayTypeSpecNode arrayTypeSpecNode = reuseInfo.OldNode as ArrayTypeSpecNode;
			// Besides the generic type spec rules, the element type taken over from the old
			// ArrayType must still be resolved. Otherwise the subtree is discarded.
			reuseInfo.Reuse &= (arrayTypeSpecNode == node || (arrayTypeSpecNode != null && StructuralComparisons.StructuralEqualityComparer.Equals(arrayTypeSpecNode.TargetType, node.TargetType)));
			this.OnVisited((TypeSpecNode)node);
			if (reuseInfo.Reuse)
			{
				STLib.Type elementType = ((ArrayType)node.Metadata).ElementType;
				reuseInfo.Reuse &= (!(elementType is InvalidType) && !(elementType is UnresolvedType));
				if (!reuseInfo.Reuse)
				{
					ReuseCheck.DiscardMetadataAndReuseInfo(node);
				}
			}
		}

		public void OnVisited(SubrangeTypeSpecNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			SubrangeTypeSpecNode subrangeTypeSpecNode = reuseInfo.OldNode as SubrangeTypeSpecNode;
			// Only the base type is compared. Bounds are child nodes and are judged by their own
			// visits.
			reuseInfo.Reuse = (reuseInfo.Reuse & (subrangeTypeSpecNode == node || (subrangeTypeSpecNode != null && StructuralComparisons.StructuralEqualityComparer.Equals(subrangeTypeSpecNode.BaseType, node.BaseType))));
			this.OnVisited((TypeSpecNode)node);
		}

		public void OnVisited(PointerTypeSpecNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			PointerTypeSpecNode pointerTypeSpecNode = reuseInfo.OldNode as PointerTypeSpecNode;
			// Same scheme as arrays, with the pointer's target type checked after the metadata has
			// moved.
			reuseInfo.Reuse &= (pointerTypeSpecNode == node || (pointerTypeSpecNode != null && StructuralComparisons.StructuralEqualityComparer.Equals(pointerTypeSpecNode.TargetType, node.TargetType)));
			this.OnVisited((TypeSpecNode)node);
			if (reuseInfo.Reuse)
			{
				STLib.Type targetType = ((PointerType)node.Metadata).TargetType;
				reuseInfo.Reuse &= (!(targetType is InvalidType) && !(targetType is UnresolvedType));
				if (!reuseInfo.Reuse)
				{
					ReuseCheck.DiscardMetadataAndReuseInfo(node);
				}
			}
		}

		public void OnVisited(ReferenceTypeSpecNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			ReferenceTypeSpecNode referenceTypeSpecNode = reuseInfo.OldNode as ReferenceTypeSpecNode;
			// Same scheme as pointers, applied to the reference target type.
			reuseInfo.Reuse &= (referenceTypeSpecNode == node || (referenceTypeSpecNode != null && StructuralComparisons.StructuralEqualityComparer.Equals(referenceTypeSpecNode.TargetType, node.TargetType)));
			this.OnVisited((TypeSpecNode)node);
			if (reuseInfo.Reuse)
			{
				STLib.Type targetType = ((ReferenceType)node.Metadata).TargetType;
				reuseInfo.Reuse &= (!(targetType is InvalidType) && !(targetType is UnresolvedType));
				if (!reuseInfo.Reuse)
				{
					ReuseCheck.DiscardMetadataAndReuseInfo(node);
				}
			}
		}

		public void OnVisited(StructureFieldSpecNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			StructureFieldSpecNode structureFieldSpecNode = reuseInfo.OldNode as StructureFieldSpecNode;
			// Fields move no metadata. A matching name only makes the Declarations phase skip the
			// field, and a mismatch clears that skip flag again.
			reuseInfo.Reuse &= (structureFieldSpecNode == node || (structureFieldSpecNode != null && structureFieldSpecNode.Name == node.Name));
			if (reuseInfo.Reuse)
			{
				node.SetIgnoreIn(CompilationPhases.Declarations);
				return;
			}
			node.IgnoreIn &= ~CompilationPhases.Declarations;
		}

		public void OnVisited(StructureFieldInitialValueNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			StructureFieldInitialValueNode structureFieldInitialValueNode = reuseInfo.OldNode as StructureFieldInitialValueNode;
			// Initial values of structure fields are matched by field name and handled like
			// fields: skipped in Declarations or re-enabled there.
			reuseInfo.Reuse &= (structureFieldInitialValueNode == node || (structureFieldInitialValueNode != null && structureFieldInitialValueNode.FieldName == node.FieldName));
			if (reuseInfo.Reuse)
			{
				node.SetIgnoreIn(CompilationPhases.Declarations);
				return;
			}
			node.IgnoreIn &= ~CompilationPhases.Declarations;
		}

		public void OnVisited(StructureTypeSpecNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			StructureTypeSpecNode structureTypeSpecNode = reuseInfo.OldNode as StructureTypeSpecNode;
			// A structure is treated as reusable at this level only when its child count is
			// unchanged. Each field is judged separately by its own visit.
			reuseInfo.Reuse = (reuseInfo.Reuse & (structureTypeSpecNode == node || (structureTypeSpecNode != null && structureTypeSpecNode.ChildCount == node.ChildCount)));
			this.OnVisited((TypeSpecNode)node);
		}

		public void OnVisited(VarDeclNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			VarDeclNode varDeclNode = reuseInfo.OldNode as VarDeclNode;
			// Names are compared as a set with the same count, so order does not matter. For
			// example, old [a, b] and new [b, a] give counts 2 and 2 and an empty Except, so the
			// node stays reusable. The old node must also carry metadata.
			reuseInfo.Reuse &= (varDeclNode == node || (varDeclNode != null && reuseInfo.OldNode.Metadata != null && varDeclNode.Flags == node.Flags && varDeclNode.VarNames.Count == node.VarNames.Count && varDeclNode.VarNames.Except(node.VarNames).Count<string>() == 0));
			this.OnVisitedDeclaration(node);
		}

		public void OnVisited(VarDeclGroupNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			VarDeclGroupNode varDeclGroupNode = reuseInfo.OldNode as VarDeclGroupNode;
			reuseInfo.Reuse &= (varDeclGroupNode == node || (varDeclGroupNode != null && varDeclGroupNode.Flags == node.Flags));
			if (reuseInfo.Reuse)
			{
				// A variable group directly inside a namespace only skips Declarations and keeps
				// its own metadata. Elsewhere it goes through the full declaration hand-over.
				if (node.Parent is NamespaceNode)
				{
					node.SetIgnoreIn(CompilationPhases.Declarations);
					return;
				}
				this.OnVisitedDeclaration(node);
				return;
			}
			else
			{
				ReuseCheck.DiscardMetadataAndReuseInfo(node);
			}
		}

		public void OnVisited(ConstantNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			ConstantNode constantNode = reuseInfo.OldNode as ConstantNode;
			// All four literal slots must be equal, so changing 1 to 2 or 'x' to 'y' stops reuse
			// of this constant.
			reuseInfo.Reuse &= (constantNode == node || (constantNode != null && constantNode.IntegerValue == node.IntegerValue && constantNode.EnumValue == node.EnumValue && constantNode.FPValue == node.FPValue && constantNode.StringValue == node.StringValue));
			// Constants inside an initial value, or inside a subrange of a type spec, get only the
			// Reuse flag. They do not take part in expression metadata hand-over or Analysis
			// skipping.
			if (!(node.Parent is InitialValueNode) && (!(node.Parent is SubrangeNode) || !(node.Parent.Parent is TypeSpecNode)))
			{
				this.OnVisited((ExpressionNode)node);
			}
		}

		public void OnVisited(ExpressionNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			if (reuseInfo.Reuse)
			{
				FunctionInvocationDesc functionInvocationDesc = reuseInfo.OldNode.TryGetMetadata<FunctionInvocationDesc>();
				// The call description belongs to the old tree, so its node references are
				// redirected to the new counterparts through the "newnode" tag set during
				// matching. Any reference without a counterpart ends reuse.
				if (functionInvocationDesc != null && node != reuseInfo.OldNode)
				{
					if (functionInvocationDesc.Target != null)
					{
						ExpressionNode expressionNode = functionInvocationDesc.Target.TryGetMetadata<STNode>("newnode") as ExpressionNode;
						functionInvocationDesc.Target = expressionNode;
						reuseInfo.Reuse &= (expressionNode != null);
					}
					// The entries are copied to an array first because the loop rewrites values in
					// the same dictionary.
					foreach (KeyValuePair<int, FunctionInvocationParam> paramVal in functionInvocationDesc.StaticParameterVals.ToArray<KeyValuePair<int, FunctionInvocationParam>>())
					{
						ExpressionNode expressionNode2 = paramVal.Value.ExpressionNode.TryGetMetadata<STNode>("newnode") as ExpressionNode;
						if (expressionNode2 == null)
						{
							reuseInfo.Reuse = false;
							break;
						}
						FunctionInvocationParam functionInvocationParam = new FunctionInvocationParam
						{
							Flags = paramVal.Value.Flags,
							ExpressionNode = expressionNode2
						};
						functionInvocationDesc.StaticParameterVals[paramVal.Key] = functionInvocationParam;
						// Parameter slots 0 and 1 are mirrored into En and Eno so those fields
						// point at the same remapped parameter.
						if (paramVal.Key == 0)
						{
							functionInvocationDesc.En = new FunctionInvocationParam?(functionInvocationParam);
						}
						if (paramVal.Key == 1)
						{
							functionInvocationDesc.Eno = new FunctionInvocationParam?(functionInvocationParam);
						}
					}
				}
			}
			this.OnVisitedExpression(node);
		}

		public void OnVisited(StatementNode node)
		{
			// The result is discarded. The call only makes sure the node carries reuse info before
			// the statement handling reads it.
			node.GetReuseInfo();
			this.OnVisitedStatement(node);
		}

		public void OnVisited(IterStatementNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			this.OnVisitedStatement(node);
			// A rejected loop re-enables both phases on itself, and reused nodes below it give up
			// their library elements.
			if (!reuseInfo.Reuse)
			{
				ReuseCheck.DisconnectReusableMetadata(node);
			}
		}

		/// <summary>
		/// Shared hand-over for declarations. A reused node with metadata, after any transfer, is
		/// skipped in Declarations. A reused node left without metadata is demoted. A rejected node
		/// re-enables Declarations and disconnects reused descendants.
		/// </summary>
		public void OnVisitedDeclaration(STNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			if (reuseInfo.Reuse)
			{
				if (reuseInfo.OldNode != null && reuseInfo.OldNode != node)
				{
					this.MetadataReuseMap.Add(reuseInfo.OldNode, node);
					// The new node's own metadata wins over the old node's. Clearing the old
					// node's metadata keeps DiscardOldMetadata from removing what the new node now
					// holds.
					object metadata = node.Metadata;
					object keptMetadata;
					if ((keptMetadata = metadata) == null)
					{
						STNode oldNode = reuseInfo.OldNode;
						keptMetadata = ((oldNode != null) ? oldNode.Metadata : null);
					}
					node.Metadata = keptMetadata;
					reuseInfo.OldNode.Metadata = null;
				}
				if (node.Metadata == null)
				{
					reuseInfo.Reuse = false;
					node.IgnoreIn &= ~CompilationPhases.Declarations;
					return;
				}
				node.SetIgnoreIn(CompilationPhases.Declarations);
				return;
			}
			else
			{
				node.IgnoreIn &= ~CompilationPhases.Declarations;
				ReuseCheck.DisconnectReusableMetadata(node);
			}
		}

		public void OnVisitedExpression(STNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			// Reuse also requires identical node text, so any lexical change in an expression
			// forces re-analysis.
			if (reuseInfo.OldNode != null && reuseInfo.Reuse && node.Text != reuseInfo.OldNode.Text)
			{
				reuseInfo.Reuse = false;
			}
			if (reuseInfo.Reuse)
			{
				if (reuseInfo.OldNode != null && reuseInfo.OldNode != node)
				{
					this.MetadataReuseMap.Add(reuseInfo.OldNode, node);
					// Copies the old ExpressionMetadata and generated node list onto the new node.
					// Unlike declarations, nothing is cleared on the old node here.
					node.SetMetadata(reuseInfo.OldNode.TryGetMetadata<ExpressionMetadata>());
					IEnumerable<STNode> oldGeneratedList = reuseInfo.OldNode.TryGetGeneratedList();
					if (oldGeneratedList != null)
					{
						node.SetGeneratedList(oldGeneratedList);
					}
				}
				// Without ExpressionMetadata there is nothing to reuse, so both phases run again
				// for this node.
				if (node.TryGetMetadata<ExpressionMetadata>() == null)
				{
					reuseInfo.Reuse = false;
					node.IgnoreIn &= ~(CompilationPhases.Analysis | CompilationPhases.Declarations);
					return;
				}
				node.SetIgnoreIn(CompilationPhases.Analysis | CompilationPhases.Declarations);
				IEnumerable<STNode> generatedList = node.TryGetGeneratedList();
				if (generatedList != null)
				{
					foreach (STNode generatedNode in generatedList)
					{
						// Nodes that were generated for a reused expression are skipped along with
						// it.
						generatedNode.SetIgnoreIn(CompilationPhases.Analysis | CompilationPhases.Declarations, true);
					}
					return;
				}
			}
			else
			{
				node.IgnoreIn &= ~(CompilationPhases.Analysis | CompilationPhases.Declarations);
			}
		}

		public void OnVisitedStatement(STNode node)
		{
			ReuseInfo reuseInfo = node.GetReuseInfo();
			if (reuseInfo.Reuse)
			{
				// A reused statement is recorded in the map even when paired with itself, and both
				// phases skip it. Reuse is not re-checked here, so it stays as matching left it.
				this.MetadataReuseMap.Add(reuseInfo.OldNode, node);
				node.SetIgnoreIn(CompilationPhases.Analysis | CompilationPhases.Declarations);
				return;
			}
			node.IgnoreIn &= ~(CompilationPhases.Analysis | CompilationPhases.Declarations);
		}

		/// <summary>
		/// Saves the semantic messages of the unit that still has a tree: the new unit if parsed,
		/// otherwise the old one. They are stored under that tree's root so the second Check
		/// overload can find them by either root.
		/// </summary>
		public static void StoreErrors(CompilationResults results, CompilationUnit cu)
		{
			if (cu.AstRoot != null)
			{
				results.StorePassMetadata("reusecheck_olderrors", cu.AstRoot, (from m in cu.Messages.OfType<SemanticMessage>()
				select m).ToList<SemanticMessage>());
				return;
			}
			CompilationUnit oldCompilationUnit = results.GetOldCompilationUnit(cu);
			if (oldCompilationUnit != null && oldCompilationUnit.AstRoot != null)
			{
				results.StorePassMetadata("reusecheck_olderrors", oldCompilationUnit.AstRoot, (from m in oldCompilationUnit.Messages.OfType<SemanticMessage>()
				select m).ToList<SemanticMessage>());
			}
		}

		/// <summary>
		/// Re-emits stored semantic messages for reused units, since the phases that produced them
		/// are skipped. A message is re-emitted only if its old node has a "newnode" counterpart
		/// that is still reused, and it is then attached to that counterpart.
		/// </summary>
		public static void Check(CompilationResults results)
		{
			foreach (CompilationUnitNode compilationUnitNode in results.GetCompilationUnitNodes())
			{
				ReuseInfo reuseInfo = compilationUnitNode.GetReuseInfo();
				if (reuseInfo != null && reuseInfo.Reuse)
				{
					CompilationUnitNode oldCompilationUnitNode = (CompilationUnitNode)reuseInfo.OldNode;
					// Looks under the new root first, then under the old root, matching the two
					// places StoreErrors may have used.
					List<SemanticMessage> oldErrors = results.GetPassMetadata<List<SemanticMessage>>("reusecheck_olderrors", compilationUnitNode) ?? results.GetPassMetadata<List<SemanticMessage>>("reusecheck_olderrors", oldCompilationUnitNode);
					if (oldErrors != null)
					{
						foreach (SemanticMessage semanticMessage in oldErrors)
						{
							STNode newNode = semanticMessage.AstNode.TryGetMetadata<STNode>("newnode");
							if (newNode != null && newNode.GetReuseInfo().Reuse)
							{
								results.EmitMessage(new SemanticMessage(results, semanticMessage.Importance, semanticMessage.Code, newNode, semanticMessage.Message));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Detaches library elements owned by reused nodes under a node that is being rebuilt. It
		/// stops descending at each reused node.
		/// </summary>
		public static void DisconnectReusableMetadata(STNode node)
		{
			SimpleTraverser simpleTraverser = new SimpleTraverser(new ReuseCheck.DisconnectReusableMetadataVisitor(), CompilationPhases.ReuseCheck);
			simpleTraverser.RunVisitorOn(node);
		}

		/// <summary>
		/// Clears metadata, reuse flags and skip flags across a whole subtree. Generated nodes are
		/// deleted only after the traversal so the tree is not changed while it is walked.
		/// </summary>
		public static void DiscardMetadataAndReuseInfo(STNode node)
		{
			ReuseCheck.DiscardMetadataVisitor visitor = new ReuseCheck.DiscardMetadataVisitor();
			SimpleTraverser simpleTraverser = new SimpleTraverser(visitor, CompilationPhases.ReuseCheck);
			simpleTraverser.RunVisitorOn(node);
			visitor.DiscardGenerated();
		}

		/// <summary>
		/// Used when there is no old tree: each node is paired with itself, and the later checks
		/// then judge the node against its own metadata.
		/// </summary>
		private static void ComputeReuseInfoBySelfMatch(STNode node)
		{
			SimpleTraverser simpleTraverser = new SimpleTraverser(new ReuseCheck.ComputeReuseInfoBySelfMatchVisitor(), CompilationPhases.ReuseCheck);
			simpleTraverser.RunVisitorOn(node);
		}

		/// <summary>
		/// Marks an entire tree as not reused, each node paired with itself, and deletes generated
		/// nodes once the walk ends.
		/// </summary>
		public static void DiscardReuseInfo(STNode node)
		{
			ReuseCheck.DiscardReuseInfoVisitor visitor = new ReuseCheck.DiscardReuseInfoVisitor();
			SimpleTraverser simpleTraverser = new SimpleTraverser(visitor, CompilationPhases.ReuseCheck);
			simpleTraverser.RunVisitorOn(node);
			visitor.DiscardGenerated();
		}

		private static void DiscardOldMetadata(CompilationResults results, CompilationUnit cunit)
		{
			CompilationUnit oldCompilationUnit = results.GetOldCompilationUnit(cunit);
			if (oldCompilationUnit != null && oldCompilationUnit.AstRoot != null)
			{
				ReuseCheck.DiscardMetadataAndReuseInfo(oldCompilationUnit.AstRoot);
			}
		}

		/// <summary>
		/// With both an old and a new tree, pairs nodes around the computed edit. With only a new
		/// tree, falls back to self-matching. With no new tree, nothing happens.
		/// </summary>
		private static void ComputeReuseInfo(CompilationResults results, CompilationUnit newcunit)
		{
			CompilationUnit oldCompilationUnit = results.GetOldCompilationUnit(newcunit);
			if (oldCompilationUnit != null && oldCompilationUnit.AstRoot != null && newcunit.AstRoot != null)
			{
				ReuseCheck.ComputeReuseInfoByMatch(CodeChange.Compute(results, newcunit), oldCompilationUnit.AstRoot, newcunit.AstRoot);
				return;
			}
			if (newcunit.AstRoot != null)
			{
				ReuseCheck.ComputeReuseInfoBySelfMatch(newcunit.AstRoot);
			}
		}

		private static void ComputeReuseInfoByMatch(CodeChange change, CompilationUnitNode old, CompilationUnitNode @new)
		{
			// Old nodes ignored in ReuseCheck are left out, as are their direct children, so the
			// two lists line up only over comparable nodes.
			List<STNode> oldNodes = old.DescendantsAndSelf().Where((STNode c) => !c.IsIgnored(CompilationPhases.ReuseCheck) && (c.Parent == null || !((STNode)c.Parent).IsIgnored(CompilationPhases.ReuseCheck))).ToList<STNode>();
			List<STNode> newNodes = @new.DescendantsAndSelf().ToList<STNode>();
			int oldIndex = 0;
			// Forward pass: pairs nodes by position from the start until the first mismatch. Each
			// paired old node is tagged "newnode" for later lookups.
			for (int i = 0; i < newNodes.Count; i++)
			{
				if (oldIndex >= oldNodes.Count)
				{
					break;
				}
				STNode newNode = newNodes[i];
				STNode oldNode = oldNodes[oldIndex];
				if (!ReuseCheck.HasMatch(change, oldNode, newNode))
				{
					break;
				}
				newNode.SetMetadata<ReuseInfo>(new ReuseInfo
				{
					OldNode = oldNode,
					Reuse = true
				});
				oldNode.SetMetadata<STNode>("newnode", newNode);
				oldIndex++;
			}
			// Backward pass: pairs nodes from the ends until the first mismatch. Nodes between the
			// two runs get no pairing here.
			oldIndex = oldNodes.Count - 1;
			for (int j = newNodes.Count - 1; j >= 0; j--)
			{
				if (oldIndex < 0)
				{
					return;
				}
				STNode newNode = newNodes[j];
				STNode oldNode = oldNodes[oldIndex];
				if (!ReuseCheck.HasMatch(change, oldNode, newNode))
				{
					break;
				}
				newNode.SetMetadata<ReuseInfo>(new ReuseInfo
				{
					OldNode = oldNode,
					Reuse = true
				});
				oldNode.SetMetadata<STNode>("newnode", newNode);
				oldIndex--;
			}
		}

		private static bool HasMatch(CodeChange c, STNode old, STNode @new)
		{
			// Old nodes ending before the change keep their start, nodes starting after it shift
			// by Delta, and nodes straddling its start keep their start. Nodes starting inside the
			// change get -1. For example, with Start 100, End 120 and Delta 5: a node at 10..50
			// expects 10, a node at 130 expects 135, a node at 90..110 expects 90, and a node at
			// 105 expects -1.
			int expectedOffset = (old.EndOffset < c.Start) ? old.StartOffset : ((old.StartOffset > c.End) ? (old.StartOffset + c.Delta) : ((old.StartOffset < c.Start) ? old.StartOffset : -1));
			return old.GetType() == @new.GetType() && @new.StartOffset == expectedOffset;
		}

		private class DisconnectReusableMetadataVisitor : VisitorBase
		{
			public DisconnectReusableMetadataVisitor()
				: base(true)
			{
			}

			public override bool OnVisiting(object o)
			{
				TypeSpecNode typeSpecNode;
				if ((typeSpecNode = (o as TypeSpecNode)) != null)
				{
					return this.OnVisiting(typeSpecNode);
				}
				UsingNode usingNode;
				if ((usingNode = (o as UsingNode)) != null)
				{
					return this.OnVisiting(usingNode);
				}
				STNode stnode;
				return (stnode = (o as STNode)) == null || this.OnVisiting(stnode);
			}

			public override void OnVisited(object o)
			{
			}

			/// <summary>
			/// Non-reused nodes are passed through so the walk continues below them. A reused
			/// node's library element is removed from its parent, or a collection of elements is
			/// orphaned. Returning false stops descent there, so only the topmost reused nodes are
			/// touched.
			/// </summary>
			public bool OnVisiting(STNode node)
			{
				ReuseInfo reuseInfo = node.GetReuseInfo();
				if (!reuseInfo.Reuse)
				{
					return true;
				}
				object metadata = node.Metadata;
				LibraryElement libraryElement = metadata as LibraryElement;
				if (libraryElement != null)
				{
					using (ILibraryElementEditChildrenTransaction libraryElementEditChildrenTransaction = libraryElement.ParentElement.EditChildren())
					{
						libraryElementEditChildrenTransaction.Remove(libraryElement);
					}
				}
				else
				{
					IEnumerable<LibraryElement> libraryElements = metadata as IEnumerable<LibraryElement>;
					if (libraryElements != null)
					{
						LibraryElement.OrphanElements(libraryElements);
					}
				}
				return !reuseInfo.Reuse;
			}

			public bool OnVisiting(TypeSpecNode node)
			{
				ReuseInfo reuseInfo = node.GetReuseInfo();
				// A type spec that emits no type has no element to detach. Its reuse flag only
				// decides whether the walk continues below it.
				return (!node.EmitsType()) ? (!reuseInfo.Reuse) : this.OnVisiting((STNode)node);
			}

			public bool OnVisiting(UsingNode node)
			{
				// Using nodes are never detached. The walk descends only into using nodes that are
				// not reused.
				return !node.GetReuseInfo().Reuse;
			}
		}

		private class DiscardMetadataVisitor : VisitorBase
		{
			public DiscardMetadataVisitor()
				: base(true)
			{
			}

			public override bool OnVisiting(object o)
			{
				TypeSpecNode typeSpecNode;
				if ((typeSpecNode = (o as TypeSpecNode)) != null)
				{
					return this.OnVisiting(typeSpecNode);
				}
				UsingNode usingNode;
				if ((usingNode = (o as UsingNode)) != null)
				{
					return this.OnVisiting(usingNode);
				}
				NamespaceNode namespaceNode;
				if ((namespaceNode = (o as NamespaceNode)) != null)
				{
					return this.OnVisiting(namespaceNode);
				}
				CompilationUnitNode compilationUnitNode;
				if ((compilationUnitNode = (o as CompilationUnitNode)) != null)
				{
					return this.OnVisiting(compilationUnitNode);
				}
				STNode stnode;
				return (stnode = (o as STNode)) == null || this.OnVisiting(stnode);
			}

			public override void OnVisited(object o)
			{
			}

			/// <summary>
			/// Removes the node's library element or orphans its element collection, then clears
			/// both skip flags, the metadata and the reuse flag. Generated lists are collected for
			/// deletion after the walk.
			/// </summary>
			public bool OnVisiting(STNode node)
			{
				object metadata = node.Metadata;
				LibraryElement libraryElement = metadata as LibraryElement;
				if (libraryElement != null)
				{
					using (ILibraryElementEditChildrenTransaction libraryElementEditChildrenTransaction = libraryElement.ParentElement.EditChildren())
					{
						libraryElementEditChildrenTransaction.Remove(libraryElement);
					}
				}
				else
				{
					IEnumerable<LibraryElement> libraryElements = metadata as IEnumerable<LibraryElement>;
					if (libraryElements != null)
					{
						LibraryElement.OrphanElements(libraryElements);
					}
				}
				node.IgnoreIn &= ~(CompilationPhases.Analysis | CompilationPhases.Declarations);
				node.Metadata = null;
				ReuseInfo reuseInfo = node.TryGetMetadata<ReuseInfo>();
				if (reuseInfo != null)
				{
					reuseInfo.Reuse = false;
				}
				IEnumerable<STNode> generatedList = node.TryGetGeneratedList();
				if (generatedList != null)
				{
					this.m_GeneratedLists.Add(generatedList);
					node.ResetGeneratedList();
				}
				return true;
			}

			/// <summary>
			/// Only type specs that emit a type own library elements to remove. The emit flag is
			/// reset first, and the others have their state cleared without removal.
			/// </summary>
			public bool OnVisiting(TypeSpecNode node)
			{
				if (node.EmitsType())
				{
					node.ResetEmitsType();
					return this.OnVisiting((STNode)node);
				}
				node.IgnoreIn &= ~(CompilationPhases.Analysis | CompilationPhases.Declarations);
				node.Metadata = null;
				ReuseInfo reuseInfo = node.TryGetMetadata<ReuseInfo>();
				if (reuseInfo != null)
				{
					reuseInfo.Reuse = false;
				}
				return true;
			}

			public bool OnVisiting(UsingNode node)
			{
				node.IgnoreIn &= ~(CompilationPhases.Analysis | CompilationPhases.Declarations);
				node.Metadata = null;
				ReuseInfo reuseInfo = node.TryGetMetadata<ReuseInfo>();
				if (reuseInfo != null)
				{
					reuseInfo.Reuse = false;
				}
				return true;
			}

			/// <summary>
			/// Namespace and compilation unit nodes keep their metadata. The walk only passes
			/// through them.
			/// </summary>
			public bool OnVisiting(NamespaceNode node)
			{
				return true;
			}

			public bool OnVisiting(CompilationUnitNode node)
			{
				return true;
			}

			/// <summary>
			/// Runs after the traversal. Each generated node is deleted from its current parent at
			/// its current index.
			/// </summary>
			public void DiscardGenerated()
			{
				foreach (STNode generatedNode in this.m_GeneratedLists.SelectMany((IEnumerable<STNode> n) => n))
				{
					generatedNode.Parent.DeleteChild(generatedNode.ChildIndex);
				}
			}

			private List<IEnumerable<STNode>> m_GeneratedLists = new List<IEnumerable<STNode>>();
		}

		private class ComputeReuseInfoBySelfMatchVisitor : VisitorBase
		{
			public ComputeReuseInfoBySelfMatchVisitor()
				: base(true)
			{
			}

			public override bool OnVisiting(object o)
			{
				STNode stnode;
				return (stnode = (o as STNode)) == null || this.OnVisiting(stnode);
			}

			public override void OnVisited(object o)
			{
			}

			/// <summary>
			/// Marks every node as reused against itself with ChildrenReused true, and clears both
			/// skip flags so the later checks decide what is actually skipped.
			/// </summary>
			public bool OnVisiting(STNode node)
			{
				ReuseInfo reuseInfo = node.GetReuseInfo();
				reuseInfo.Reuse = true;
				reuseInfo.OldNode = node;
				reuseInfo.ChildrenReused = new bool?(true);
				node.IgnoreIn &= ~(CompilationPhases.Analysis | CompilationPhases.Declarations);
				return true;
			}
		}

		private class DiscardReuseInfoVisitor : VisitorBase
		{
			public DiscardReuseInfoVisitor()
				: base(true)
			{
			}

			public override bool OnVisiting(object o)
			{
				TypeSpecNode typeSpecNode;
				if ((typeSpecNode = (o as TypeSpecNode)) != null)
				{
					return this.OnVisiting(typeSpecNode);
				}
				STNode stnode;
				return (stnode = (o as STNode)) == null || this.OnVisiting(stnode);
			}

			public override void OnVisited(object o)
			{
			}

			/// <summary>
			/// Every node becomes not reused, paired with itself, with ChildrenReused false and
			/// both phases enabled. Generated lists are queued for deletion.
			/// </summary>
			public bool OnVisiting(STNode node)
			{
				ReuseInfo reuseInfo = node.GetReuseInfo();
				reuseInfo.Reuse = false;
				reuseInfo.OldNode = node;
				reuseInfo.ChildrenReused = new bool?(false);
				IEnumerable<STNode> generatedList = node.TryGetGeneratedList();
				if (generatedList != null)
				{
					this.m_GeneratedLists.Add(generatedList);
					node.ResetGeneratedList();
				}
				node.IgnoreIn &= ~(CompilationPhases.Analysis | CompilationPhases.Declarations);
				return true;
			}

			/// <summary>
			/// Type specs also lose their emits-type flag before the common reset.
			/// </summary>
			public bool OnVisiting(TypeSpecNode node)
			{
				node.ResetEmitsType();
				return this.OnVisiting((STNode)node);
			}

			public void DiscardGenerated()
			{
				foreach (STNode generatedNode in this.m_GeneratedLists.SelectMany((IEnumerable<STNode> n) => n))
				{
					generatedNode.Parent.DeleteChild(generatedNode.ChildIndex);
				}
			}

			private List<IEnumerable<STNode>> m_GeneratedLists = new List<IEnumerable<STNode>>();
		}
	}
}
