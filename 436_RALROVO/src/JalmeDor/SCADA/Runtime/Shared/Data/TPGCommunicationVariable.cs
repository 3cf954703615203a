/*
 * Keeps a schedule-like TPGValue for a communication variable as separate input and output values,
 * plus a fallback value that replaces the input when an incoming value has bad quality and the
 * inherited use-default flag is set. Reads and writes go through GetTPGValue and SetTPGValue under
 * the inherited SyncRoot lock, and the scalar getters and setters throw. Storage covers only the
 * input value: it is written as a run of sibling XML elements with no root, and reading wraps the
 * text in a Value element before parsing. The #define DEBUG keeps the Debug.WriteLine call in
 * SetTPGValue compiled in every build.
 */
#define DEBUG
namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data {
    using System;
    using System.Globalization;
    using System.IO;
    using System.Xml;

    public class TPGCommunicationVariable : CommunicationVariable {
        /// <summary>
        /// Set from the Input selection, or taken from m_DefaultBadComm when the value arrives with
        /// bad quality and the use-default flag is on.
        /// </summary>
        private TPGValue m_input_value;
        private TPGValue m_output_value;
        /// <summary>
        /// All three fields start as the same init_value, and because TPGValue is a struct holding
        /// arrays, the copies share those arrays until one field is replaced.
        /// </summary>
        private TPGValue m_DefaultBadComm;

        public TPGCommunicationVariable(string name, string unit, ValueAccess value_access, TPGValue init_value, Guid guid)
            : base(name, unit, value_access, guid) {
            m_input_value = init_value;
            m_output_value = init_value;
            m_DefaultBadComm = init_value;
        }

        /// <summary>
        /// This only supports getting the tpg, since the underlying type is always tpg
        /// </summary>
        public override object GetValue(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation) {
            // Only the TPG form can be returned here, and transformation is not applied.
            return GetTPGValue(type, out value_data, transformation);
        }

        public TPGValue GetTPGValue(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation) {
            lock (SyncRoot) {

                // Any selection other than Input reads the output pair.
                if (type == ValueSelection.Input) {

                    value_data = m_input_value_data;
                    // Let the system worry about cloning.

                    return m_input_value;
                }
                else {
                    value_data = m_output_value_data;
                    return m_output_value;
                }
            }
        }

        public override double GetDouble(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation) {
            // Each scalar getter and setter throws, so callers must read through GetValue or
            // GetTPGValue and write through SetValue or SetTPGValue.
            throw new ApplicationException("TPG doesn't have a double value.");
        }

        public override bool GetBool(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation) {
            throw new ApplicationException("TPG doesn't have a bool value.");
        }
        public override long GetInt64(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation) {
            throw new ApplicationException("TPG doesn't have a long value.");
        }

        public override string GetString(ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation) {
            throw new ApplicationException("TPG doesn't have a string value.");
        }

        public override void SetDoubleValue(ValueSelection type, double val, RuntimeValueAttributes value_data, ValueTransformation transformation) {
            throw new ApplicationException("not implemented for TPG");
        }

        /// <summary>
        /// A value that is not a TPGValue is ignored without error, and exceptions thrown by
        /// SetTPGValue or by the handlers it calls are caught here, so callers get no failure
        /// signal.
        /// </summary>
        public override void SetValue(ValueSelection type, object val, RuntimeValueAttributes value_data, ValueTransformation transformation) {
            try {
                if (val is TPGValue) {
                    TPGValue value = (TPGValue) val;

                    SetTPGValue(type, value, value_data, transformation);
                }
            } catch {
            }
        }

        public override void SetBoolValue(ValueSelection type, bool val, RuntimeValueAttributes value_data, ValueTransformation transformation) {
            throw new ApplicationException("not implemented for TPG");
        }

        public void SetTPGValue(ValueSelection type, TPGValue val, RuntimeValueAttributes value_data, ValueTransformation transformation) {
            System.Diagnostics.Debug.WriteLine("TPGCommunicationVariable (runtime shared) - SetTPGValue()");
            lock (SyncRoot) {

                if (type == ValueSelection.Input) {
                    // On bad quality, the stored input becomes the fallback but value_data is
                    // still recorded as given, so readers still see the bad quality alongside the
                    // fallback value.
                    if (m_UseDefaultValueIfBadComm && (value_data.Quality & ValueQuality.Bad) == ValueQuality.Bad)
                        m_input_value = m_DefaultBadComm;
                    else
                        m_input_value = val;
                    m_input_value_data = value_data;
                }
                else {
                    m_output_value_data = value_data;
                    m_output_value = val;
                }
            }
            // The handlers run after the lock is released, so SyncRoot is not held while they
            // execute.
            CallValueSetEventHandlers(type);
        }

        /// <summary>
        /// Only the input value is replaced; the input attributes are left as they were.
        /// </summary>
        override protected void SetDefaultBadCommValue() {
            m_input_value = m_DefaultBadComm;
        }

        public override void SetInt64Value(ValueSelection type, long val, RuntimeValueAttributes value_data, ValueTransformation transformation) {
            throw new ApplicationException("not implemented for TPG");
        }

        public override void SetStringValue(ValueSelection type, string val, RuntimeValueAttributes value_data, ValueTransformation transformation) {
            throw new ApplicationException("not implemented for TPG");
        }


        /// <summary>
        /// Only the input value is saved, and the output value is never stored.
        /// </summary>
        public override string GetStringForStorage(out RuntimeValueAttributes value_data) {
            lock (SyncRoot) {
                value_data = m_input_value_data;

                using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture)) {

                    // SaveToXMLWithBackwardCompatibility writes a CurrentValue element followed by
                    // Item and specialItem elements with no enclosing element.
                    XmlTextWriter textWriter = new XmlTextWriter(sw);
                    //	write string xml

                    m_input_value.SaveToXMLWithBackwardCompatibility(textWriter);

                    // Closing the writer flushes its buffered output into sw, so sw.ToString must
                    // come after this call or the text would be cut short.
                    textWriter.Close();
                    return sw.ToString();
                }
            }
        }

        public override void SetFromStorageString(string val, RuntimeValueAttributes value_data) {
            lock (SyncRoot) {
                m_input_value_data = value_data;
                // LoadXml needs a single root, so the rootless text from GetStringForStorage is
                // wrapped, and ChildNodes[0] is then this Value element.
                val = "<Value>" + val + "</Value>";

                try {
                    XmlDocument mydoc = new XmlDocument();
                    mydoc.LoadXml(val);
                    m_input_value = TPGValue.LoadFromXMLAndMakeWellDefined(mydoc.ChildNodes[0]);
                }
                catch (Exception) {
                    // Text that is not well-formed XML lands here. Empty or null text does not,
                    // because it becomes "<Value></Value>", which parses with no Item children and
                    // so yields the same minimal value through CreateWellDefined.
                    m_input_value = TPGValue.CreateMinimalWellDefined();
                }
            }
        }

        public override string GetDefaultValueIfBadCommStringForStorage() {
            using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture)) {

                XmlTextWriter textWriter = new XmlTextWriter(sw);
                //	write string xml

                m_DefaultBadComm.SaveToXMLWithBackwardCompatibility(textWriter);

                textWriter.Close();
                return sw.ToString();
            }
         }          
        
        /// <summary>
        /// Uses the same wrapping and fallback rules as SetFromStorageString, but for the
        /// bad-communication default.
        /// </summary>
        public override void SetDefaultValueIfBadCommFromStorageString(string val) {
            val = "<Value>" + val + "</Value>";

            try {
                XmlDocument mydoc = new XmlDocument();
                mydoc.LoadXml(val);
                m_DefaultBadComm = TPGValue.LoadFromXMLAndMakeWellDefined(mydoc.ChildNodes[0]);
            }
            catch (Exception) {
                m_DefaultBadComm = TPGValue.CreateMinimalWellDefined();
            }
        }

        public override object GetDefaultValueIfBadComm() {
            return m_DefaultBadComm;
        }

        /// <summary>
        /// A null or non-TPGValue argument fails the unboxing cast, and the exception is caught, so
        /// the previous fallback is kept.
        /// </summary>
        public override void SetDefaultValueIfBadComm(object val) {
            try {
                m_DefaultBadComm = (TPGValue)val;
            } catch {
            }
        }

        /// <summary>
        /// Always TPGValue, which matches the only type GetValue returns.
        /// </summary>
        public override System.Type UnderlyingType {
            get {
                return typeof (TPGValue);
            }
        }
    }
}
