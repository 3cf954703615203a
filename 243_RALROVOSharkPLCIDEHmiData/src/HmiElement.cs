/*
 * Holds the layout and behaviour data shared by every on-screen element and persists it as
 * attributes and child lists. The constructor starts with empty action and evaluator lists and
 * Left/Top alignment. ReadFrom and WriteTo first call the metadata base and then handle width,
 * height, both alignments and the two abstract-object lists, all in the namespace defined on
 * Index. Subclasses call base.ReadFrom and base.WriteTo before handling their own fields, so these
 * values are handled first.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class HmiElement : MetadataBase
    {
        public List<IAction> Actions { get; private set; }
        public List<IEvaluator> Evaluators { get; private set; }

        /// <summary>
        /// Width and Height are nullable, so an element can carry no fixed size at all.
        /// </summary>
        public Int32? Height;

        public HmiElement()
        {
            Actions = new List<IAction>();
            Evaluators = new List<IEvaluator>();
            // The DEFAULT_ fields below are set by instance field initializers, which run before
            // the constructor body, so they are already Left and Top when they are copied here.
            HorizontalAlignment = DEFAULT_HorizontalAlignment;
            VerticalAlignment = DEFAULT_VerticalAlignment;
        }

        public Int32? Width;

        public HorizontalAlignment HorizontalAlignment;
        public readonly HorizontalAlignment DEFAULT_HorizontalAlignment = HorizontalAlignment.Left;
        public VerticalAlignment VerticalAlignment;
        public readonly VerticalAlignment DEFAULT_VerticalAlignment = VerticalAlignment.Top;

        public const string XML_ATTRIBUTE_width = "width";
        public const string XML_ATTRIBUTE_height = "height";
        public const string XML_ATTRIBUTE_horizontalAlignment = "horizontalAlignment";
        public const string XML_ATTRIBUTE_verticalAlignment = "verticalAlignment";

        public const string XML_PROPERTY_actions = "actions";
        public const string XML_PROPERTY_evaluators = "evaluators";

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // Size is read as Int32? with no default argument, so a missing value is not turned
            // into a number here.
            Width = reader.ReadValueAsAttribute<Int32?>(Index.XML_NAMESPACE, XML_ATTRIBUTE_width);
            Height = reader.ReadValueAsAttribute<Int32?>(Index.XML_NAMESPACE, XML_ATTRIBUTE_height);

            // The DEFAULT_ fields are passed as the fallback alignments, so ReadFrom and the
            // constructor use the same defaults.
            HorizontalAlignment = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_horizontalAlignment, DEFAULT_HorizontalAlignment);
            VerticalAlignment = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_verticalAlignment, DEFAULT_VerticalAlignment);
            // Both lists are replaced, not appended to, and OfType drops any read object that is
            // not an IAction or IEvaluator.
            Actions = reader.ReadListOfAbstractObjects(Index.XML_NAMESPACE, XML_PROPERTY_actions).OfType<IAction>().ToList();
            Evaluators = reader.ReadListOfAbstractObjects(Index.XML_NAMESPACE, XML_PROPERTY_evaluators).OfType<IEvaluator>().ToList();
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute<Int32?>(Index.XML_NAMESPACE, XML_ATTRIBUTE_width, Width, null);
            writer.WriteValueAsAttribute<Int32?>(Index.XML_NAMESPACE, XML_ATTRIBUTE_height, Height, null);
            // The literals Left and Top passed here equal the DEFAULT_ fields used in ReadFrom and
            // must be kept in step with them.
            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_horizontalAlignment, HorizontalAlignment, HorizontalAlignment.Left);
            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_verticalAlignment, VerticalAlignment, VerticalAlignment.Top);
            // Empty lists are not written. On reading, ReadFrom still replaces both lists with
            // whatever the reader returns for the absent property.
            if (Actions.Count > 0)
            {
                writer.WriteListOfAbstractObjects(Index.XML_NAMESPACE, XML_PROPERTY_actions, Actions);
            }
            if (Evaluators.Count > 0)
            {
                writer.WriteListOfAbstractObjects(Index.XML_NAMESPACE, XML_PROPERTY_evaluators, Evaluators);
            }
        }
    }
}
