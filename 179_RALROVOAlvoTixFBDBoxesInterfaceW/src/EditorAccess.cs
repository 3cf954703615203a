#region

using System;
using System.Drawing;
using RALROVO.EvaluationEngine.FBD.UI;

#endregion

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
    /// <summary>
    /// Central registry for this plugin: lists the box types it covers, creates their editors and
    /// supplies palette-group icons.
    /// </summary>
    public class EditorAccess : IFBDEditorAccess
    {
        private Image m_image_B1;
        private Image m_image_Sources;
        private Image m_image_B2;
        private Image m_image_B15;
        private Image m_image_Controllers;
        private Image m_image_Direct;
        private Image m_image_Reverse;
        private Image m_image_Real;
        private Image m_image_Integer;
        private Image m_image_B70;
        private Image m_image_TimeDependent;
        private Image m_image_B98;
        private Image m_image_B100;
        private Image m_image_Elemetar;
        private Image m_image_BD1;
        private Image m_image_BD3;
        private Image m_image_BD12;
        private Image m_image_BD18;
        private Image m_image_BD30;
        private Image m_image_BD50;
        private Image m_image_BD51;

        public EditorAccess()
        {
            // All icons load in one try block, so the first missing file leaves that field and
            // every later field null.
            try
            {
                m_image_B1 = ResourceAccess.GetImageResource("SMALL_B1_FixedAnalogueValueNode.gif");
                m_image_Sources = ResourceAccess.GetImageResource("SMALL_Sources.gif");
                m_image_B2 = ResourceAccess.GetImageResource("SMALL_B2_to_B4_AnalogueSwitchNodebasic.gif");
                m_image_B15 = ResourceAccess.GetImageResource("SMALL_B15_DA_TransferNode.gif");
                m_image_Controllers = ResourceAccess.GetImageResource("SMALL_Controllers.gif");
                m_image_Direct = ResourceAccess.GetImageResource("SMALL_Direct_Acting.gif");
                m_image_Reverse = ResourceAccess.GetImageResource("SMALL_Reverse_Acting.gif");
                m_image_Real = ResourceAccess.GetImageResource("SMALL_Mathematics-Real.gif");
                m_image_Integer = ResourceAccess.GetImageResource("SMALL_Mathematics-Integer.gif");
                m_image_B70 = ResourceAccess.GetImageResource("SMALL_B70_TwoPointFunctionNode.gif");
                m_image_TimeDependent = ResourceAccess.GetImageResource("SMALL_Time_Dependent.gif");
                m_image_B98 = ResourceAccess.GetImageResource("SMALL_B98_TotalSecToDateTimeConversionNode.gif");
                m_image_B100 = ResourceAccess.GetImageResource("SMALL_B100_TimeConversionNode.gif");
                m_image_Elemetar = ResourceAccess.GetImageResource("SMALL_B62_to_B69_FunctionNodesqrt.gif");
                m_image_BD1 = ResourceAccess.GetImageResource("SMALL_BD1_FixedDigitalValueNode.gif");
                m_image_BD3 = ResourceAccess.GetImageResource("SMALL_BD3_to_BD7_LogicalOperationsNodeOR.gif");
                m_image_BD12 = ResourceAccess.GetImageResource("SMALL_BD12_MultiplexerNode.gif");
                m_image_BD18 = ResourceAccess.GetImageResource("SMALL_BD18_Bit_CompositionNode.gif");
                m_image_BD30 = ResourceAccess.GetImageResource("SMALL_BD30_CounterNode.gif");
                m_image_BD50 = ResourceAccess.GetImageResource("SMALL_BD50_AlarmMemoryNode.gif");
                m_image_BD51 = ResourceAccess.GetImageResource("SMALL_BD51_DigitalMemoryNode.gif");
            }
            catch
            {}
        }

        #region IFBDEditorAccess Members

        public Type[] ImplementedTypes
        {
            get
            {
                // The array size must equal the number of entries below; adding a type needs both
                // a larger size and a new index, or the last slot stays null or the write throws.
                var ret_val = new Type[78];
                ret_val[0] = typeof(B1_FixedAnalogueValueNode);
                ret_val[1] = typeof(B5_FixedIntegerValueNode);
                ret_val[2] = typeof(B2_to_B4_AnalogueSwitchNode);
                ret_val[3] = typeof(B8_to_B9_IntegerSwitchNode);
                ret_val[4] = typeof(B8_MultiplexerNode);
                ret_val[5] = typeof(B9_DemultiplexerNode);
                ret_val[6] = typeof(B10_IntegerMultiplexerNode);
                ret_val[7] = typeof(B11_IntegerDemultiplexerNode);
                ret_val[8] = typeof(B14_AD_TransferNode);
                ret_val[9] = typeof(B15_DA_TransferNode);
                ret_val[10] = typeof(B16_AI_TransferNode);
                ret_val[11] = typeof(B17_IA_TransferNode);
                ret_val[12] = typeof(B18_ID_TransferNode);
#if BOXES_B19_DI_TRANSFERNODE // B19_DI_TransferNode: never came (178)
                ret_val[13] = typeof(B19_DI_TransferNode);
#endif
                ret_val[14] = typeof(B30_to_B31_NEWOnOffControlSequenceNode);
                ret_val[15] = typeof(B30_to_B31_OnOffControlSequenceNode);
                ret_val[16] = typeof(B32_to_B37_PIDNode);
                ret_val[17] = typeof(B50_to_B52_MinMaxAverageValueNode);
                ret_val[18] = typeof(B53_to_B54_SummationSubtractionNode);
                ret_val[19] = typeof(B55_to_B56_MultiplierNode);
                ret_val[20] = typeof(B57_AbsNode);
#if BOXES_B58_DIVNODE // B58_DivNode: left out of 178's build (see its project file)
                ret_val[21] = typeof(B58_DivNode);
#endif
                ret_val[22] = typeof(B58_EqualityNode);
                ret_val[23] = typeof(B59_SmartAverageNode);
                ret_val[24] = typeof(B60_SgnNode);
                ret_val[25] = typeof(B61_TruncationNode);
                ret_val[26] = typeof(B62_SignReverseNode);
                ret_val[27] = typeof(B62_to_B69_FunctionNode);
                ret_val[28] = typeof(B70_TwoPointFunctionNode);
                ret_val[29] = typeof(B71_FourPointFunctionNode);
                ret_val[30] = typeof(B72_to_B73_MinMaxIntegerNode);
                ret_val[31] = typeof(B72_UpperAndLowerLimitNode);
                ret_val[32] = typeof(B74_to_B75_IntegerSummationSubtractionNode);
                ret_val[33] = typeof(B76_IntegerMultiplicationNode);
                ret_val[34] = typeof(B77_IntegerDivNode);
                ret_val[35] = typeof(B78_to_B79_IncDecNode);
                ret_val[36] = typeof(B82_SlowRateLimitNode);
                ret_val[37] = typeof(B85_VariableSlewRateLimitNode);
                ret_val[38] = typeof(B84_PulseWidthModulationNode);
                ret_val[39] = typeof(B83_FilterNode);
                ret_val[40] = typeof(B88_SinusGeneratorNode);
                ret_val[41] = typeof(B89_SawGeneratorNode);
                ret_val[42] = typeof(B97_DateTimeToTotalSecConversionNode);
                ret_val[43] = typeof(B96_DateTimeToDateTimeConversionNode);
                ret_val[44] = typeof(B98_TotalSecToDateTimeConversionNode);
                ret_val[45] = typeof(B99_PCTimeNode);
                ret_val[46] = typeof(B100_TimeConversionNode);
                ret_val[47] = typeof(B105_AnalogueMemoryNode);
                ret_val[48] = typeof(B106_IntegerMemoryNode);
                ret_val[49] = typeof(B107_AnalogueIncrementalCounterNode);
                ret_val[50] = typeof(B107_NEWAnalogueIncrementalCounterNode);
                ret_val[51] = typeof(B108_BeepNode);
                ret_val[52] = typeof(B108_NEWBeepNode);
                ret_val[53] = typeof(B110_ShiftRegisterNode);
                ret_val[54] = typeof(B111_IntegerShiftRegisterNode);
                ret_val[55] = typeof(B150_DebugNode);
                ret_val[56] = typeof(BD1_FixedDigitalValueNode);
                ret_val[57] = typeof(BD2_NOTNode);
                ret_val[58] = typeof(BD3_to_BD7_LogicalOperationsNode);
                ret_val[59] = typeof(BD11_DigitalSwitchNode);
                ret_val[60] = typeof(BD8_to_BD10_TimerNode);
                ret_val[61] = typeof(BD12_MultiplexerNode);
                ret_val[62] = typeof(BD13_DemultiplexerNode);
                ret_val[63] = typeof(BD16_BitCompositionNode);
                ret_val[64] = typeof(BD17_BitDecompositionNode);
                ret_val[65] = typeof(BD18_Bit_CompositionNode);
                ret_val[66] = typeof(BD19_Bit_DecompositionNode);
#if BOXES_BD25_PULSEGENERATORNODE // BD25_PulseGeneratorNode: left out of 178's build (see its project file)
                ret_val[67] = typeof(BD25_PulseGeneratorNode);
#endif
                ret_val[68] = typeof(BD29_DigitalFilterNode);
                ret_val[69] = typeof(BD30_CounterNode);
                ret_val[70] = typeof(BD49_SingleAlarmMemoryNode);
                ret_val[71] = typeof(BD50_AlarmMemoryNode);
                ret_val[72] = typeof(BD51_DigitalMemoryNode);
                ret_val[73] = typeof(BD52_FlipFlopNode);
                ret_val[74] = typeof(B90_ComCheckNode);
                ret_val[75] = typeof(BD100_GenericLogicalOperation);
                ret_val[76] = typeof(B112_StateMapNode);
                ret_val[77] = typeof(B80_LinearInterpolationNode);
                return ret_val;
            }
        }

        /// <summary>
        /// Each type listed in ImplementedTypes needs a matching branch here; a type without one
        /// gets null. Types are compared exactly, so a subclass of a listed type is not matched.
        /// </summary>
        public IFBDEditor GetEditor(Type box_type)
        {
            if (box_type == typeof(B1_FixedAnalogueValueNode))
            {
                return new B1_FixedAnalogueValueNodeEditor(this);
            }
            if (box_type == typeof(B5_FixedIntegerValueNode))
            {
                return new B5_FixedIntegerValueNodeEditor(this);
            }
            if (box_type == typeof(B2_to_B4_AnalogueSwitchNode))
            {
                return new B2_to_B4_AnalogueSwitchNodeEditor(this);
            }
            if (box_type == typeof(B8_to_B9_IntegerSwitchNode))
            {
                return new B8_to_B9_IntegerSwitchNodeEditor(this);
            }
            if (box_type == typeof(B8_MultiplexerNode))
            {
                return new B8_MultiplexerNodeEditor(this);
            }
            if (box_type == typeof(B9_DemultiplexerNode))
            {
                return new B9_DemultiplexerNodeEditor(this);
            }
            if (box_type == typeof(B10_IntegerMultiplexerNode))
            {
                return new B10_IntegerMultiplexerNodeEditor(this);
            }
            if (box_type == typeof(B11_IntegerDemultiplexerNode))
            {
                return new B11_IntegerDemultiplexerNodeEditor(this);
            }
            if (box_type == typeof(B14_AD_TransferNode))
            {
                return new B14_AD_TransferNodeEditor(this);
            }
            if (box_type == typeof(B15_DA_TransferNode))
            {
                return new B15_DA_TransferNodeEditor(this);
            }
            if (box_type == typeof(B16_AI_TransferNode))
            {
                return new B16_AI_TransferNodeEditor(this);
            }
            if (box_type == typeof(B17_IA_TransferNode))
            {
                return new B17_IA_TransferNodeEditor(this);
            }
            if (box_type == typeof(B18_ID_TransferNode))
            {
                return new B18_ID_TransferNodeEditor(this);
            }
#if BOXES_B19_DI_TRANSFERNODE // B19_DI_TransferNode: never came (178)
            if (box_type == typeof(B19_DI_TransferNode))
            {
                return new B19_DI_TransferNodeEditor(this);
            }
#endif
            if (box_type == typeof(B30_to_B31_NEWOnOffControlSequenceNode))
            {
                return new B30_to_B31_NEWOnOffControlSequenceNodeEditor(this);
            }
            if (box_type == typeof(B30_to_B31_OnOffControlSequenceNode))
            {
                return new B30_to_B31_OnOffControlSequenceNodeEditor(this);
            }
            if (box_type == typeof(B32_to_B37_PIDNode))
            {
                return new B32_to_B37_PIDNodeEditor(this);
            }
            if (box_type == typeof(B50_to_B52_MinMaxAverageValueNode))
            {
                return new B50_to_B52_MinMaxAverageValueNodeEditor(this);
            }
            if (box_type == typeof(B53_to_B54_SummationSubtractionNode))
            {
                return new B53_to_B54_SummationSubtractionNodeEditor(this);
            }
            if (box_type == typeof(B55_to_B56_MultiplierNode))
            {
                return new B55_to_B56_MultiplierNodeEditor(this);
            }
            if (box_type == typeof(B57_AbsNode))
            {
                return new B57_AbsNodeEditor(this);
            }
#if BOXES_B58_DIVNODE // B58_DivNode: left out of 178's build (see its project file)
            if (box_type == typeof(B58_DivNode))
            {
                return new B58_DivNodeEditor(this);
            }
#endif
            if (box_type == typeof(B58_EqualityNode))
            {
                return new B58_EqualityNodeEditor(this);
            }
            if (box_type == typeof(B59_SmartAverageNode))
            {
                return new B59_SmartAverageNodeEditor(this);
            }
            if (box_type == typeof(B60_SgnNode))
            {
                return new B60_SgnNodeEditor(this);
            }
            if (box_type == typeof(B61_TruncationNode))
            {
                return new B61_TruncationNodeEditor(this);
            }
            if (box_type == typeof(B62_SignReverseNode))
            {
                return new B62_SignReverseNodeEditor(this);
            }
            if (box_type == typeof(B62_to_B69_FunctionNode))
            {
                return new B62_to_B69_FunctionNodeEditor(this);
            }
            if (box_type == typeof(B70_TwoPointFunctionNode))
            {
                return new B70_TwoPointFunctionNodeEditor(this);
            }
            if (box_type == typeof(B71_FourPointFunctionNode))
            {
                return new B71_FourPointFunctionNodeEditor(this);
            }
            if (box_type == typeof(B72_to_B73_MinMaxIntegerNode))
            {
                return new B72_to_B73_MinMaxIntegerNodeEditor(this);
            }
            if (box_type == typeof(B72_UpperAndLowerLimitNode))
            {
                return new B72_UpperAndLowerLimitNodeEditor(this);
            }
            if (box_type == typeof(B74_to_B75_IntegerSummationSubtractionNode))
            {
                return new B74_to_B75_IntegerSummationSubtractionNodeEditor(this);
            }
            if (box_type == typeof(B76_IntegerMultiplicationNode))
            {
                return new B76_IntegerMultiplicationNodeEditor(this);
            }
            if (box_type == typeof(B77_IntegerDivNode))
            {
                return new B77_IntegerDivNodeEditor(this);
            }
            if (box_type == typeof(B78_to_B79_IncDecNode))
            {
                return new B78_to_B79_IncDecNodeEditor(this);
            }
            if (box_type == typeof(B82_SlowRateLimitNode))
            {
                return new B82_SlowRateLimitNodeEditor(this);
            }
            if (box_type == typeof(B85_VariableSlewRateLimitNode))
            {
                return new B85_VariableSlewRateLimitNodeEditor(this);
            }
            if (box_type == typeof(B84_PulseWidthModulationNode))
            {
                return new B84_PulseWidthModulationNodeEditor(this);
            }
            if (box_type == typeof(B83_FilterNode))
            {
                return new B83_FilterNodeEditor(this);
            }
            if (box_type == typeof(B88_SinusGeneratorNode))
            {
                return new B88_SinusGeneratorNodeEditor(this);
            }
            if (box_type == typeof(B89_SawGeneratorNode))
            {
                return new B89_SawGeneratorNodeEditor(this);
            }
            if (box_type == typeof(B96_DateTimeToDateTimeConversionNode))
            {
                return new B96_DateTimeToDateTimeConversionNodeEditor(this);
            }
            if (box_type == typeof(B97_DateTimeToTotalSecConversionNode))
            {
                return new B97_DateTimeToTotalSecConversionNodeEditor(this);
            }
            if (box_type == typeof(B98_TotalSecToDateTimeConversionNode))
            {
                return new B98_TotalSecToDateTimeConversionNodeEditor(this);
            }
            if (box_type == typeof(B99_PCTimeNode))
            {
                return new B99_PCTimeNodeEditor(this);
            }
            if (box_type == typeof(B100_TimeConversionNode))
            {
                return new B100_TimeConversionNodeEditor(this);
            }
            if (box_type == typeof(B105_AnalogueMemoryNode))
            {
                return new B105_AnalogueMemoryNodeEditor(this);
            }
            if (box_type == typeof(B106_IntegerMemoryNode))
            {
                return new B106_IntegerMemoryNodeEditor(this);
            }
            if (box_type == typeof(B107_AnalogueIncrementalCounterNode))
            {
                return new B107_AnalogueIncrementalCounterNodeEditor(this);
            }
            if (box_type == typeof(B107_NEWAnalogueIncrementalCounterNode))
            {
                return new B107_NEWAnalogueIncrementalCounterNodeEditor(this);
            }
            if (box_type == typeof(B108_BeepNode))
            {
                return new B108_BeepNodeEditor(this);
            }
            if (box_type == typeof(B108_NEWBeepNode))
            {
                return new B108_NEWBeepNodeEditor(this);
            }
            if (box_type == typeof(B110_ShiftRegisterNode))
            {
                return new B110_ShiftRegisterNodeEditor(this);
            }
            if (box_type == typeof(B111_IntegerShiftRegisterNode))
            {
                return new B111_IntegerShiftRegisterNodeEditor(this);
            }
            if (box_type == typeof(B150_DebugNode))
            {
                return new B150_DebugNodeEditor(this);
            }
            if (box_type == typeof(BD1_FixedDigitalValueNode))
            {
                return new BD1_FixedDigitalValueNodeEditor(this);
            }
            if (box_type == typeof(BD2_NOTNode))
            {
                return new BD2_NOTNodeEditor(this);
            }
            if (box_type == typeof(BD3_to_BD7_LogicalOperationsNode))
            {
                return new BD3_to_BD7_LogicalOperationsNodeEditor(this);
            }
            if (box_type == typeof(BD11_DigitalSwitchNode))
            {
                return new BD11_DigitalSwitchNodeEditor(this);
            }
            if (box_type == typeof(BD8_to_BD10_TimerNode))
            {
                return new BD8_to_BD10_TimerNodeEditor(this);
            }
            if (box_type == typeof(BD12_MultiplexerNode))
            {
                return new BD12_MultiplexerNodeEditor(this);
            }
            if (box_type == typeof(BD13_DemultiplexerNode))
            {
                return new BD13_DemultiplexerNodeEditor(this);
            }
            if (box_type == typeof(BD16_BitCompositionNode))
            {
                return new BD16_BitCompositionNodeEditor(this);
            }
            if (box_type == typeof(BD17_BitDecompositionNode))
            {
                return new BD17_BitDecompositionNodeEditor(this);
            }
            if (box_type == typeof(BD18_Bit_CompositionNode))
            {
                return new BD18_Bit_CompositionNodeEditor(this);
            }
            if (box_type == typeof(BD19_Bit_DecompositionNode))
            {
                return new BD19_Bit_DecompositionNodeEditor(this);
            }
#if BOXES_BD25_PULSEGENERATORNODE // BD25_PulseGeneratorNode: left out of 178's build (see its project file)
            if (box_type == typeof(BD25_PulseGeneratorNode))
            {
                return new BD25_PulseGeneratorNodeEditor(this);
            }
#endif
            if (box_type == typeof(BD29_DigitalFilterNode))
            {
                return new BD29_DigitalFilterNodeEditor(this);
            }
            if (box_type == typeof(BD30_CounterNode))
            {
                return new BD30_CounterNodeEditor(this);
            }
            if (box_type == typeof(BD49_SingleAlarmMemoryNode))
            {
                return new BD49_SingleAlarmMemoryNodeEditor(this);
            }
            if (box_type == typeof(BD50_AlarmMemoryNode))
            {
                return new BD50_AlarmMemoryNodeEditor(this);
            }
            if (box_type == typeof(BD51_DigitalMemoryNode))
            {
                return new BD51_DigitalMemoryNodeEditor(this);
            }
            if (box_type == typeof(BD52_FlipFlopNode))
            {
                return new BD52_FlipFlopNodeEditor(this);
            }
            if (box_type == typeof(B90_ComCheckNode))
            {
                return new B90_ComCheckNodeEditor(this);
            }
            if (box_type == typeof(BD100_GenericLogicalOperation))
            {
                // The editor's class name differs from the box type's name here, so the two cannot
                // be paired by name.
                return new BD100_GenericLogicalOperationNodeEditor(this);
            }
            if (box_type == typeof(B112_StateMapNode))
            {
                return new B112_StateMapNodeEditor(this);
            }
            if (box_type == typeof(B80_LinearInterpolationNode))
            {
                return new B80_LinearInterpolationNodeEditor(this);
            }
            return null;
        }

        public Object GetGroupImage(string name)
        {
            // Group names must match exactly, including the trailing backslash; any other spelling
            // or case returns null.
            if (name == "Basic Analogue Boxes\\")
            {
                return m_image_B1;
            }
            if (name == "Basic Analogue Boxes\\Sources\\")
            {
                return m_image_Sources;
            }
            if (name == "Basic Analogue Boxes\\Switches\\")
            {
                return m_image_B2;
            }
            if (name == "Basic Analogue Boxes\\Type Casts\\")
            {
                return m_image_B15;
            }
            if (name == "Basic Analogue Boxes\\Controllers\\")
            {
                return m_image_Controllers;
            }
            if (name == "Basic Analogue Boxes\\Controllers\\Direct Acting (Cooling)\\")
            {
                return m_image_Direct;
            }
            if (name == "Basic Analogue Boxes\\Controllers\\Reverse Acting (Heating)\\")
            {
                return m_image_Reverse;
            }
            if (name == "Basic Analogue Boxes\\Mathematics - Real\\")
            {
                return m_image_Real;
            }
            if (name == "Basic Analogue Boxes\\Mathematics - Integer\\")
            {
                return m_image_Integer;
            }
            if (name == "Basic Analogue Boxes\\Transfer Functions\\")
            {
                return m_image_B70;
            }
            if (name == "Basic Analogue Boxes\\Time Dependent\\")
            {
                return m_image_TimeDependent;
            }
            if (name == "Basic Analogue Boxes\\Time Blocks\\")
            {
                return m_image_B98;
            }
            if (name == "Basic Analogue Boxes\\Time Blocks\\Conversions\\")
            {
                return m_image_B100;
            }
            if (name == "Basic Analogue Boxes\\Mathematics - Real\\Elementary Functions\\")
            {
                return m_image_Elemetar;
            }
            // The Specials group on the analogue side reuses the digital-memory icon.
            if (name == "Basic Analogue Boxes\\Specials\\")
            {
                return m_image_BD51;
            }
            if (name == "Basic Digital Boxes\\")
            {
                return m_image_BD1;
            }
            if (name == "Basic Digital Boxes\\Sources\\")
            {
                // Analogue and digital Sources groups share one icon, as do the two Time Dependent
                // groups.
                return m_image_Sources;
            }
            if (name == "Basic Digital Boxes\\Logical Operations\\")
            {
                return m_image_BD3;
            }
            if (name == "Basic Digital Boxes\\Switches\\")
            {
                return m_image_BD12;
            }
            if (name == "Basic Digital Boxes\\Composition/Decomposition\\")
            {
                return m_image_BD18;
            }
            if (name == "Basic Digital Boxes\\Time Dependent\\")
            {
                return m_image_TimeDependent;
            }
            if (name == "Basic Digital Boxes\\Counters\\")
            {
                return m_image_BD30;
            }
            if (name == "Basic Digital Boxes\\Specials\\")
            {
                return m_image_BD50;
            }
            return null;
        }

        #endregion
    }
}
