/*
 * Models an alarm-status gadget of an LCD menu: variable references, display texts for the alarm
 * states, labels for the acknowledge and memory-reset actions, and an optional text and string
 * format, all kept as plain properties. The constructor fills the five text properties with
 * defaults. ReadFrom lets the base class read first and then assigns each serialized property from
 * an element in the esglcd namespace. WriteTo emits the non-null properties and hands over to the
 * base class last. Adding a serialized property means touching its element constant, ReadFrom and
 * WriteTo together.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets
{
    public class AlarmStatus : LcdMenuGadget
    {
        /// <summary>
        /// Returned by DefaultName; no other member here uses it.
        /// </summary>
        public new const string XML_ELEMENT_alarmStatus = "alarmStatus";

        /// <summary>
        /// Element names for the three serialized variable references; ReadFrom and WriteTo both
        /// handle them in the order acknowledge, reset, alarm status.
        /// </summary>
        public new const string XML_ELEMENT_alarmStatusVariable = "alarmStatusVariable";

        public new const string XML_ELEMENT_resetVariable = "resetVariable";

        public new const string XML_ELEMENT_acknowledgeVariable = "acknowledgeVariable";
    

        /// <summary>
        /// Element names for the three state texts, each paired with a DEFAULT_ constant below.
        /// </summary>
        public new const string XML_ELEMENT_activeAlarmText = "activeAlarmText";

        public new const string XML_ELEMENT_alarmAcknowledgedText = "alarmAcknowledgedText";

        public new const string XML_ELEMENT_alarmMemoryText = "alarmMemoryText";


        /// <summary>
        /// Element names for the two action labels.
        /// </summary>
        public new const string XML_ELEMENT_actionAlarmAcknowledge = "actionAlarmAcknowledge";

        public new const string XML_ELEMENT_actionAlarmMemoryReset = "actionAlarmMemoryReset";
        

        /// <summary>
        /// Defaults for the state texts. The constructor assigns them, and ReadFrom passes them as
        /// the fallback argument, so an absent element gives the same value a new instance has.
        /// </summary>
        public new const string DEFAULT_ActiveAlarmText = "ACK";

        public new const string DEFAULT_AlarmAcknowledgedText = "QUIT";

        public new const string DEFAULT_AlarmMemoryText = "MEM";


        /// <summary>
        /// Defaults for the action labels; the acknowledge label and the active-alarm text share
        /// the value "ACK" but remain separate properties and elements.
        /// </summary>
        public new const string DEFAULT_ActionAlarmAcknowledge = "ACK";

        public new const string DEFAULT_ActionAlarmMemoryReset = "RST";


        public Uri AlarmVariableReference { get; set; }


        /// <summary>
        /// Read from and written to the alarmStatusVariable element; null when that element is
        /// absent.
        /// </summary>
        public Uri AlarmStatusVariableReference { get; set; }

        public Uri ResetVariableReference { get; set; }

        public Uri AcknowledgeVariableReference { get; set; }

        
        /// <summary>
        /// Text and StringFormat get no default, so both stay null on a new instance and are
        /// written only after being set.
        /// </summary>
        public string Text { get; set; }

        public string StringFormat { get; set; }


        public string ActiveAlarmText { get; set; }

        public string AlarmAcknowledgedText { get; set; }

        public string AlarmMemoryText { get; set; }


        public string ActionAlarmAcknowledge { get; set; }

        public string ActionAlarmMemoryReset { get; set; }


        /// <summary>
        /// Sets only the five text properties; the Uri references, Text and StringFormat remain
        /// null.
        /// </summary>
        public AlarmStatus()
        {
            // Defaults
            ActiveAlarmText = DEFAULT_ActiveAlarmText;
            AlarmAcknowledgedText = DEFAULT_AlarmAcknowledgedText;
            AlarmMemoryText = DEFAULT_AlarmMemoryText;
            ActionAlarmAcknowledge = DEFAULT_ActionAlarmAcknowledge;
            ActionAlarmMemoryReset = DEFAULT_ActionAlarmMemoryReset;
        }

        public override string DefaultName
        {
            get
            {
                return XML_ELEMENT_alarmStatus;
            }
        }

        /// <summary>
        /// Lets the base class read its part first, then overwrites every property of this class
        /// except AlarmVariableReference. Values set before the call are therefore replaced even
        /// when their element is missing.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // Text and string format
            Text = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text, null);
            StringFormat = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_stringFormat, null);


            // Alarm status text
            ActiveAlarmText = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_activeAlarmText, DEFAULT_ActiveAlarmText);
            AlarmAcknowledgedText = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_alarmAcknowledgedText, DEFAULT_AlarmAcknowledgedText);
            AlarmMemoryText = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_alarmMemoryText, DEFAULT_AlarmMemoryText);


            // Alarm action text
            ActionAlarmAcknowledge = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_actionAlarmAcknowledge, DEFAULT_ActionAlarmAcknowledge);
            ActionAlarmMemoryReset = reader.ReadValueAsElement<string>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_actionAlarmMemoryReset, DEFAULT_ActionAlarmMemoryReset);


            // Variable
            AcknowledgeVariableReference = reader.ReadValueAsElement<Uri>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_acknowledgeVariable, null);
            ResetVariableReference = reader.ReadValueAsElement<Uri>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_resetVariable, null);
            AlarmStatusVariableReference = reader.ReadValueAsElement<Uri>(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_alarmStatusVariable, null);
        }

        /// <summary>
        /// Writes this gadget's elements before calling base.WriteTo, whereas ReadFrom lets the
        /// base read first. A property set to null is skipped. For ActiveAlarmText the next
        /// ReadFrom then returns the default "ACK", not null, so a cleared status text does not
        /// survive a save and reload.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            // Text and string format
            if (Text != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_text, Text);
            }

            if (StringFormat != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_stringFormat, StringFormat);
            }


            // Alarm status Text
            if (ActiveAlarmText != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_activeAlarmText, ActiveAlarmText);
            }

            if (AlarmAcknowledgedText != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_alarmAcknowledgedText, AlarmAcknowledgedText);
            }

            if (AlarmMemoryText != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_alarmMemoryText, AlarmMemoryText);
            }



            // Acton Text
            if (ActionAlarmAcknowledge != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_actionAlarmAcknowledge, ActionAlarmAcknowledge);
            }

            if (ActionAlarmMemoryReset != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_actionAlarmMemoryReset, ActionAlarmMemoryReset);
            }



            // Variable references
            if (AcknowledgeVariableReference != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_acknowledgeVariable, AcknowledgeVariableReference);
            }

            if (ResetVariableReference != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_resetVariable, ResetVariableReference);
            }

            if (AlarmStatusVariableReference != null)
            {
                writer.WriteValueAsElement(Definitions.XML_ESGLCD_NAMESPACE, XML_ELEMENT_alarmStatusVariable, AlarmStatusVariableReference);
            }

            // Base elements come after all of this gadget's own elements in the output.
            base.WriteTo(writer);
        }
    }
}
