/*
 * Builds a variable predicate from one plain test. The same function judges both library elements
 * and variable models. The interactive forms also return a subscription that runs the given action
 * when the chosen sensitivity property changes.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.ApplicationModel.Infrastructure;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal class SimpleVariablePredicate : VariableGenericPredicate
    {
        public SimpleVariablePredicate(String key,
            Func<object, bool> vmLibElPredicate,
            PropertyDefinitionBase sensitivityProperty)
            :base(key)
        {
            // Both plain predicates forward to the supplied test, so library elements and variable
            // models are judged by the same function.
            m_LibElPredicate = libraryElement => vmLibElPredicate(libraryElement);
            m_VmPredicate = variableModel => vmLibElPredicate(variableModel);
            // For a variable model, the tuple holds the test result and the handle returned by
            // registering a property-changed handler for the sensitivity property's name. Each
            // change then runs the action.
            m_VmIPredicate = (variableModel, action) =>
                new Tuple<bool, IDisposable>(vmLibElPredicate(variableModel),
                    variableModel.AddPropertyChangedHandler(_ => action(), sensitivityProperty.Name));
            // Library elements are watched through the global PropertyChangedEvent on the
            // publisher thread. The filter passes only events whose element is this exact instance
            // and whose property is the sensitivity property.
            m_LibElIPredicate = (libraryElement, action) =>
                new Tuple<bool, IDisposable>(vmLibElPredicate(libraryElement),
                    ApplicationEvents.PropertyChangedEvent.Subscribe(_ => action(), ThreadOption.PublisherThread,
                        args => args.Item1 == libraryElement && args.Item2 == sensitivityProperty));
        }
    }
}
