/*
 * Turns the model into the semicolon-separated text of an EDE file. GetEDE takes its columns from
 * the model's used parameters and writes six padded header lines, the mandatory/optional row and
 * the column-name row. Then, for each device, it writes one device row from FillDevice followed by
 * one row per variable. Both row kinds walk the same parameter array, so each data row has one
 * field per column in the same order.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Globalization;

namespace RALROVO.Bacnet.Ede.Export {
    public class ExportEde {

        private Model m_Model;

        public ExportEde(Model model) {
            //Create the class by giving the according model
            this.m_Model = model;
        }

        /// <summary>
        /// Writes one header line padded with semicolons up to paramCount fields, counting each
        /// argument as one filled field; e.g. paramCount 5 with one argument appends four ';'. A
        /// call with no arguments passes an empty array and gets the full padding.
        /// </summary>
        private static void AppendHeader(StringBuilder ede, int paramCount, string format, params object[] parameters) {
            ede.AppendFormat(CultureInfo.InvariantCulture, format, parameters);
            if (parameters != null) {
                paramCount -= parameters.Length;
            }

            while (paramCount-- > 0) {
                ede.Append(';');
            }
            ede.AppendLine();
        }

        public string GetEDE() {
            string mandatory_row = string.Empty;
            string topPartDesc = string.Empty;
            var usedParameters = m_Model.GetUsedParameters().ToArray();
            int paramCount = 0;
            //Control for delivering an empty row if no data will be supported
            if (m_Model.GetAllVariables().Count != 0) {
                // With no variables in the model, both rows stay empty and paramCount stays 0, so
                // the header lines are unpadded and two blank lines follow them.
                mandatory_row = "#";
                topPartDesc = "#";
                //Create mandatory head line with the keywords from the reference list
                foreach (var subDevParam in usedParameters) {
                    paramCount++;
                    topPartDesc += subDevParam.Name + ";";
                    mandatory_row += subDevParam.Mandatory ? "mandatory;" : "optional;";

                }
            }
            //Create the header information part of an EDE file
            var ede = new StringBuilder();
            AppendHeader(ede, paramCount, "#Engineering-Data-Exchange");
            AppendHeader(ede, paramCount, "PROJECT_NAME;\"{0}\"", m_Model.ProjectName);
            AppendHeader(ede, paramCount, "VERSION_OF_REFERENCEFILE;{0}", 1);
            AppendHeader(ede, paramCount, "TIMESTAMP_OF_LAST_CHANGE;{0}", m_Model.TimeStampOfChange.ToString("dd.MM.yy"));
            AppendHeader(ede, paramCount, "AUTHOR_OF_LAST_CHANGE;{0}", m_Model.AuthorOfLastChange);
            AppendHeader(ede, paramCount, "VERSION_OF_LAYOUT;{0}", 2);
            ede.AppendLine(mandatory_row);
            ede.AppendLine(topPartDesc);
            //Write the variables line by line for the chosen device.

            foreach (var device in m_Model.Devices) {
                this.FillDevice(device, ede, usedParameters);
                foreach (var variable in device.Variables) {
                    foreach (var param in usedParameters) {
                        SDParameter setParam;
                        // Values are found by parameter name. String-typed values are quoted and
                        // other values are written as stored, while a missing parameter leaves an
                        // empty field so later columns keep their place.
                        if (variable.Params.TryGetValue(param.Name, out setParam)) {
                            if (setParam.Definition.Type == SDParamDefinition.ParamType.@string)
                                ede.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\";", setParam.Value);
                            else
                                ede.Append(setParam.Value + ";");
                        } else {
                            ede.Append(';');
                        }
                    }
                    ede.AppendLine();
                }
            }

            return ede.ToString();
        }

        //Fills a device
        private void FillDevice(Device device, StringBuilder ede, SDParamDefinition[] usedParameters) {
            // Only the five device columns get content, and every other used parameter yields an
            // empty field. Both instance columns hold the device instance, and the object type
            // column holds a fixed value.
            foreach (var subDevParam in usedParameters) {
                var content = string.Empty;
                if (subDevParam.Name == (SDParamDefinition.KeyName.Name)) {
                    content = "\"" + device.KeyName + "\"";
                }

                else if (subDevParam == SDParamDefinition.DeviceObjInstance) {
                    content = XmlConvert.ToString(device.DeviceObjectInstance);
                }

                else if (subDevParam == SDParamDefinition.ObjectName) {
                    content = "\"" + device.ObjectName + "\"";
                }

                else if (subDevParam == SDParamDefinition.ObjectType) {
                    content = "8";
                }

                else if (subDevParam == SDParamDefinition.ObjectInstance) {
                    content = XmlConvert.ToString(device.DeviceObjectInstance);
                }
                ede.Append(content + ";");

            }
            ede.AppendLine();
        }
    }
}
