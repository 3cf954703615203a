/*
 * Wraps a RuntimeValueAttributes, which carries a timestamp and a quality. Its static properties
 * build common presets.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
    public struct ValueAttributes
    {
        public RuntimeValueAttributes RuntimeAttributes;
        public ValueAttributes(RuntimeValueAttributes runtime_attrs)
        {
            RuntimeAttributes = runtime_attrs;
        }
        public void SaveToXML(XmlWriter text_writer)
        {
            RuntimeAttributes.SaveToXML(text_writer);
        }

        /// <summary>
        /// Each read builds a new value with the current UTC time, so two reads can carry different
        /// timestamps.
        /// </summary>
        public static ValueAttributes NowAndGood { get { return new ValueAttributes(new RuntimeValueAttributes(DateTime.UtcNow, ValueQuality.Good)); } }
        public static ValueAttributes NowAndGoodManual { get { return new ValueAttributes(new RuntimeValueAttributes(DateTime.UtcNow, ValueQuality.GoodManual)); } }
        /// <summary>
        /// DateTime.MinValue with Bad quality marks a value that has never had a valid update.
        /// </summary>
        public static ValueAttributes MinAndBad { get { return new ValueAttributes(new RuntimeValueAttributes(DateTime.MinValue, ValueQuality.Bad)); } }
    }
}
