/*
 * One text-to-state pair, written as two attributes on an element named m: the text as t and the
 * integer state as s. Missing attributes read back as an empty string and state 0. As a struct it
 * is copied on assignment, so changing a copy leaves a mapping already stored in a list unchanged.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("BA5EF4C2-8553-4554-AA82-ACA67D90F3CF")]
    public struct TextToStateMapping : IRalrovoSerializable
    {
        public string Text;
        public int State;

        #region Serialization

        public TextToStateMapping(string text, int state)
        {
            Text = text;
            State = state;
        }

        public string DefaultName
        {
            get { return "m"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            Text = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "t","");
            State = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "s", 0);
            
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "t", Text);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "s", State);
        }

        #endregion
    }

       
    }
