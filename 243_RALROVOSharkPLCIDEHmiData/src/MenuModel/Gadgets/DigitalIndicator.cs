/*
 * Gadget that links display text, a format string and optional value-to-state mappings to a
 * referenced variable, and stores them as elements in the LCD XML namespace. ReadFrom lets the
 * base class read its data first and then reads each element of its own. WriteTo writes only the
 * elements that are set and calls the base class last. A value that is null when written has no
 * element, so reading that data back yields no value for it.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets
{
    public class DigitalIndicator : LcdMenuGadget
    {
        public string Text { get; set; }
        public string StringFormat { get; set; }
        public Uri VariableReference { get; set; }
        public ValueStateMappings ValueStateMappings { get; set; }

        private const string XML_ELEMENT_digitalIndicator = "digitalIndicator";

        public DigitalIndicator()
        { }

        public override string DefaultName { get { return XML_ELEMENT_digitalIndicator; } }

        public override void ReadFrom( IReader reader )
        {
            base.ReadFrom( reader );

            Text = reader.ReadValueAsElement<string>( Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text );

            StringFormat = reader.ReadValueAsElement<string>( Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_stringFormat );

            // OfType drops entries that are null or not ValueStateMapping, so a list made only of
            // such entries counts as empty.
            var mappings = reader.ReadListOfObjects<ValueStateMapping>( Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_valueStateMappings ).OfType<ValueStateMapping>();

            // A missing or empty list leaves ValueStateMappings null instead of an empty
            // collection; WriteTo also skips an empty collection, so zero mappings are stored as
            // no element at all.
            if ( mappings.Any() )
            {
                ValueStateMappings = new ValueStateMappings( mappings );
            }
            else
            {
                ValueStateMappings = null;
            }

            VariableReference = reader.ReadValueAsElement<Uri>( Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_variable );
        }

        public override void WriteTo( IWriter writer )
        {
            if ( Text != null )
            {
                writer.WriteValueAsElement( Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text, Text );
            }

            if ( StringFormat != null )
            {
                writer.WriteValueAsElement( Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_stringFormat, StringFormat );
            }

            // Both the null case and a count of zero are checked, because a collection can be
            // assigned directly with no entries.
            if ( ValueStateMappings != null && ValueStateMappings.Count > 0 )
            {
                writer.WriteListOfObjects( Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_valueStateMappings, ValueStateMappings );
            }

            if ( VariableReference != null )
            {
                writer.WriteValueAsElement( Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_variable, VariableReference );
            }

            base.WriteTo( writer );
        }
    }
}
