/*
 * Adapts selector views over items, library elements or variable models into selector views over
 * their view wrappers via ViewHelpers.Wrap. Each call gives Wrap two lambdas: one maps a view back
 * to its model (WrappedItem or its Element), and one builds a view from a model. Every result is a
 * Lazy with isThreadSafe true, so the wrap is built once, on the first Value read, even across
 * threads.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using System;

namespace RALROVO.Core.Extensions
{
    public static class SelectorViewExtensions
    {
        /// <summary>
        /// Item views map back through WrappedItem.Element and are built from each item's GetRef().
        /// </summary>
        public static Lazy<ISelectorView<ItemView>> ToViewSelector(this ISelectorView<Item> inner)
        {
            return new Lazy<ISelectorView<ItemView>>(() => ViewHelpers.Wrap<ItemView, Item>(inner,
             (x) => x.WrappedItem.Element,
             (x) => new ItemView(x.GetRef())
             ), true);
        }

        public static Lazy<ISelectorView<LibraryElementView>> ToViewSelector(this ISelectorView<LibraryElement> inner)
        {
            return new Lazy<ISelectorView<LibraryElementView>>(() => ViewHelpers.Wrap<LibraryElementView, LibraryElement>(inner,
            (x) => x.WrappedItem.Element,
            (x) => new LibraryElementView(x.GetRef())
            ), true);
        }

        /// <summary>
        /// Variable views wrap the VariableModel directly, with no reference in between.
        /// </summary>
        public static Lazy<ISelectorView<VariableView>> ToViewSelector(this ISelectorView<VariableModel> inner)
        {
            return new Lazy<ISelectorView<VariableView>>(() => ViewHelpers.Wrap<VariableView, VariableModel>(inner,
            (x) => x.WrappedItem,
            (x) => new VariableView(x)
            ), true);
        }

        /// <summary>
        /// The inner Lazy's Value is read only inside the factory, so neither selector is created
        /// until the outer Value is first read.
        /// </summary>
        public static Lazy<ISelectorView<ItemView>> ToViewSelector(this Lazy<ISelectorView<Item>> inner)
        {
            return new Lazy<ISelectorView<ItemView>>(() => ViewHelpers.Wrap<ItemView, Item>(inner.Value,
             (x) => x.WrappedItem.Element,
             (x) => new ItemView(x.GetRef())
             ), true);
        }

        public static Lazy<ISelectorView<LibraryElementView>> ToViewSelector(this Lazy<ISelectorView<LibraryElement>> inner)
        {
            return new Lazy<ISelectorView<LibraryElementView>>(() => ViewHelpers.Wrap<LibraryElementView, LibraryElement>(inner.Value,
            (x) => x.WrappedItem.Element,
            (x) => new LibraryElementView(x.GetRef())
            ), true);
        }

        public static Lazy<ISelectorView<VariableView>> ToViewSelector(this Lazy<ISelectorView<VariableModel>> inner)
        {
            return new Lazy<ISelectorView<VariableView>>(() => ViewHelpers.Wrap<VariableView, VariableModel>(inner.Value,
            (x) => x.WrappedItem,
            (x) => new VariableView(x)
            ), true);
        }
    }
}
