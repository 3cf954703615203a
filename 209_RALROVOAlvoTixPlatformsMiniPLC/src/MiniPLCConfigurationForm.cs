using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;


namespace RALROVO.AlvoTix.Platforms.MiniPLC
{
    /// <summary>
    /// Class used for displaying and editing of configuration options to the user
    /// </summary>
    public class MiniPLCIDEPlatformParameters : IDEExtension.IIDEPlatformExtensionParameters
    {
        /// <summary>
        /// Holds one project's settings for the platform, together with the compiled image and the
        /// variable lists from the last GenerateCode run.
        /// </summary>
        private bool m_generate_only_used_variables;
        internal bool GenerateOnlyUsedVariables { get { return m_generate_only_used_variables; } set { m_generate_only_used_variables = value; } }

        private string m_lcd_definition_file_location;
        internal string LCDDefinitionFileLocation { get { return m_lcd_definition_file_location; } set { m_lcd_definition_file_location = value; } }

        private string m_web_files_directory;
        internal string WebFilesDirectory { get { return m_web_files_directory; } set { m_web_files_directory = value; } }

        private string mMessagingDefinitionFile;
        internal string MessagingDefinitionFile { get { return mMessagingDefinitionFile; } set { mMessagingDefinitionFile = value; } }

        private string mModbusServerDefinitionFile;
        internal string ModbusServerDefinitionFile { get { return mModbusServerDefinitionFile; } set { mModbusServerDefinitionFile = value; } }

        private byte[] m_compiled_project_image;
        internal byte[] CompiledProjectImage { get { return m_compiled_project_image; } set { m_compiled_project_image = value; } }

        private Dictionary<DataAccess.RemoteAccess.VariableSelection, DataAccess.RemoteAccess.VariableDescriptionList> m_variable_lists;
        /// <summary>
        /// Returns null when no list has been stored for the selection.
        /// </summary>
        internal DataAccess.RemoteAccess.VariableDescriptionList GetVariablesDescriptionList(DataAccess.RemoteAccess.VariableSelection selection)
        {
            if (m_variable_lists.ContainsKey(selection))
            {
                return m_variable_lists[selection];
            }
            return null;
        }

        internal void SetVariablesDescriptionList(DataAccess.RemoteAccess.VariableSelection selection, DataAccess.RemoteAccess.VariableDescriptionList description_list)
        {
            // Overwrites any earlier list for the same selection.
            m_variable_lists[selection] = description_list;
        }
        

        public MiniPLCIDEPlatformParameters(bool generate_only_used_variables, 
                                             string lcd_definition_file_location,
                                             string web_files_directory,
                                             string messaging_file_location,
                                             string modbusServerDefinitionFile)
        {
            m_compiled_project_image = null;
            m_generate_only_used_variables = generate_only_used_variables;
            m_lcd_definition_file_location = lcd_definition_file_location;
            m_web_files_directory = web_files_directory;
            mMessagingDefinitionFile = messaging_file_location;
            mModbusServerDefinitionFile = modbusServerDefinitionFile;

            m_variable_lists = new Dictionary<DataAccess.RemoteAccess.VariableSelection, DataAccess.RemoteAccess.VariableDescriptionList>();
        }
    }

    /// <summary>
    /// IDE entry point for this platform. It shows the configuration dialog, keeps the settings in
    /// XML and runs the code generator.
    /// </summary>
    public class IDEPlatformExtension : IDEExtension.IIDEPlatformExtension
    {
        private List<TreeNode> m_available_nodes;
        private Platform m_platform;

        private IDEExtension.CompileProjectDelegate m_compile_project;

        #region Constructor
        public IDEPlatformExtension()
        {
            m_available_nodes = null;
            m_platform = new Platform();
        }
        #endregion

        #region Properties
        public EvaluationEngine.FBD.Platforms.IPlatform Platform { get { return m_platform; } }
        public IDEExtension.CompileProjectDelegate CompileProject { get { return m_compile_project; } set { m_compile_project = value; } }

        public List<TreeNode> AvailableNodesForTreeView { get { return m_available_nodes; } set { m_available_nodes = value; } }

        public bool HasConfigDialog { get { return true; } }
        #endregion

        #region Configuration methods
        public void ShowConfigDialog(Form dialogOwner, ref IDEExtension.IIDEPlatformExtensionParameters platform_parameters)
        {
            // When the parameters are not MiniPLC parameters, the form receives null. The caller's
            // reference is then replaced by whatever the form returns.
            using (ConfigurationForm config = new ConfigurationForm(dialogOwner, this, platform_parameters as MiniPLCIDEPlatformParameters))
            {
                config.ShowDialog();
                platform_parameters = config.GetPlatformParameters();
            }
        }

        public bool SupportsRemoteFeature(IDEExtension.RemoteConnectionFeatures remote_feature)
        {
            // No remote feature is reported for this platform.
            return false;
        }

        /// <summary>
        /// Writes nothing when the parameters are of another type. Element names must match the
        /// cases in LoadPlatformSettingsFromXML, or values will not load again.
        /// </summary>
        public void SavePlatformSettingsToXML(XmlWriter writer, IDEExtension.IIDEPlatformExtensionParameters ide_platform_parameters)
        {

            MiniPLCIDEPlatformParameters parameters = ide_platform_parameters as MiniPLCIDEPlatformParameters;

            if (parameters != null)
            {
                writer.WriteStartElement("MiniPLCSettings", "http://dev.vendor.example/xml/miniplc-platformsettings1.0");
                // XmlConvert writes "true"/"false", which XmlConvert.ToBoolean reads back when
                // loading.
                writer.WriteElementString("GenerateOnlyUsedVariables", XmlConvert.ToString(parameters.GenerateOnlyUsedVariables));
                writer.WriteElementString("MessagingDefinitionFile", parameters.MessagingDefinitionFile);
                writer.WriteElementString("ModbusServerDefinitionFile", parameters.ModbusServerDefinitionFile);
                writer.WriteElementString("LCDDefinitionFile", parameters.LCDDefinitionFileLocation);
                writer.WriteElementString("WebFilesDirectory", parameters.WebFilesDirectory);

                writer.WriteEndElement();
            }
        }

        public IDEExtension.IIDEPlatformExtensionParameters LoadPlatformSettingsFromXML(XmlNode platform_node)
        {
            // The defaults are true and empty paths. Unknown elements are ignored and missing ones
            // keep their default, so older or partial files still load.
            MiniPLCIDEPlatformParameters parameters = new MiniPLCIDEPlatformParameters(true, "", "", "", "");

            foreach (XmlNode node in platform_node.ChildNodes)
            {
                // The element is matched only by its local name, without checking the namespace
                // written on save.
                if (node.Name == "MiniPLCSettings")
                {
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        switch (child.Name)
                        {
                            case "GenerateOnlyUsedVariables":
                                // A value that is not a valid XML boolean falls back to true.
                                try { parameters.GenerateOnlyUsedVariables = XmlConvert.ToBoolean(child.InnerText); }
                                catch { parameters.GenerateOnlyUsedVariables = true; }
                                break;
                            case "LCDDefinitionFile":
                                try { parameters.LCDDefinitionFileLocation = child.InnerText; }
                                catch { parameters.LCDDefinitionFileLocation = ""; }
                                break;
                            case "MessagingDefinitionFile":
                                try { parameters.MessagingDefinitionFile = child.InnerText; }
                                catch { parameters.MessagingDefinitionFile = ""; }
                                break;
                            case "ModbusServerDefinitionFile":
                                try { parameters.ModbusServerDefinitionFile = child.InnerText; }
                                catch { parameters.ModbusServerDefinitionFile = ""; }
                                break;
                            case "WebFilesDirectory":
                                try { parameters.WebFilesDirectory = child.InnerText; }
                                catch { parameters.WebFilesDirectory = ""; }
                                break;
                        }
                    }
                }
            }
            return parameters;
        }
        #endregion

        #region Code generation
        /// <summary>
        /// Without MiniPLC parameters, defaults are used, so the image and variable lists go into a
        /// temporary object the caller never sees. Without a code_generator_user, the output has no
        /// image.
        /// </summary>
        public IDEExtension.ICodeGeneratorOutput GenerateCode(IDEExtension.CodeGeneratorCreationParameters code_creation_parameters, IDEExtension.IIDEPlatformExtensionParameters platform_parameters, IDEExtension.CodeGeneratorUserDelegate code_generator_user)
        {
            MiniPLCIDEPlatformParameters miniplc_platforms_config = platform_parameters as MiniPLCIDEPlatformParameters;
            if (miniplc_platforms_config == null)
                miniplc_platforms_config = new MiniPLCIDEPlatformParameters(true, "", "", "", "");

            if (miniplc_platforms_config != null && code_generator_user != null)
            {
                MiniPLCCodeGenerator generator = new MiniPLCCodeGenerator(code_creation_parameters, m_platform, miniplc_platforms_config.GenerateOnlyUsedVariables);

                // The delegate fills the generator. The image and variable lists are read only
                // after it returns.
                code_generator_user(generator);
                miniplc_platforms_config.CompiledProjectImage = generator.CodeImage;

                // All four variable selections are refreshed on each run, so lists from a previous
                // compile do not survive.
                miniplc_platforms_config.SetVariablesDescriptionList(DataAccess.RemoteAccess.VariableSelection.DataModelVariables,
                                                                     generator.GetVariablesDescription(DataAccess.RemoteAccess.VariableSelection.DataModelVariables));

                miniplc_platforms_config.SetVariablesDescriptionList(DataAccess.RemoteAccess.VariableSelection.LocalVariables,
                                                                     generator.GetVariablesDescription(DataAccess.RemoteAccess.VariableSelection.LocalVariables));

                miniplc_platforms_config.SetVariablesDescriptionList(DataAccess.RemoteAccess.VariableSelection.OutputVariables,
                                                                     generator.GetVariablesDescription(DataAccess.RemoteAccess.VariableSelection.OutputVariables));
               
                miniplc_platforms_config.SetVariablesDescriptionList(DataAccess.RemoteAccess.VariableSelection.InputVariables,
                                                                     generator.GetVariablesDescription(DataAccess.RemoteAccess.VariableSelection.InputVariables));

                return new CodeGeneratorOutput(generator.CodeImage);
            }

            return new CodeGeneratorOutput(null);
        }

        #endregion
    }


    class Capabilities : EvaluationEngine.FBD.Platforms.ICapabilities
    {
        public Capabilities()
        { }

        #region ICapabilities Members

        /// <summary>
        /// Whitelist of block type names the engine may use on this platform. The names must match
        /// exactly, and any other name is rejected.
        /// </summary>
        public bool SupportsFunctionNode(string node_type_name)
        {
            switch (node_type_name)
            {
                case "B1_FixedAnalogueValueNode":
                case "B5_FixedIntegerValueNode":
                case "B88_SinusGeneratorNode":
                case "B89_SawGeneratorNode":
                case "B2_to_B4_AnalogueSwitchNode":
                case "B8_MultiplexerNode":
                case "B8_to_B9_IntegerSwitchNode":
                case "B9_DemultiplexerNode":
                case "B8_to_B9_GALDAVEL_IntegerSwitchNode":
                case "B10_IntegerMultiplexerNode":
                case "B11_IntegerDemultiplexerNode":

                case "B14_AD_TransferNode":
                case "B15_DA_TransferNode":
                case "B16_AI_TransferNode":
                case "B17_IA_TransferNode":
                case "B18_ID_TransferNode":
                case "B19_DI_TransferNode":

                case "B30_to_B31_NEWOnOffControlSequenceNode":
                case "B32_to_B37_PIDNode":

                case "B50_to_B52_MinMaxAverageValueNode":
                case "B53_to_B54_SummationSubtractionNode":
                case "B59_SmartAverageNode":
                case "B55_to_B56_MultiplierNode":
                case "B57_AbsNode":
                case "B58_DivNode":
                case "B58_EqualityNode":
                case "B60_SgnNode":
                case "B61_TruncationNode":
                case "B62_SignReverseNode":

                case "B62_to_B69_FunctionNode":
                case "B70_TwoPointFunctionNode":
                case "B71_FourPointFunctionNode":

                case "B72_UpperAndLowerLimitNode":
                case "B72_to_B73_MinMaxIntegerNode":
                case "B74_to_B75_IntegerSummationSubtractionNode":
                case "B76_IntegerMultiplicationNode":
                case "B77_IntegerDivNode":
                case "B78_to_B79_IncDecNode":

                case "B82_SlowRateLimitNode":
                case "B83_FilterNode":
                case "B84_PulseWidthModulationNode":
                case "B90_ComCheckNode":
                case "B85_VariableSlewRateLimitNode":
                case "B97_DateTimeToTotalSecConversionNode":
                case "B98_TotalSecToDateTimeConversionNode":
                case "B99_PCTimeNode":
                case "B100_TimeConversionNode":
                case "B105_AnalogueMemoryNode":
                case "B106_IntegerMemoryNode":
                case "B107_NEWAnalogueIncrementalCounterNode":
                case "B108_NEWBeepNode":
                case "B110_ShiftRegisterNode":
                case "B111_IntegerShiftRegisterNode":
                case "B112_StateMapNode":
                case "B113_Integrator":
                case "B80_LinearInterpolationNode":

                case "BD1_FixedDigitalValueNode":
                case "BD25_PulseGeneratorNode":
                case "BD2_NOTNode":
                case "BD3_to_BD7_LogicalOperationsNode":
                case "BD8_to_BD10_TimerNode":
                case "BD11_DigitalSwitchNode":
                case "BD29_DigitalFilterNode":
                case "BD18_Bit_CompositionNode":
                case "BD19_Bit_DecompositionNode":
                case "BD12_MultiplexerNode":
                case "BD13_DemultiplexerNode":
                case "BD30_CounterNode":
                case "BD49_SingleAlarmMemoryNode":
                case "BD50_AlarmMemoryNode":
                case "BD51_DigitalMemoryNode":
                case "BD52_FlipFlopNode":
                case "BD53_LatchFlipFlopNode":
                case "BD54_Int_DecompositionNode":
                case "BD55_Int_CompositionNode":
                case "BD90_ComCheckNode":
                case "BD100_GenericLogicalOperation":

                case "T1_EquithermalCurveNode":
                case "T2_to_T3_ThreePointControlNode":
                case "T6_to_T7_PulseThreePointControlNode":
                case "T8_to_T9_ThreePointControllerNode":
                case "T14_to_T15_BitRotationNode":
                case "T17_BoolTPGNode":
                case "T18_DoubleTPGNode":
                case "T18_NEWOperatingHoursNode":
                case "T19_IntegerTPGNode":
                case "T20_OSSCNode":
                case "T21_DynamicsIdentification":
                case "T23_NEWMinMaxControllerNode":
                case "T24_EmaxNode":
                case "T28_DewPointNode":
                case "T29_EnthalpyNode":
                case "T35_PumpSwitchNode":
                case "T36_PowerMeterNode":
                case "T39_RecuperationNode":

                case "X1_CusumNode":
                    return true;
            }

            return false;
        }

        public bool OnlySimplifiedLoginAvailable
        {
            get { return true; }
        }

        /// <summary>
        /// Request-data and set-values messages are each capped at 50, as reported to the engine.
        /// </summary>
        public int MaxRequestDataLen
        {
            get { return 50; }
        }

        public int MaxSetValuesLen
        {
            get { return 50; }
        }


        #endregion

        /// <summary>
        /// Whitelist of TCP message type names that are accepted. Anything else returns false.
        /// </summary>
        public bool SupportsTCPCommunicationMessage(string message_type_name)
        {
            switch (message_type_name)
            {
                case "Req_RequestData":
                case "Req_SetValues":
                case "Req_GetProjectProperties":
                case "Req_RunMode":
                case "Req_GetBasicDeviceStatistics":
                case "Req_FileManagerCommand":
                case "Req_Simplified_Login":
                case "Req_RTCCommand":
                case "Res_Boolean":
                case "Res_Int32":
                case "Res_Login":
                case "Res_DateTime":
                case "Res_RequestData":
                case "Res_FileManagerCommand":
                case "Res_ProjectProperties":
                case "Res_BasicDeviceStatistics":
                case "Req_ProgramRun":
                case "Req_ProgramStop":
                    return true;
            }

            return false;
        }
    }
}
