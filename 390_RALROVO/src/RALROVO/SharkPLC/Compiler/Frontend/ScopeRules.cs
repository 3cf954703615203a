namespace RALROVO.SharkPLC.Compiler.Frontend
{
    using RALROVO.SharkPLC.Compiler.Ast;
    using RALROVO.SharkPLC.Compiler.Backend;
    using RALROVO.SharkPLC.Compiler.STLib;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Types of scope metadata.
    /// </summary>
    public class ScopeMetadata
    {
        /// <summary>
        /// Gets or sets the lexical scope introduced by a block.
        /// </summary>
        /// <value>
        /// The lexical scope.
        /// </value>
        public LibraryElement LexicalScope { get; internal set; }
    }

    /// <summary>
    /// Scope rules.
    /// </summary>
    public static class ScopeRules
    {
        /// <summary>
        /// Gets the introduced scopes, similar to the scopes introduced by blocks.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        public static IEnumerable<LibraryElement> GetIntroducingScopes( STNode node )
        {
            // Any node kind not handled below ends up with the nearest block scopes, never with an
            // empty result.
            IEnumerable<LibraryElement> result = Enumerable.Empty<LibraryElement>( );

            // The specific operator kinds are tested before the ExpressionNode branch, so each
            // takes its own branch even if it is also an ExpressionNode.
            if (node is IndexOperNode)
            {
                result = GetParentBlockScopes( node );
            }
            else if (node is FieldAccOperNode)
            {
                // A field access sees only what its object expression introduces, not the
                // enclosing blocks. This limits member lookup to the accessed element.
                result = GetIntroducedScopes( ( (FieldAccOperNode)node ).PrimaryExpression );
            }
            else if (node is FunctionInvocationNode)
            {
                // The scopes from the invoked expression come before the enclosing block scopes in
                // the sequence.
                result = GetIntroducedScopes( ( (PostfixOperExpressionNode)node ).PrimaryExpression )
                    .Concat( GetParentBlockScopes( node ) );
            }
            else if (node is ExpressionNode)
            {
                result = GetParentBlockScopes( node );
            }
            else
            {
                result = GetNearestBlockScopes( node );
            }
            return result;
        }

        /// <summary>
        /// Used to walk the parents until you find a block-scope.
        /// Block scopes don't change with expressions.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        public static IEnumerable<LibraryElement> GetNearestBlockScopes( STNode node )
        {
            // The results follow the order that GetParents yields. The capacity of 5 is only a
            // sizing hint.
            IEnumerable<STNode> parents = node.GetParents( );
            List<LibraryElement> results = new List<LibraryElement>( 5 );

            foreach (STNode parent in parents)
            {
                if (parent is CompilationUnitNode)
                {
                    var cur = parent as CompilationUnitNode;

                    // Add default namespace
                    results.Add( Library.BaseLibrary.DefaultNamespace );

                    // Add using nodes
                    foreach (var nsParent in cur
                        .GetChild<NamespaceNode>( )
                        .GetChildren<UsingNode>( ))
                    {
                        // Using nodes whose metadata is not a library element, such as unresolved
                        // ones, are skipped.
                        var metadata = nsParent.Metadata as LibraryElement;
                        if (metadata != null)
                        {
                            results.Add( metadata );
                        }
                    }

                    // Compilation units can't introduce scopes
                }
                else
                {
                    var se = GetIntroducedScope( parent );
                    if (se != null)
                    {
                        results.Add( se );
                    }
                }
            }

            // The array is a snapshot, so callers cannot change the list that was built here.
            return results.ToArray( );
        }

        /// <summary>
        /// Used to walk the parents until you find a scope-full parent.
        /// Block scopes don't change with expressions.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        public static IEnumerable<LibraryElement> GetParentBlockScopes( STNode node )
        {
            IEnumerable<STNode> parents = node.GetParents( );
            List<LibraryElement> results = new List<LibraryElement>( 5 );

            foreach (STNode parent in parents)
            {
                // Parents that are expressions add nothing. Only statement-level and
                // declaration-level ancestors contribute scopes.
                bool isInsideBlock = !( parent is ExpressionNode );

                if (isInsideBlock)
                {

                    if (parent is CompilationUnitNode)
                    {
                        var cur = parent as CompilationUnitNode;

                        // Add default namespace
                        results.Add( Library.BaseLibrary.DefaultNamespace );

                        // Add using nodes
                        foreach (var nsParent in cur
                            .GetChild<NamespaceNode>( )
                            .GetChildren<UsingNode>( ))
                        {
                            var metadata = nsParent.Metadata as LibraryElement;
                            if (metadata != null)
                            {
                                results.Add( metadata );
                            }
                        }

                        // Compilation units can't introduce scopes
                    }
                    else
                    {
                        var se = GetIntroducedScope( parent );
                        if (se != null)
                        {
                            results.Add( se );
                        }
                    }
                }
            }

            return results.ToArray( );
        }

        /// <summary>
        /// Gets the scope introduced by a node, if any.
        /// </summary>
        /// <param name="node">The node to check.</param>
        /// <returns>The introduced scope, or null.</returns>
        public static LibraryElement GetIntroducedScope( STNode node )
        {
            // ScopeMetadata is tried first and ExpressionMetadata is the fallback. Both are read
            // through LexicalScope. A null node yields null.
            var sm = node?.TryGetMetadata<ScopeMetadata>( )
                ?? node?.TryGetMetadata<ExpressionMetadata>( );

            if (sm is null)
            {
                return null;
            }

            if (sm.LexicalScope is null)
            {
                return null;
            }
            else
            {
                return sm.LexicalScope;
            }
        }

        /// <summary>
        /// Gets the scopes introduced by a node, if any.
        /// </summary>
        /// <param name="node">The node to check.</param>
        /// <returns>The introduced scopes, or empty.</returns>
        public static IEnumerable<LibraryElement> GetIntroducedScopes( STNode node )
        {
            IEnumerable<LibraryElement> scopes = Enumerable.Empty<LibraryElement>( );

            // A scope on the node itself takes priority over unwrapping it.
            var scope = GetIntroducedScope( node );

            if (scope != null)
            {
                scopes = new[] { scope };
            }
            else if (node is PrimaryExpressionNode)
            {
                // This recurses through SubExpression until some inner node introduces a scope. If
                // none does, the result is empty.
                scopes = GetIntroducedScopes( ( (PrimaryExpressionNode)node ).SubExpression );
            }
            else if (node is CompilationUnitNode)
            {
                // A compilation unit without its own scope falls back to the default namespace
                // only.
                scopes = new[] { Library.BaseLibrary.DefaultNamespace };
            }
            return scopes;
        }

        /// <summary>
        /// Translates a scopes list
        /// </summary>
        /// <param name="sc">The scopes.</param>
        /// <returns>Translated scopes, with names of variables and functions resolved to types instead.</returns>
        public static IEnumerable<LibraryElement> ScopeTranslate( IEnumerable<LibraryElement> sc )
        {
            // The translation is lazy. The input is enumerated only as the caller iterates, and
            // the results keep the input order.
            foreach (var u in sc)
            {
                foreach (var v in ScopeTranslate( u ))
                {
                    yield return v;
                }
            }
        }

        /// <summary>
        /// Translates a library element into a new element
        /// </summary>
        /// <param name="sc">The library element </param>
        /// <returns></returns>
        public static IEnumerable<LibraryElement> ScopeTranslate( LibraryElement sc )
        {
            // Variables and structure fields are replaced by their types, and those types are
            // translated again. A variable of a reference type therefore ends at its target type.
            if (sc is Variable)
            {
                foreach (var u in ScopeTranslate( ( (Variable)sc ).Type ))
                {
                    yield return u;
                }
            }
            else if (sc is StructureField)
            {
                foreach (var u in ScopeTranslate( ( (StructureField)sc ).Type ))
                {
                    yield return u;
                }
            }
            else if (sc is DerivedType)
            {
                // This walks the chain of derived types down to the first base that is not
                // derived, and yields exactly one type.
                Type type = (Type)sc;
                while (type is DerivedType)
                {
                    type = ( (DerivedType)type ).BaseType;
                }
                yield return type;
            }
            else if (sc is ReferenceType)
            {
                // A reference is transparent here: scopes come from the type it points to.
                foreach (var u in ScopeTranslate( ( (ReferenceType)sc ).TargetType ))
                {
                    yield return u;
                }
            }
            else if (sc is FunctionBlockType)
            {
                // The function block comes first, followed by its super chain, so members of the
                // nearer types are listed first.
                foreach (var u in ((FunctionBlockType)sc).GetSelfAndSuperChain() )
                {
                    yield return u;
                }
            }
            else  if (sc is InterfaceType)
            {
                // An interface yields itself plus every interface in its super set.
                foreach (var u in( (InterfaceType)sc ).GetSelfAndSuperSet( ))
                {
                    yield return u;
                }
            }
            else
            {
                // Any other element is its own scope, unchanged.
                yield return sc;
            }
        }
    }
}
