/*
 * Writes the node's current input values back into the tankDoc and globalDoc XML documents and
 * reads the stored counter and phase start time into outputs. XML parameter elements are matched
 * to terminals by composed names such as tank_{name}_{param}_{no} or global_{name}. A parameter or
 * node with no counterpart sets xml_error to true and is skipped, so the rest still saves. None of
 * these methods resets xml_error or writes a document to disk. WriteLogMessage appends lines to a
 * per-tank log file through a writer kept open in the sw field, and VirtualClone copies the node.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

using System.Xml;
using System.IO;

namespace RALROVO.AlvoTix.FBDAdvancedControl
{
    public partial class C201_TORRIRENTankSupervisionNode : FunctionNode
    {
        /// <summary>
        /// Save PID settings to the XML file
        /// </summary>
        private void SavePID()
        {

            // Example: a PID element with name A and no 1, holding a parameter element named B,
            // reads input tank_A_B_1; every PID and parameter element needs its name, no and value
            // attributes, since a missing one throws.
            XmlNodeList pids = tankDoc.DocumentElement.SelectNodes("PID");

            foreach (XmlNode pid in pids)
            {
                String name = pid.Attributes["name"].Value;
                String pid_number = pid.Attributes["no"].Value;
                XmlNodeList parameters = pid.SelectNodes("parameter");

                foreach (XmlNode parameter in parameters)
                {
                    String param_name = parameter.Attributes["name"].Value;
                    String fbd_name = String.Format("tank_{0}_{1}_{2}", name, param_name, pid_number);

                    // A composed name with no input terminal is reported through xml_error instead
                    // of being thrown.
                    if (Inputs[fbd_name] == null) 
                    {
                        this.Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                        continue;
                    }

                    // Values are stored in invariant XML form, so 0.5 is written as "0.5" whatever
                    // the system culture.
                    parameter.Attributes["value"].Value = XmlConvert.ToString(Inputs[fbd_name].Variable.GetDoubleValue());

                } 
            }    
        }

        /// <summary>
        /// Save time parameters to the XML file
        /// </summary>
        private void SaveSterTime()
        {
            XmlNodeList times = tankDoc.DocumentElement.SelectNodes("time");

            foreach (XmlNode time in times)
            {
                // Only time parameters whose name begins with the case-sensitive prefix STER are
                // saved here, as tank_{name}; stim_stf is handled by SavePhaseBegin.
                XmlNodeList parameters = time.SelectNodes("parameter[starts-with(@name, 'STER')]");

                foreach (XmlNode parameter in parameters)
                {

                    String parameter_name = parameter.Attributes["name"].Value;
                    String fbd_name = String.Format("tank_{0}", parameter_name);

                    if (Inputs[fbd_name] == null)
                    {
                        this.Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                        continue;
                    }
                    
                    parameter.Attributes["value"].Value = XmlConvert.ToString(Inputs[fbd_name].Variable.GetDoubleValue());
                }
            }
        }


        /// <summary>
        /// Save global parameters to the XML file
        /// </summary>
        private void SaveGlobal()
        {
            // Selects parameter elements one level below any child of the root; the grouping
            // element's name plays no part in the composed name global_{name}.
            XmlNodeList globals = globalDoc.DocumentElement.SelectNodes("*/parameter");

            foreach (XmlNode global in globals)
            {
                String global_name = global.Attributes["name"].Value;
                String fbd_name = String.Format("global_{0}", global_name);
  
                if(Inputs[fbd_name] == null )
                {
                    this.Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    continue;
                }

                // Numbers, Int64 included, go through GetDoubleValue and XmlConvert, so an Int64
                // of 5 is stored as "5"; other variable types use their ToString text.
                if (Inputs[fbd_name].Variable is DoubleVariable || Inputs[fbd_name].Variable is Int64Variable)
                {
                    global.Attributes["value"].Value = XmlConvert.ToString(Inputs[fbd_name].Variable.GetDoubleValue());
                }
                else
                {
                    global.Attributes["value"].Value = Inputs[fbd_name].Variable.ToString();
                }
            }
        }


        /// <summary>
        /// Save the value of the STER COUNT variable into XML file
        /// </summary>
        private void SaveSterCount()
        {
            String commonPath = @"counters/parameter[@name='ster_count']";

            XmlNode ster_counter = tankDoc.DocumentElement.SelectSingleNode(commonPath);
            
            // A missing counter element or value attribute is reported and leaves the document
            // unchanged.
            if(ster_counter == null || ster_counter.Attributes["value"] == null)
            {
                this.Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                return;
            }

            // SaveSterCount and LoadSterCount round-trip the counter between input tank_STER_COUNT
            // and output tank_STER_COUNT_out through the same element.
            ster_counter.Attributes["value"].Value = XmlConvert.ToString(this.Inputs["tank_STER_COUNT"].Variable.GetDoubleValue());
        }

        /// <summary>
        /// Load the value of the STER COUNT variable from the XML file
        /// </summary>
        private void LoadSterCount()
        {
            String commonPath = @"counters/parameter[@name='ster_count']";

            XmlNode ster_counter = tankDoc.DocumentElement.SelectSingleNode(commonPath);

            if (ster_counter == null || ster_counter.Attributes["value"] == null)
            {
                this.Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                return;
            }
            this.Outputs["tank_STER_COUNT_out"].Variable.SetDoubleValue(XmlConvert.ToDouble(ster_counter.Attributes["value"].Value), ValueAttributes.NowAndGood);
        }


        /// <summary>
        /// Save the time when phase begins
        /// </summary>
        private void SavePhaseBegin()
        {
            String commonPath = @"time/parameter[@name='stim_stf']";

            XmlNode phase_begin = tankDoc.DocumentElement.SelectSingleNode(commonPath);

            if (phase_begin == null || phase_begin.Attributes["value"] == null)
            {
                this.Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                return;
            }

            // The as cast yields null unless tank_stim_stf holds a DateTimeVariable, and the next
            // call then throws, so that input must be a date-time variable.
            DateTimeVariable var = this.Inputs["tank_stim_stf"].Variable as DateTimeVariable;
            phase_begin.Attributes["value"].Value = var.GetStringForStorage();
        }



        /// <summary>
        /// Load the time when phase begins
        /// </summary>
        private void LoadPhaseBegin()
        {
            String commonPath = @"time/parameter[@name='stim_stf']";

            XmlNode phase_begin = tankDoc.DocumentElement.SelectSingleNode(commonPath);
            if (phase_begin == null || phase_begin.Attributes["value"] == null)
            {
                this.Outputs["xml_error"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                return;
            }

            DateTimeVariable var = this.Outputs["tank_stim_stf_out"].Variable as DateTimeVariable;
            // The stored text is parsed as a 64-bit integer, so what SavePhaseBegin writes must be
            // accepted by XmlConvert.ToInt64 to load back; output tank_stim_stf_out must also be a
            // DateTimeVariable.
            var.SetInt64Value(XmlConvert.ToInt64(phase_begin.Attributes["value"].Value), ValueAttributes.NowAndGood);
        }

        public void WriteLogMessage(String message)
        {
            // Only IOException is swallowed, so a failed log write is dropped silently, while
            // other exception types reach the caller.
            try
            {
                // Example: definitionPath "P" and tankDescription "T" give "P_T_settings.log",
                // opened in append mode.
                String fName = definitionPath + "_" + this.tankDescription + "_settings.log";

                if (sw == null)
                {
                    sw = new StreamWriter(fName, true);
                    sw.AutoFlush = true;
                }
                // When the open file's name differs from fName, the writer is closed and reopened
                // on fName.
                if (sw.BaseStream is FileStream && (sw.BaseStream as FileStream).Name != fName)
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }

                    sw = new StreamWriter(fName, true);
                    sw.AutoFlush = true;
                }

                sw.WriteLine(message);
                sw.AutoFlush = true;
            }
            catch (IOException) { }
        }


        #region FunctionNode Implementation
        /// <summary>
        /// Create the subclass of FunctionNode wanted. All terminals have to be cloned
        /// as well.
        /// </summary>
        /// <param name="guid">Guid for the new node</param>
        /// <returns>Clone node</returns>
        public override FunctionNode VirtualClone(Guid guid)
        {
            // Only the terminals are copied from this node; no other field, such as the log
            // writer, is passed on here.
            C201_TORRIRENTankSupervisionNode node = new C201_TORRIRENTankSupervisionNode(guid);
            base.CopyTerminals(node);
            return (node);
        }
        #endregion
    }
}
