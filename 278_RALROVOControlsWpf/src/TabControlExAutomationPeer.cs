/*
 * Adds UI Automation peers for TabControlEx in which the selected tab item also reports the
 * automation children of the control's content host as its own. TabControlExAutomationPeer creates
 * one TabControlExItemAutomationPeer per item and passes itself along, so each item peer can reach
 * the owning TabControlEx through ItemsControlAutomationPeer.Owner. The item peer finds its
 * container through a non-public GetWrapper method, which is bound once per type in the static
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

using System.Linq.Expressions;
using Expression = System.Linq.Expressions.Expression;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// First draft of automation support for <see cref="TabControlEx"/>.
    /// </summary>
    public class TabControlExAutomationPeer : TabControlAutomationPeer
    {
        public TabControlExAutomationPeer(TabControlEx owner)
                : base(owner)
        {
        }

        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // Passing this makes the item peer's ItemsControlAutomationPeer this peer, which
            // GetChildrenCore later casts back to TabControlEx through Owner.
            return new TabControlExItemAutomationPeer(item, this);
        }

        protected override ItemAutomationPeer FindOrCreateItemAutomationPeer(object item)
        {
            return base.FindOrCreateItemAutomationPeer(item);
        }
    }

    /// <summary>
    /// First draft of automation support for <see cref="TabItem"/>.
    /// </summary>
    public class TabControlExItemAutomationPeer : TabItemAutomationPeer
    {
        /// <inheritdoc cref="TabItemAutomationPeer(object, TabControlAutomationPeer)"/>
        public TabControlExItemAutomationPeer(object owner, TabControlAutomationPeer tabControlAutomationPeer)
                : base(owner, tabControlAutomationPeer)
        {
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> result = base.GetChildrenCore();
            // The delegate returns null when GetWrapper was not found by reflection, and the
            // as-cast gives null for anything that is not a TabItem. In both cases only the base
            // children are returned.
            var item = m_GetWrapper(this) as TabItem;
            if (item?.IsSelected == true)
            {
                // The selected tab also exposes the content of the tab control's content host.
                var parent = ItemsControlAutomationPeer.Owner as TabControlEx;

                var contentPresenter = parent?.GetContentHost();
                if (contentPresenter != null)
                {
                    // A fresh peer over the content host is created on each call, and only its
                    // children are added, not the peer itself.
                    var peer = new FrameworkElementAutomationPeer(contentPresenter);
                    List<AutomationPeer> children = peer.GetChildren();

                    // ReSharper disable once InvertIf
                    if (children != null)
                    {
                        // The base list can be null when the item has no children of its own, so
                        // the content's list is used directly.
                        if (result == null)
                        {
                            result = children;
                        }
                        else
                        {
                            result.AddRange(children);
                        }
                    }
                }
            }

            return result;
        }


        private static readonly Func<TabControlExItemAutomationPeer, UIElement> m_GetWrapper;

        static TabControlExItemAutomationPeer()
        {
            // The method is looked up by name once and compiled into a delegate, so later calls
            // avoid a reflection invoke.
            MethodInfo originalMethod =
                    typeof(TabControlExItemAutomationPeer).GetMethod("GetWrapper",
                                                                     BindingFlags.Instance | BindingFlags.NonPublic);
            if (originalMethod != null)
            {
                var peerParameter = Expression.Parameter(typeof(TabControlExItemAutomationPeer), "peer");
                m_GetWrapper = Expression.Lambda<Func<TabControlExItemAutomationPeer, UIElement>>(
                                                                                Expression.Call(
                                                                                                peerParameter,
                                                                                                originalMethod),
                                                                                peerParameter).Compile();
            }
            else
            {
                // This fallback keeps GetChildrenCore working and leaves out the content children.
                m_GetWrapper = _ => null;
            }
        }
    }
}
