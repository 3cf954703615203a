/*
 * Collects IAction handlers for a diagram object from three scopes and lets callers look one up by
 * interface. ResolveActions concatenates three lists in this order: the object's local
 * ActionsProperty value, the list registered for its type or nearest base type in its
 * DiagramComponent, and the list registered globally for its exact type. ResolveActionInterface
 * then returns the first entry that implements the wanted interface, so earlier scopes win. The
 * setters write into those same three stores through PropertyResolverBase. The Add variants
 * prepend, so newly added actions are found before older ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Windows;
using RALROVO.Diagrams.Wpf.XmlHelpers;
using System.Xml.Serialization;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation;

namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// The generic argument selects the per-value-type tables in the base class, so action lists
    /// are stored apart from other resolved values such as adorner lists.
    /// </summary>
    public sealed class ActionsResolver : PropertyResolverBase<List<IAction>>
    {
        #region IAction interfaces resolving

        /// <summary>
        /// resolving mechanism for IAction interfaces.
        /// Interface supplied as a parameter information about wanted IAction certain interface
        /// DependencyObject supplied as a parameter is a input dependency object used in searching 
        /// IAction interface implementations.It goes through IAction tables : property local, diagram scope and Type scope,
        /// special resolving method is called for every type table.
        /// </summary>
        /// <param name="interfaceType">Type of interface wanted</param>
        /// <param name="o">Input dependency object</param>
        public static object ResolveActionInterface(Type interfaceType, DependencyObject o)
        {
            object result = null;
            List<IAction> actions = null;
            // Non-interface types are rejected with an exception. A null result means no resolved
            // action implements the interface.
            if (interfaceType.IsInterface)
            {
                actions = ActionsResolver.ResolveActions(o);
                foreach (object action in actions)
                {
                    // Matching uses the interface's simple name through GetInterface, and the
                    // first match wins, so a local action shadows diagram-scoped and global ones.
                    if (action != null && action.GetType().GetInterface(interfaceType.Name) != null)
                    {
                        result = action;
                        break;
                    }
                }
            }
            else
                throw new Exception("this method accepts only type of interface in parameter interfaceType");


            return result;
        }
        /// <summary>
        /// generic form of resolving method, used for finding implementations of IAction derived interfaces
        /// </summary>
        /// <typeparam name="T">type of interface wanted</typeparam>
        /// <param name="o">input object</param>
        public static T ResolveAction<T>(DependencyObject o) where T : class, IAction
        {
            // Returns null when nothing matches, and also when the found object does not cast to
            // T.
            return ResolveActionInterface(typeof(T), o) as T;
        }

        /// <summary>
        /// ResolveActions returns all implementatons of IAction interface, type tables, local tables, diagram specific tables
        /// </summary>
        /// <param name="o">Input object</param>
        public static List<IAction> ResolveActions(DependencyObject o)
        {
            // A fresh list is built on each call, so callers can modify it without changing any
            // stored list.
            List<IAction> lst = new List<IAction>();
            List<IAction> actions = null;
            // Only a local value that differs from the property's metadata default counts here. An
            // unset property yields null and adds nothing.
            actions = ResolveLocalValue(DiagramComponent.ActionsProperty, o);
            if (actions != null)
                lst.AddRange(actions);
            // Diagram scope walks the object's type and its base types and takes the first
            // registered list. It yields nothing when the object's parent is not a
            // DiagramTreeLayer with a tree.
            actions = ResolveDiagramTypeValue(o);
            if (actions != null)
                lst.AddRange(actions);
            // Global scope matches the exact runtime type only, without walking base types.
            actions = ResolveTypeValue(o);
            if (actions != null)
                lst.AddRange(actions);

            return lst;
        }
        #endregion

        #region IAction interfaces Static setter

        /// <summary>
        /// Builds actions in a fixed order regardless of how the mask was combined. For example,
        /// Move|Select gives [MoveAction, SelectAction], and an empty mask gives an empty list.
        /// Each call creates new instances, so separate registrations never share action objects.
        /// </summary>
        private static List<IAction> CreateActionsList(DefaultActions actionsMask)
        {
            List<IAction> actions = new List<IAction>();
            if ((actionsMask & DefaultActions.Move) > 0)
                actions.Add(new MoveAction());
            if ((actionsMask & DefaultActions.Delete) > 0)
                actions.Add(new DeleteAction());
            if ((actionsMask & DefaultActions.Zoom) > 0)
                actions.Add(new ZoomAction());
            if ((actionsMask & DefaultActions.Resize) > 0)
                actions.Add(new ResizeAction());
            if ((actionsMask & DefaultActions.RubberBand) > 0)
                actions.Add(new RubberBandAction());
            if ((actionsMask & DefaultActions.Select) > 0)
                actions.Add(new SelectAction());
            if ((actionsMask & DefaultActions.Scale) > 0)
                actions.Add(new ScaleAction());
            if ((actionsMask & DefaultActions.Rotate) > 0)
                actions.Add(new RotateAction());

            return actions;
        }

        public static void SetActions(Type t, DefaultActions actionsMask)
        {
            // Replaces any global list for exactly this type. SetValue throws if t does not derive
            // from DependencyObject.
            SetValue(t, CreateActionsList(actionsMask));
        }
        public static void AddActions(Type t, DefaultActions actionsMask)
        {
            var valueInMapper = GetValue(t);
            // When nothing is registered yet, a new list is stored. Otherwise the stored list is
            // changed in place with the new actions inserted at index 0, so ResolveActionInterface
            // finds them before older ones.
            if (valueInMapper == null)
            {
                valueInMapper = new List<IAction>(CreateActionsList(actionsMask));
                SetValue(t, valueInMapper);
            }
            else
                valueInMapper.InsertRange(0, CreateActionsList(actionsMask));
        }
        public static void SetActions(DependencyObject o, DefaultActions actionsMask)
        {
            // Stored as the object's local ActionsProperty value, which ResolveActions checks
            // before any type-based table.
            SetValue(DiagramComponent.ActionsProperty, o, CreateActionsList(actionsMask));
        }

        public static void SetActions(Type t, List<IAction> actions)
        {
            // The list is copied, so later changes to the caller's list do not alter the
            // registration.
            SetValue(t, new List<IAction>(actions));
        }

        public static void SetActions(DiagramComponent dc, Type t, List<IAction> actions)
        {
            // Registers for one diagram only. Throws when dc is null or when t is neither
            // FrameworkElement nor a subclass of it.
            SetValue(dc, t, new List<IAction>(actions));
        }

        public static void AddActions(DiagramComponent dc, Type t, List<IAction> actions)
        {
            var valueInMapper = GetValue(dc, t);
            // Follows the same prepend rule as the global AddActions, but in dc's table. The
            // caller's list object itself is never stored.
            if (valueInMapper == null)
            {
                valueInMapper = new List<IAction>(actions);
                SetValue(dc, t, valueInMapper);
            }
            else
                valueInMapper.InsertRange(0, actions);
        }

        public static void ReplaceActions(DiagramComponent dc, Type t, List<IAction> actions)
        {
            var valueInMapper = GetValue(dc, t);
            if (valueInMapper == null)
            {
                valueInMapper = new List<IAction>(actions);
                SetValue(dc, t, valueInMapper);
            }
            else
                valueInMapper.InsertRange(0, actions);
        }
        public static void SetActions(DependencyObject o, List<IAction> actions)
        {
            SetValue(DiagramComponent.ActionsProperty, o, new List<IAction>(actions));
        }

        public static void AddActions(DependencyObject o, List<IAction> actions)
        {
            // Reads the raw property value, which may be the metadata default rather than a local
            // value. A null value starts a new local list; otherwise the actions are prepended.
            var valueInMapper = GetValue(DiagramComponent.ActionsProperty, o);
            if (valueInMapper == null)
            {
                valueInMapper = new List<IAction>(actions);
                SetValue(DiagramComponent.ActionsProperty, o, valueInMapper);
            }
            else
                valueInMapper.InsertRange(0, actions);
        }
        #endregion
    }
}
