/*
 * Lazily enumerates every element nested under an HMI element, depth first, without the root
 * itself. Panels contribute their child elements, switches the content of each state, and any
 * element the Canvas content of its ShowPopupAction actions. Each yielded item is followed at once
 * by its own descendants.
 */
namespace RALROVO.Core.Extensions
{
using RALROVO.SharkPLC.IDE.HmiData;
using System.Collections.Generic;
using System.Linq;

public static class HmiElementExtensions
{
public static IEnumerable<HmiElement> Descendants( this HmiElement root )
{
switch ( root )
    {
    case Panel panel:
        {
        if ( panel.Children != null)
            {
            var circuit=panel.Children.OfType<HmiElement>();
            if(circuit != null)
                {
                foreach ( HmiElement child in circuit )
                    {
                    yield return child;

                    // The recursion yields a child's whole subtree before it moves to the next
                    // sibling, so results come in pre-order.
                    foreach ( var desc in child.Descendants() )
                        yield return desc;
                    }
                }
            }
        }
        break;

    case Switch sw:
        {
        if ( sw.States != null )
            {
            foreach ( var swcase in sw.States.OfType<SwitchState>())
                {
                var child = swcase.Content;
                if ( child != null )
                    {
                    yield return child;

                    foreach ( var desc in child.Descendants() )
                        yield return desc;
                    }
                }
            }
        }
        break;
    }

// This runs after the Panel or Switch case, so an element's popup canvases follow its structural
// children.
foreach ( ShowPopupAction sp in root.Actions.OfType<ShowPopupAction>() )
        {
        if ( sp.Content is Canvas child )
            {
            yield return child;

            foreach ( var desc in child.Descendants() )
                yield return desc;
            }
        }
    }

}
}
