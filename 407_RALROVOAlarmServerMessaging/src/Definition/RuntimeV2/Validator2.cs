/*
 * Checks a RuntimeDefinition for variables of unknown type and adds a text message to the
 * definition's Errors list for each one found. Any Variable whose Type is still Invalid is
 * reported on its own. A send, linear or binding reaction is reported when one of its resolved
 * children is such a variable. Reactions skip delay children, accept Boolean variables, and pass
 * Collection or Channel variables without a message.
 */
using System;
using System.Collections.Generic;

using RALROVO.Core.VisitorPattern;

namespace RALROVO.AlarmServer.Messaging.Definition.RuntimeV2
{
    class Validator2 : VisitorBase
    {
        private RuntimeDefinition m_definition;
        private List<NodeBase> m_NodesToProcess;

        /// <summary>
        /// The definition given here is also the one whose Errors list receives the messages.
        /// </summary>
        public Validator2(RuntimeDefinition def, List<NodeBase> ntp)
            : base(true)
        {
            m_definition = def;
            m_NodesToProcess = ntp;
        }

        public void OnVisited(Variable o)
        {
            if (o.Type == VariableType.Invalid)
                m_definition.Errors.Add(string.Format("variable {0} is of unknown type", o.Id));
        }
        /// <summary>
        /// ReactionDelay children are skipped, Boolean variables pass, and the first Invalid
        /// variable adds one message and stops the loop. So a reaction is reported at most once,
        /// even when it has several bad children.
        /// </summary>
        public void OnVisited(SendReaction o)
        {
            foreach (var x in o.ChildrenResolved)
            {
                if (x is ReactionDelay) continue;
                if (x is Variable)
                {
                    if (((Variable)x).Type == VariableType.Boolean) continue;
                    if (((Variable)x).Type == VariableType.Invalid)
                    {
                        m_definition.Errors.Add(string.Format("node {0} contains variable of unknown type {1}", o.Id, x.Id));
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same child rules as the SendReaction overload.
        /// </summary>
        public void OnVisited(LinearReaction o)
        {
            foreach (var x in o.ChildrenResolved)
            {
                if (x is ReactionDelay) continue;
                if (x is Variable)
                {
                    if (((Variable)x).Type == VariableType.Boolean) continue;
                    if (((Variable)x).Type == VariableType.Invalid)
                    {
                        m_definition.Errors.Add(string.Format("node {0} contains variable of unknown type {1}", o.Id, x.Id));
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same child rules again. A child that is not a Variable is never reported.
        /// </summary>
        public void OnVisited(ReactionBinding o)
        {
            foreach (var x in o.ChildrenResolved)
            {
                if (x is ReactionDelay) continue;
                if (x is Variable)
                {
                    if (((Variable)x).Type == VariableType.Boolean) continue;
                    if (((Variable)x).Type == VariableType.Invalid)
                    {
                        m_definition.Errors.Add(string.Format("node {0} contains variable of unknown type {1}", o.Id, x.Id));
                        break;
                    }
                }
            }
        }
    }
}
