using System;
using System.Collections;

using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.AlvoTix.FBDBoxes
{
    /// <summary>
    /// Catalogue of the built-in blocks. Each entry pairs a group, a backslash-separated menu path,
    /// a localized description, a short code, optional activation arguments and a prototype node.
    /// It is built once in the constructor and only read afterwards.
    /// </summary>
    public class LibraryManipulation : IFBDLibraryAccessor, IEnumerable
    {
        /// <summary>
        /// These literals are the group keys that GetFBD(group, name) compares exactly. Changing
        /// one changes what callers must pass.
        /// </summary>
        private const string BASIC_ANALOGUE_GROUP = "Basic Analogue Boxes";
        private const string BASIC_DIGITAL_GROUP = "Basic Digital Boxes";

        /// <summary>
        /// Each prototype node is created with Guid.Empty. It serves as a type template and is not
        /// a placed node with its own identity.
        /// </summary>
        public LibraryManipulation()
        {
            // The base name must equal the embedded resource's manifest name, namespace included.
            // Otherwise the first GetString call throws MissingManifestResourceException instead
            // of falling back to the key.
            System.Resources.ResourceManager res_man = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDBoxes.Resources.Strings", System.Reflection.Assembly.GetExecutingAssembly());

            // Analog boxes creation
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Sources\Fixed Value (B1)",GetResourceString(res_man,"B1_DESC"),"B1",new B1_FixedAnalogueValueNode(Guid.Empty)));
            // The class-name prefixes do not follow the catalogue codes: code B2 uses
            // B5_FixedIntegerValueNode, B9 uses B8_MultiplexerNode, and BD90 uses
            // B90_ComCheckNode. The pairing is set only by each Add call, so renumbering either
            // side is not safe unless both are checked.
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Sources\Fixed Integer Value (B2)",GetResourceString(res_man,"B2_DESC"),"B2",new B5_FixedIntegerValueNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Sources\Sinus Generator (B3)",GetResourceString(res_man,"B3_DESC"),"B3",new B88_SinusGeneratorNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Sources\Saw Generator (B4)",GetResourceString(res_man,"B4_DESC"),"B4",new B89_SawGeneratorNode(Guid.Empty)));

            // A NodeActivation carries the enum arguments that pick the variant of a shared node
            // class. B5, B6 and the old subtraction switch all use B2_to_B4_AnalogueSwitchNode and
            // differ only in SignType. The object array must hold exactly the values that class
            // expects, in its order. The controller entries pass RegulatorType first and then
            // ActingType.
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Switches\Basic Switch (B5)",GetResourceString(res_man,"B5_DESC"),"B5",new NodeActivation(new object[] { B2_to_B4_AnalogueSwitchNode.SignType.basic }),new B2_to_B4_AnalogueSwitchNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Switches\Addition Switch (B6)",GetResourceString(res_man,"B6_DESC"),"B6",new NodeActivation(new object[] { B2_to_B4_AnalogueSwitchNode.SignType.plus }),new B2_to_B4_AnalogueSwitchNode(Guid.Empty)));
            // The code "B7 OLD" keeps this entry distinct from the integer switch "B7" below,
            // although both reuse the B7_DESC text. Giving it plain "B7" would make the two
            // collide.
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Switches\OLD Subtraction Switch",GetResourceString(res_man,"B7_DESC"),"B7 OLD",new NodeActivation(new object[] { B2_to_B4_AnalogueSwitchNode.SignType.minus }),new B2_to_B4_AnalogueSwitchNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Switches\Integer Basic Switch (B7)",GetResourceString(res_man,"B7_DESC"),"B7",new NodeActivation(new object[] { B8_to_B9_IntegerSwitchNode.SignType.basic }),new B8_to_B9_IntegerSwitchNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Switches\Integer Addition Switch (B8)",GetResourceString(res_man,"B8_DESC"),"B8",new NodeActivation(new object[] { B8_to_B9_IntegerSwitchNode.SignType.plus }),new B8_to_B9_IntegerSwitchNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Switches\Multiplexer /Double64/ (B9)",GetResourceString(res_man,"B9_DESC"),"B9",new B8_MultiplexerNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Switches\Demultiplexer /Double64/ (B10)",GetResourceString(res_man,"B10_DESC"),"B10",new B9_DemultiplexerNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Switches\Multiplexer /Integer64/ (B11)",GetResourceString(res_man,"B11_DESC"),"B11",new B10_IntegerMultiplexerNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Switches\Demultiplexer /Integer64/ (B12)",GetResourceString(res_man,"B12_DESC"),"B12",new B11_IntegerDemultiplexerNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Type Casts\Double64 -> Boolean (B14)",GetResourceString(res_man,"B14_DESC"),"B14",new B14_AD_TransferNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Type Casts\Boolean -> Double64 (B15)",GetResourceString(res_man,"B15_DESC"),"B15",new B15_DA_TransferNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Type Casts\Double64 -> Integer64 (B16)",GetResourceString(res_man,"B16_DESC"),"B16",new B16_AI_TransferNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Type Casts\Integer64 -> Double64 (B17)",GetResourceString(res_man,"B17_DESC"),"B17",new B17_IA_TransferNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Type Casts\Integer64 -> Boolean (B18)",GetResourceString(res_man,"B18_DESC"),"B18",new B18_ID_TransferNode(Guid.Empty)));
#if BOXES_B19_DI_TRANSFERNODE // B19_DI_TransferNode: never came
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Type Casts\Boolean -> Integer64 (B19)",GetResourceString(res_man,"B19_DESC"),"B19",new B19_DI_TransferNode(Guid.Empty)));
#endif

            // This entry and the next share the code "B30", the B30_DESC text and the same group,
            // but wrap different node classes. The same holds for B31, B107 and B108 further down.
            // Anything that looks boxes up by that code string alone cannot tell them apart, and
            // the order of the Add calls decides which one is found first.
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Controllers\Direct Acting (Cooling)\OLD On/Off Control (w changed to parameter) (B30)",GetResourceString(res_man,"B30_DESC"),"B30",new NodeActivation(new object[] { B30_to_B31_OnOffControlSequenceNode.ActingType.direct }),new B30_to_B31_OnOffControlSequenceNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Controllers\Direct Acting (Cooling)\On/Off Control (B30)",GetResourceString(res_man,"B30_DESC"),"B30",new NodeActivation(new object[] { B30_to_B31_NEWOnOffControlSequenceNode.ActingType.direct }),new B30_to_B31_NEWOnOffControlSequenceNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Controllers\Direct Acting (Cooling)\P (B32)",GetResourceString(res_man,"B32_DESC"),"B32",new NodeActivation(new object[] { B32_to_B37_PIDNode.RegulatorType.P, B32_to_B37_PIDNode.ActingType.direct }),new B32_to_B37_PIDNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Controllers\Direct Acting (Cooling)\PI (B34)",GetResourceString(res_man,"B34_DESC"),"B34",new NodeActivation(new object[] { B32_to_B37_PIDNode.RegulatorType.PI, B32_to_B37_PIDNode.ActingType.direct }),new B32_to_B37_PIDNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Controllers\Direct Acting (Cooling)\PID (B36)",GetResourceString(res_man,"B36_DESC"),"B36",new NodeActivation(new object[] { B32_to_B37_PIDNode.RegulatorType.PID, B32_to_B37_PIDNode.ActingType.direct }),new B32_to_B37_PIDNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Controllers\Reverse Acting (Heating)\OLD On/Off Control (w changed to parameter) (B31)",GetResourceString(res_man,"B31_DESC"),"B31",new NodeActivation(new object[] { B30_to_B31_OnOffControlSequenceNode.ActingType.reverse }),new B30_to_B31_OnOffControlSequenceNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Controllers\Reverse Acting (Heating)\On/Off Control (B31)",GetResourceString(res_man,"B31_DESC"),"B31",new NodeActivation(new object[] { B30_to_B31_NEWOnOffControlSequenceNode.ActingType.reverse }),new B30_to_B31_NEWOnOffControlSequenceNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Controllers\Reverse Acting (Heating)\P (B33)",GetResourceString(res_man,"B33_DESC"),"B33",new NodeActivation(new object[] { B32_to_B37_PIDNode.RegulatorType.P, B32_to_B37_PIDNode.ActingType.reverse }),new B32_to_B37_PIDNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Controllers\Reverse Acting (Heating)\PI (B35)",GetResourceString(res_man,"B35_DESC"),"B35",new NodeActivation(new object[] { B32_to_B37_PIDNode.RegulatorType.PI, B32_to_B37_PIDNode.ActingType.reverse }),new B32_to_B37_PIDNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Controllers\Reverse Acting (Heating)\PID (B37)",GetResourceString(res_man,"B37_DESC"),"B37",new NodeActivation(new object[] { B32_to_B37_PIDNode.RegulatorType.PID, B32_to_B37_PIDNode.ActingType.reverse }),new B32_to_B37_PIDNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Min (B45)",GetResourceString(res_man,"B45_DESC"),"B45",new NodeActivation(new object[] { B50_to_B52_MinMaxAverageValueNode.ModeType.min }),new B50_to_B52_MinMaxAverageValueNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Max (B46)",GetResourceString(res_man,"B46_DESC"),"B46",new NodeActivation(new object[] { B50_to_B52_MinMaxAverageValueNode.ModeType.max }),new B50_to_B52_MinMaxAverageValueNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Average (B47)",GetResourceString(res_man,"B47_DESC"),"B47",new NodeActivation(new object[] { B50_to_B52_MinMaxAverageValueNode.ModeType.average }),new B50_to_B52_MinMaxAverageValueNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Smart Average (B48)",GetResourceString(res_man,"B48_DESC"),"B48",new B59_SmartAverageNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Addition (B49)",GetResourceString(res_man,"B49_DESC"),"B49",new NodeActivation(new object[] { B53_to_B54_SummationSubtractionNode.ModeType.plus_only }),new B53_to_B54_SummationSubtractionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Addition-Subtraction (B50)",GetResourceString(res_man,"B50_DESC"),"B50",new NodeActivation(new object[] { B53_to_B54_SummationSubtractionNode.ModeType.all }),new B53_to_B54_SummationSubtractionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Multiplier (B51)",GetResourceString(res_man,"B51_DESC"),"B51",new NodeActivation(new object[] { B55_to_B56_MultiplierNode.ModeType.multiplier }),new B55_to_B56_MultiplierNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Linear Function (B52)",GetResourceString(res_man,"B52_DESC"),"B52",new NodeActivation(new object[] { B55_to_B56_MultiplierNode.ModeType.linear_function }),new B55_to_B56_MultiplierNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Abs (B53)",GetResourceString(res_man,"B53_DESC"),"B53",new B57_AbsNode(Guid.Empty)));
#if BOXES_B58_DIVNODE // B58_DivNode: left out of the build (see the project file)
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Div (B54)",GetResourceString(res_man,"B54_DESC"),"B54",new B58_DivNode(Guid.Empty)));
#endif
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Signum (B55)",GetResourceString(res_man,"B55_DESC"),"B55",new B60_SgnNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Truncation (B56)",GetResourceString(res_man,"B56_DESC"),"B56",new B61_TruncationNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Sign Reverse (B57)",GetResourceString(res_man,"B57_DESC"),"B57",new B62_SignReverseNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Equality (B58)",GetResourceString(res_man,"B58_DESC"),"B58",new B58_EqualityNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Elementary Functions\N-th power (B62)",GetResourceString(res_man,"B62_DESC"),"B62",new NodeActivation(new object[] { B62_to_B69_FunctionNode.OperationType.pow }),new B62_to_B69_FunctionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Elementary Functions\N-th radix (B63)",GetResourceString(res_man,"B63_DESC"),"B63",new NodeActivation(new object[] { B62_to_B69_FunctionNode.OperationType.sqrt }),new B62_to_B69_FunctionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Elementary Functions\Common Logarithm (B64)",GetResourceString(res_man,"B64_DESC"),"B64",new NodeActivation(new object[] { B62_to_B69_FunctionNode.OperationType.log }),new B62_to_B69_FunctionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Elementary Functions\Exponential Function 10^(x) (B65)",GetResourceString(res_man,"B65_DESC"),"B65",new NodeActivation(new object[] { B62_to_B69_FunctionNode.OperationType.exp10 }),new B62_to_B69_FunctionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Elementary Functions\Natural Logarithm (B66)",GetResourceString(res_man,"B66_DESC"),"B66",new NodeActivation(new object[] { B62_to_B69_FunctionNode.OperationType.ln }),new B62_to_B69_FunctionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Elementary Functions\Exponential Function e^(x) (B67)",GetResourceString(res_man,"B67_DESC"),"B67",new NodeActivation(new object[] { B62_to_B69_FunctionNode.OperationType.exp }),new B62_to_B69_FunctionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Elementary Functions\Sine (B68)",GetResourceString(res_man,"B68_DESC"),"B68",new NodeActivation(new object[] { B62_to_B69_FunctionNode.OperationType.sin }),new B62_to_B69_FunctionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Real\Elementary Functions\Cosine (B69)",GetResourceString(res_man,"B69_DESC"),"B69",new NodeActivation(new object[] { B62_to_B69_FunctionNode.OperationType.cos }),new B62_to_B69_FunctionNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Integer\Min (B72)",GetResourceString(res_man,"B72_DESC"),"B72",new NodeActivation(new object[] { B72_to_B73_MinMaxIntegerNode.ModeType.min }),new B72_to_B73_MinMaxIntegerNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Integer\Max (B73)",GetResourceString(res_man,"B73_DESC"),"B73",new NodeActivation(new object[] { B72_to_B73_MinMaxIntegerNode.ModeType.max }),new B72_to_B73_MinMaxIntegerNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Integer\Addition (B74)",GetResourceString(res_man,"B74_DESC"),"B74",new NodeActivation(new object[] { B74_to_B75_IntegerSummationSubtractionNode.ModeType.plus_only }),new B74_to_B75_IntegerSummationSubtractionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Integer\Addition-Subtraction (B75)",GetResourceString(res_man,"B75_DESC"),"B75",new NodeActivation(new object[] { B74_to_B75_IntegerSummationSubtractionNode.ModeType.all }),new B74_to_B75_IntegerSummationSubtractionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Integer\Integer Multiplication (B76)",GetResourceString(res_man,"B76_DESC"),"B76",new B76_IntegerMultiplicationNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Integer\Integer Division (B77)",GetResourceString(res_man,"B77_DESC"),"B77",new B77_IntegerDivNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Integer\Increment (B78)",GetResourceString(res_man,"B78_DESC"),"B78",new NodeActivation(new object[] { B78_to_B79_IncDecNode.OperationType.inc }),new B78_to_B79_IncDecNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Mathematics - Integer\Decrement (B79)",GetResourceString(res_man,"B79_DESC"),"B79",new NodeActivation(new object[] { B78_to_B79_IncDecNode.OperationType.dec }),new B78_to_B79_IncDecNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Transfer Functions\Two Point Function (B80)",GetResourceString(res_man,"B80_DESC"),"B80",new B70_TwoPointFunctionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Transfer Functions\(Three and) Four Point Function (B81)",GetResourceString(res_man,"B81_DESC"),"B81",new B71_FourPointFunctionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Transfer Functions\Limits (B82)",GetResourceString(res_man,"B82_DESC"),"B82",new B72_UpperAndLowerLimitNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Transfer Functions\Linear interpolation (B83)",GetResourceString(res_man,"B83_DESC"),"B83",new B80_LinearInterpolationNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Time Dependent\Slew Rate Limit (B84)",GetResourceString(res_man,"B84_DESC"),"B84",new B82_SlowRateLimitNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Time Dependent\Variable Slew Rate Limit (B85)",GetResourceString(res_man,"B85_DESC"),"B85",new B85_VariableSlewRateLimitNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Time Dependent\Filter (B86)",GetResourceString(res_man,"B86_DESC"),"B86",new B83_FilterNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Time Dependent\Pulse Width Modulation (B87)",GetResourceString(res_man,"B87_DESC"),"B87",new B84_PulseWidthModulationNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Time Blocks\DateTime To Time/Date (B96)",GetResourceString(res_man,"B96_DESC"),"B96",new B96_DateTimeToDateTimeConversionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Time Blocks\Time/Date To Total Seconds (B97)",GetResourceString(res_man,"B97_DESC"),"B97",new B97_DateTimeToTotalSecConversionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Time Blocks\Total Seconds To Time/Date (B98)",GetResourceString(res_man,"B98_DESC"),"B98",new B98_TotalSecToDateTimeConversionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Time Blocks\PC Time (B99)",GetResourceString(res_man,"B99_DESC"),"B99",new B99_PCTimeNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Time Blocks\Conversions\Time Conversion (B100)",GetResourceString(res_man,"B100_DESC"),"B100",new B100_TimeConversionNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Specials\Double64 Memory (B105)",GetResourceString(res_man,"B105_DESC"),"B105",new B105_AnalogueMemoryNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Specials\Integer64 Memory (B106)",GetResourceString(res_man,"B106_DESC"),"B106",new B106_IntegerMemoryNode(Guid.Empty)));
            // The OLD entries stay listed next to their replacements, each with its own node
            // class, under the same code and description.
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Specials\OLD Analogue Incremental Counter (parameter renamed) (B107)",GetResourceString(res_man,"B107_DESC"),"B107",new B107_AnalogueIncrementalCounterNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Specials\Analogue Incremental Counter (B107)",GetResourceString(res_man,"B107_DESC"),"B107",new B107_NEWAnalogueIncrementalCounterNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Specials\Beep (B108)",GetResourceString(res_man,"B108_DESC"),"B108",new B108_NEWBeepNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Specials\OLD Beep",GetResourceString(res_man,"B108_DESC"),"B108",new B108_BeepNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Specials\Double64 Shift Register (B110)",GetResourceString(res_man,"B110_DESC"),"B110",new B110_ShiftRegisterNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Specials\Integer64 Shift Register (B111)",GetResourceString(res_man,"B111_DESC"),"B111",new B111_IntegerShiftRegisterNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Specials\State Map (B112)",GetResourceString(res_man,"B112_DESC"),"B112",new B112_StateMapNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Specials\Integrator (B113)",GetResourceString(res_man,"B113_DESC"),"B113",new B113_Integrator(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_ANALOGUE_GROUP,@"Specials\DEBUG (B150)",GetResourceString(res_man,"B150_DESC"),"B150",new B150_DebugNode(Guid.Empty)));

            // Boolean boxes
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Sources\Fixed Value (BD1)",GetResourceString(res_man,"BD1_DESC"),"BD1",new BD1_FixedDigitalValueNode(Guid.Empty)));
#if BOXES_BD25_PULSEGENERATORNODE // BD25_PulseGeneratorNode: left out of the build (see the project file)
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Sources\Pulse Generator (BD2)",GetResourceString(res_man,"BD2_DESC"),"BD2",new BD25_PulseGeneratorNode(Guid.Empty)));
#endif

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Logical Operations\NOT (BD3)",GetResourceString(res_man,"BD3_DESC"),"BD3",new BD2_NOTNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Logical Operations\OR (BD4)",GetResourceString(res_man,"BD4_DESC"),"BD4",new NodeActivation(new object[] { BD3_to_BD7_LogicalOperationsNode.OperationType.OR }),new BD3_to_BD7_LogicalOperationsNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Logical Operations\NOR (BD5)",GetResourceString(res_man,"BD5_DESC"),"BD5",new NodeActivation(new object[] { BD3_to_BD7_LogicalOperationsNode.OperationType.NOR }),new BD3_to_BD7_LogicalOperationsNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Logical Operations\XOR (BD6)",GetResourceString(res_man,"BD6_DESC"),"BD6",new NodeActivation(new object[] { BD3_to_BD7_LogicalOperationsNode.OperationType.XOR }),new BD3_to_BD7_LogicalOperationsNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Logical Operations\AND (BD7)",GetResourceString(res_man,"BD7_DESC"),"BD7",new NodeActivation(new object[] { BD3_to_BD7_LogicalOperationsNode.OperationType.AND }),new BD3_to_BD7_LogicalOperationsNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Logical Operations\NAND (BD8)",GetResourceString(res_man,"BD8_DESC"),"BD8",new NodeActivation(new object[] { BD3_to_BD7_LogicalOperationsNode.OperationType.NAND }),new BD3_to_BD7_LogicalOperationsNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Logical Operations\Generic function (BD100)",GetResourceString(res_man,"BD100_DESC"),"BD100",new BD100_GenericLogicalOperation(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Switches\Digital Switch (BD9)",GetResourceString(res_man,"BD9_DESC"),"BD9",new BD11_DigitalSwitchNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Switches\Multiplexer (BD10)",GetResourceString(res_man,"BD10_DESC"),"BD10",new BD12_MultiplexerNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Switches\Demultiplexer (BD11)",GetResourceString(res_man,"BD11_DESC"),"BD11",new BD13_DemultiplexerNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Time Dependent\Switch-on Delay (BD12)",GetResourceString(res_man,"BD12_DESC"),"BD12",new NodeActivation(new object[] { BD8_to_BD10_TimerNode.TimerType.ondelay }),new BD8_to_BD10_TimerNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Time Dependent\Switch-off Delay (BD13)",GetResourceString(res_man,"BD13_DESC"),"BD13",new NodeActivation(new object[] { BD8_to_BD10_TimerNode.TimerType.offdelay }),new BD8_to_BD10_TimerNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Time Dependent\Switch-on/off Delay (BD14)",GetResourceString(res_man,"BD14_DESC"),"BD14",new NodeActivation(new object[] { BD8_to_BD10_TimerNode.TimerType.onoffdelay }),new BD8_to_BD10_TimerNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Time Dependent\Digital Filter (BD15)",GetResourceString(res_man,"BD15_DESC"),"BD15",new BD29_DigitalFilterNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Composition/Decomposition\OLD Composition Node (BD16)",GetResourceString(res_man,"BD16_DESC"),"BD16",new BD16_BitCompositionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Composition/Decomposition\OLD Decomposition Node (BD17)",GetResourceString(res_man,"BD17_DESC"),"BD17",new BD17_BitDecompositionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Composition/Decomposition\Composition Node (BD18)",GetResourceString(res_man,"BD18_DESC"),"BD18",new BD18_Bit_CompositionNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Composition/Decomposition\Decomposition Node (BD19)",GetResourceString(res_man,"BD19_DESC"),"BD19",new BD19_Bit_DecompositionNode(Guid.Empty)));
#if BOXES_BD54_INT_DECOMPOSITIONNODE // BD54_Int_DecompositionNode: left out of the build (see the project file)
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Composition/Decomposition\Int decomposition (BD54)",GetResourceString(res_man,"BD54_DESC"),"BD54",new BD54_Int_DecompositionNode(Guid.Empty)));
#endif
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Composition/Decomposition\Int composition (BD55)",GetResourceString(res_man,"BD55_DESC"),"BD55",new BD55_Int_CompositionNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Counters\Counter (BD30)",GetResourceString(res_man,"BD30_DESC"),"BD30",new BD30_CounterNode(Guid.Empty)));

            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Specials\Single Alarm Memory (BD49)",GetResourceString(res_man,"BD49_DESC"),"BD49",new BD49_SingleAlarmMemoryNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Specials\Alarm Memory (BD50)",GetResourceString(res_man,"BD50_DESC"),"BD50",new BD50_AlarmMemoryNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Specials\Boolean Memory (BD51)",GetResourceString(res_man,"BD51_DESC"),"BD51",new BD51_DigitalMemoryNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Specials\Flip Flop Circuit (BD52)",GetResourceString(res_man,"BD52_DESC"),"BD52",new BD52_FlipFlopNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Specials\Latch (BD53)",GetResourceString(res_man,"BD53_DESC"),"BD53",new BD53_LatchFlipFlopNode(Guid.Empty)));
            m_available_boxes.Add(new AlvoTixBasicBoxesDescription(BASIC_DIGITAL_GROUP,@"Specials\Check Communication (BD90)",GetResourceString(res_man,"BD90_DESC"),"BD90",new B90_ComCheckNode(Guid.Empty)));
        }

        /// <summary>
        /// Returns the key itself when there is no manager or the key has no entry, so a missing
        /// translation shows up as text like "B45_DESC" rather than an empty description. Lookups
        /// use the current UI culture.
        /// </summary>
        private string GetResourceString(System.Resources.ResourceManager res_man, string key)
        {
            if (res_man == null)
                return key;
            // ResourceManager.GetString returns null for an unknown key, which is why the fallback
            // below is needed.
            string ret = res_man.GetString(key);
            if (ret != null)
                return ret;
            return key;
        }

        #region Public interface

        /// <summary>
        /// Fixed identity reported through LibraryGUID. It is a constant so that every build and
        /// every instance reports the same value.
        /// </summary>
        private static readonly Guid m_library_guid = new Guid("66D0C7AE-559A-4d50-8954-FB6F502DC094");
        public Guid LibraryGUID { get { return m_library_guid; } }

        /// <summary>
        /// Fixed display name; it is not read from the resource file, so it is not localized.
        /// </summary>
        public string LibraryName { get { return "Basic blocks"; } }

        /// <summary>
        /// Filled only by the constructor. Both lookups cast every element to FBDDescription in
        /// foreach, so adding any other type here would make them throw InvalidCastException. The
        /// field initializer runs before the constructor body, so the list exists when the Add
        /// calls run.
        /// </summary>
        private ArrayList m_available_boxes = new ArrayList();

        /// <summary>
        /// Linear search that needs both the group and the name to match exactly, case-sensitive,
        /// and returns null otherwise. When two entries carry the same group and name, only the
        /// earlier one can ever be returned.
        /// </summary>
        public FBDDescription GetFBD(string group, string name)
        {
            foreach (FBDDescription fbd in m_available_boxes)
                if ((fbd.Name == name) && (fbd.Group == group))
                    return fbd;
            return null;
        }

        /// <summary>
        /// Returns the first entry whose TypeEquals accepts the node, or null when none does.
        /// Several entries below wrap the same node class and differ only in their NodeActivation
        /// arguments, as with the PID and switch boxes. If TypeEquals matches more than one of
        /// them, the one added earliest wins, so reordering the Add calls can change which
        /// description a node resolves to.
        /// </summary>
        public FBDDescription GetFBD(FunctionNode node)
        {
            foreach (FBDDescription fbd in m_available_boxes)
                if (fbd.TypeEquals(node))
                    return fbd;
            return null;
        }

        /// <summary>
        /// Builds a fresh node from a runtime type name. It does not consult m_available_boxes, so
        /// it can build types that have no catalogue entry, and it applies no NodeActivation
        /// arguments.
        /// </summary>
        public FunctionNode CreateNode(String type_name, Guid guid)
        {
            // Type.GetType with a name that is not assembly-qualified only searches the executing
            // assembly and mscorlib, so nodes from other assemblies need their full
            // assembly-qualified name. If the type is not found, GetType returns null and
            // CreateInstance throws ArgumentNullException rather than returning null. The type
            // also needs a public parameterless constructor, otherwise CreateInstance throws. A
            // type that loads but is not a FunctionNode gives null through "as".
            FunctionNode ret = System.Activator.CreateInstance(Type.GetType(type_name)) as FunctionNode;
            // Guid.Empty means "no identity supplied", so the node keeps whatever GUID its own
            // constructor set. Any other value overwrites it, which lets a caller recreate a node
            // under a stored identity.
            if ((ret != null)&&(guid != Guid.Empty))
                ret.GUID = guid;
            return ret;
        }

        /// <summary>
        /// Hands out the live list's enumerator rather than a copy. Modifying m_available_boxes
        /// while a caller is iterating would make that enumerator throw on its next MoveNext.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_available_boxes.GetEnumerator();
        }

        #endregion
    }
}
