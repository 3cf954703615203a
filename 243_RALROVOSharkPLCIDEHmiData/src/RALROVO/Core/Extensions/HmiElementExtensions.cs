/*
 * Flattens an HMI element tree into a lazy, depth-first sequence that excludes the root, yielding
 * each element before its own descendants. Nesting is followed through Panel children, then each
 * Switch state's content, then the Canvas held by each ShowPopupAction on the root.
 */
namespace RALROVO.Core.Extensions
{
    using System.Collections.Generic;
    using System.Linq;
    using RALROVO.SharkPLC.IDE.HmiData;

    public static class HmiElementExtensions
    {
        public static IEnumerable<HmiElement> Descendants(this HmiElement root)
        {
            if (root is Panel container)
            {
                var children = container.Children;

                if (children is not null)
                {
                    // OfType drops null entries and non-HmiElement children, so the recursive call
                    // never gets null.
                    foreach (var child in children.OfType<HmiElement>())
                    {
                        yield return child;

                        foreach (var descendant in child.Descendants())
                        {
                            yield return descendant;
                        }
                    }
                }
            }

            // This is checked on its own, not as an else branch, so a root that matches both Panel
            // and Switch has both walked.
            if (root is Switch switchElement)
            {
                var states = switchElement.States;

                if (states is not null)
                {
                    foreach (var state in states.OfType<SwitchState>())
                    {
                        if (state.Content is HmiElement element)
                        {
                            yield return element;

                            foreach (var descendant in element.Descendants())
                            {
                                yield return descendant;
                            }
                        }
                    }
                }
            }

            // Actions is not null-checked here, so every visited element needs non-null Actions
            // once enumeration reaches this loop.
            foreach (var popupAction in root.Actions.OfType<ShowPopupAction>())
            {
                if (popupAction.Content is Canvas canvas)
                {
                    yield return canvas;

                    foreach (var descendant in canvas.Descendants())
                    {
                        yield return descendant;
                    }
                }
            }
        }
    }
}
