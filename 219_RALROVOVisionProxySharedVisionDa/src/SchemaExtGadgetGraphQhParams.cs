/*
 * Holds the flat set of values that SchemaExtGadgetGraph reads and writes as its "qh" child. These
 * are two strings, five triples of equip, group and number integers, a required value with a fixed
 * flag, and an interval length with a fixed flag. ReadFrom and WriteTo map each field one-to-one
 * onto an attribute with the same camel-case name, in the same order, with no conditions or
 * derived values. A new field needs both a read with a default and a write under an identical
 * attribute name, or it will not survive a save and load.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
    namespace VisualSchema
    {
        /// <summary>
        /// The Guid given here is what TypeId reports for this struct.
        /// </summary>
        [SerializationGuidAttribute("D69459FF-A7F4-42FA-AFA9-DFBA0CF6F493")]
        public struct SchemaExtGadgetGraphQhParams : IRalrovoSerializable
        {
            #region fields

            /// <summary>
            /// Both strings read as "" when missing, but a default-constructed struct holds null in
            /// them until ReadFrom runs.
            /// </summary>
            public String Description;
            public String QhUnits;

            /// <summary>
            /// Each of the five groups below is a triple of equip, group and number values sharing
            /// one prefix. Every one reads as 0 when missing, and each triple is read and written
            /// together in the same order.
            /// </summary>
            public Int32 QhDpEquip;
            public Int32 QhDpGroup;
            public Int32 QhDpNumber;

            public Int32 QhReqdDpEquip;
            public Int32 QhReqdDpGroup;
            public Int32 QhReqdDpNumber;

            public Int32 QhTimerDpEquip;
            public Int32 QhTimerDpGroup;
            public Int32 QhTimerDpNumber;

            public Int32 QhIntLengthDpEquip;
            public Int32 QhIntLengthDpGroup;
            public Int32 QhIntLengthDpNumber;

            public Int32 QhActLoadDpEquip;
            public Int32 QhActLoadDpGroup;
            public Int32 QhActLoadDpNumber;

            /// <summary>
            /// QhReqd pairs with QhReqdFixed, and QhIntervalLength with QhIntervalFixed. Both flags
            /// read as true when their attribute is missing, while a default-constructed struct has
            /// them false, so a fresh struct and one read from empty input differ.
            /// </summary>
            public Double QhReqd;
            public Boolean QhReqdFixed;

            public Int32 QhIntervalLength;
            public Boolean QhIntervalFixed;

            #endregion

            #region IRalrovoSerializable Members

            public string DefaultName
            {
                get { return "qhParams"; }
            }

            /// <summary>
            /// Reads every field and overwrites all previous values. Nothing is range-checked, so
            /// negative numbers or a zero interval length are kept exactly as stored.
            /// </summary>
            public void ReadFrom(IReader reader)
            {
                Description = reader.ReadValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "description", "");
                QhUnits = reader.ReadValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "qhUnits", "");

                QhDpEquip = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhDpEquip", 0);
                QhDpGroup = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhDpGroup", 0);
                QhDpNumber = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhDpNumber", 0);

                QhReqdDpEquip = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhReqdDpEquip", 0);
                QhReqdDpGroup = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhReqdDpGroup", 0);
                QhReqdDpNumber = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhReqdDpNumber", 0);

                QhTimerDpEquip = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhTimerDpEquip", 0);
                QhTimerDpGroup = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhTimerDpGroup", 0);
                QhTimerDpNumber = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhTimerDpNumber", 0);

                QhIntLengthDpEquip = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhIntLengthDpEquip", 0);
                QhIntLengthDpGroup = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhIntLengthDpGroup", 0);
                QhIntLengthDpNumber = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhIntLengthDpNumber", 0);

                QhActLoadDpEquip = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhActLoadDpEquip", 0);
                QhActLoadDpGroup = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhActLoadDpGroup", 0);
                QhActLoadDpNumber = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhActLoadDpNumber", 0);

                // Read as Double, so fractional required values survive the round trip.
                QhReqd = reader.ReadValueAsAttribute<Double>("http://dev.jalmedor.eu/vision-proxy", "qhReqd", 0);
                QhReqdFixed = reader.ReadValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "qhReqdFixed", true);

                QhIntervalLength = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhIntervalLength", 0);
                QhIntervalFixed = reader.ReadValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "qhIntervalFixed", true);
            }

            /// <summary>
            /// Looked up from the runtime type, which for this struct finds the Guid declared in
            /// its attribute.
            /// </summary>
            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            /// <summary>
            /// Writes every field in the same order and under the same names ReadFrom uses. This
            /// includes QhReqd and QhIntervalLength when their fixed flags are false.
            /// </summary>
            public void WriteTo(IWriter writer)
            {
                writer.WriteValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "description", Description);
                writer.WriteValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "qhUnits", QhUnits);

                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhDpEquip", QhDpEquip);
                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhDpGroup", QhDpGroup);
                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhDpNumber", QhDpNumber);

                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhReqdDpEquip", QhReqdDpEquip);
                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhReqdDpGroup", QhReqdDpGroup);
                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhReqdDpNumber", QhReqdDpNumber);

                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhTimerDpEquip", QhTimerDpEquip);
                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhTimerDpGroup", QhTimerDpGroup);
                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhTimerDpNumber", QhTimerDpNumber);

                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhIntLengthDpEquip", QhIntLengthDpEquip);
                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhIntLengthDpGroup", QhIntLengthDpGroup);
                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhIntLengthDpNumber", QhIntLengthDpNumber);

                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhActLoadDpEquip", QhActLoadDpEquip);
                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhActLoadDpGroup", QhActLoadDpGroup);
                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhActLoadDpNumber", QhActLoadDpNumber);

                writer.WriteValueAsAttribute<Double>("http://dev.jalmedor.eu/vision-proxy", "qhReqd", QhReqd);
                writer.WriteValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "qhReqdFixed", QhReqdFixed);

                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "qhIntervalLength", QhIntervalLength);
                writer.WriteValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "qhIntervalFixed", QhIntervalFixed);
            }

            #endregion
        }
    }
}
