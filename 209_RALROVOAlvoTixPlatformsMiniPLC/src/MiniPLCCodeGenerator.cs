/*
 * Collects a project's nodes for the MiniPLC device and serializes them into a binary image.
 * Initialize resets all state and, unless only used variables are wanted, maps every storage
 * variable first. The two generation passes keep the supported nodes in m_initialization_items and
 * m_evaluation_items, and CheckNode reports any other node. GenerationDone writes nothing if a
 * node was reported. Otherwise it writes a header, the variable table and the two block lists into
 * CodeImage. MapVariable hands out variable indexes in order of first use, and the table and every
 * block's terminal indexes share them, so the table must be complete before it is written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.AlvoTix.Platforms.IDEExtension;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Platforms;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.Platforms.MiniPLC
{
    /// <summary>
    /// The MiniPLC code generator: Evaluation.GenerateCode walks the project and hands every node over
    /// (initialization pass, then evaluation pass); GenerationDone writes the image the device runs:
    /// its variables by index and, for each pass, the blocks with the indexes of their terminals' variables.
    /// A block the platform doesn't support is a compiler error and leaves no image.
    /// </summary>
    class MiniPLCCodeGenerator : ICodeGenerator
    {
        private CodeGeneratorCreationParameters m_parameters;
        private Platform m_platform;
        /// <summary>
        /// When false, Initialize puts every storage variable into the table; when true, only
        /// variables attached to saved blocks' terminals get indexes.
        /// </summary>
        private bool m_generate_only_used_variables;

        private List<InitializationItem> m_initialization_items;
        private List<EvaluationItem> m_evaluation_items;
        /// <summary>
        /// Each mapping's VariableIndex equals its position in this list.
        /// </summary>
        private List<NativeVariableMapping> m_variables;
        /// <summary>
        /// Keeps one variable from getting two indexes. It also tells GetVariablesDescription which
        /// variables went into the image.
        /// </summary>
        private Dictionary<Guid, NativeVariableMapping> m_variables_by_guid;
        private bool m_errors;
        /// <summary>
        /// Null until GenerationDone succeeds, and reset to null by Initialize.
        /// </summary>
        private byte[] m_code_image;

        public byte[] CodeImage { get { return m_code_image; } }

        public MiniPLCCodeGenerator(CodeGeneratorCreationParameters parameters, Platform platform, bool generate_only_used_variables)
        {
            m_parameters = parameters;
            m_platform = platform;
            m_generate_only_used_variables = generate_only_used_variables;
        }

        /// <summary>Strings the device reads: a short length, then the ASCII bytes (texts come without diacritics); null is empty.</summary>
        internal static void SaveString(BinaryWriter bw, string str)
        {
            // ASCII encoding replaces each non-ASCII character with '?', one byte per character.
            // For example, "Pump" is written as the length 4 in two little-endian bytes, then four
            // bytes.
            byte[] bytes = Encoding.ASCII.GetBytes(str ?? "");
            bw.Write((short)bytes.Length);
            bw.Write(bytes);
        }

        #region ICodeGenerator

        public void Initialize()
        {
            m_initialization_items = new List<InitializationItem>();
            m_evaluation_items = new List<EvaluationItem>();
            m_variables = new List<NativeVariableMapping>();
            m_variables_by_guid = new Dictionary<Guid, NativeVariableMapping>();
            m_errors = false;
            m_code_image = null;

            // These are mapped before any block, so storage variables take indexes 0 to n-1 in the
            // storage's enumeration order.
            if (!m_generate_only_used_variables && m_parameters.VariableStorage != null)
                foreach (DictionaryEntry entry in m_parameters.VariableStorage)
                {
                    VariableItem item = entry.Value as VariableItem;
                    if (item != null)
                        MapVariable(item.EngineVariable);
                }
        }

        /// <summary>
        /// The grouping and expression callbacks do nothing; only nodes reach the image.
        /// </summary>
        public void GroupStarted(ExpressionGroup group) { }
        public void GroupEnded(ExpressionGroup group) { }
        public void ExpressionListStarted(ExpressionItemsList list) { }
        public void ExpressionListEnded(ExpressionItemsList list) { }
        public void ExpressionStarted(ExpressionItem expression) { }
        public void ExpressionEnded(ExpressionItem expression) { }

        public void GenerateInitializationCode(FunctionNode node)
        {
            // An unsupported node is reported and left out here.
            if (CheckNode(node))
                m_initialization_items.Add(new InitializationItem(node));
        }

        public void GenerateEvaluationCode(FunctionNode node)
        {
            // The support was reported in the initialization pass already.
            if (m_platform.Capabilities.SupportsFunctionNode(node.GetType().Name) || node.GetType() == typeof(VariableBindingNode))
                m_evaluation_items.Add(new EvaluationItem(node));
        }

        public void GenerationDone()
        {
            // A reported node leaves CodeImage null.
            if (m_errors)
                return;

            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    // header, version
                    bw.Write(Encoding.ASCII.GetBytes("MiniPLC program image"));
                    // Writes format version 1, then the project's 16-byte GUID and the save time
                    // as Ticks, a 64-bit count.
                    bw.Write((short)1);
                    bw.Write(m_parameters.ProjectGUID.ToByteArray());
                    bw.Write(m_parameters.ProjectSaveTime.Ticks);
                    SaveString(bw, m_parameters.ProjectName);
                    SaveString(bw, m_parameters.EditedBy);
                    bw.Write(m_parameters.EditedTime.Ticks);

                    // the blocks first map the variables they use, so the table is written after them
                    using (MemoryStream blocks = new MemoryStream())
                    {
                        using (BinaryWriter bb = new BinaryWriter(blocks))
                        {
                            // Each pass's block count is written as a 32-bit int before its
                            // blocks.
                            bb.Write(m_initialization_items.Count);
                            foreach (InitializationItem item in m_initialization_items)
                                SaveNode(bb, item.Node);
                            bb.Write(m_evaluation_items.Count);
                            foreach (EvaluationItem item in m_evaluation_items)
                                SaveNode(bb, item.Node);
                        }

                        // SaveNode has already mapped every terminal variable, so this count
                        // covers every index a block refers to.
                        bw.Write(m_variables.Count);
                        foreach (NativeVariableMapping mapping in m_variables)
                        {
                            bw.Write(mapping.VariableIndex);
                            bw.Write(mapping.GUID.ToByteArray());
                            // The origin is written as a single byte, taken from VariableOriginOf.
                            bw.Write((byte)VariableOriginOf(mapping.GUID));
                            SaveString(bw, mapping.EngineVariableName);
                        }
                        // The block bytes follow the table in the image.
                        bw.Write(blocks.ToArray());
                    }
                }
                // MemoryStream.ToArray still works after the writer has disposed the stream.
                m_code_image = ms.ToArray();
            }
        }

        #endregion

        /// <summary>The variables of one selection, as the remote access of the device lists them.</summary>
        public VariableDescriptionList GetVariablesDescription(VariableSelection selection)
        {
            // The same remote version is stamped on the list and on each description.
            VariableDescriptionList descriptions = new VariableDescriptionList(new RemoteVersion(0, 3, 0, 0));
            if (m_parameters.VariableStorage == null)
                return descriptions;

            foreach (DictionaryEntry entry in m_parameters.VariableStorage)
            {
                VariableItem item = entry.Value as VariableItem;
                if (item == null || item.EngineVariable == null)
                    continue;
                bool pass;
                switch (selection)
                {
                    case VariableSelection.LocalVariables: pass = item.VariableOrigin == VariableOrigin.LocalVariable; break;
                    case VariableSelection.OutputVariables: pass = item.VariableOrigin == VariableOrigin.OutputVariable; break;
                    case VariableSelection.InputVariables: pass = item.VariableOrigin == VariableOrigin.InputVariable; break;
                    // Any other selection lets every variable through.
                    default: pass = true; break;
                }
                // only the variables that went into the image
                if (pass && (m_variables_by_guid == null || m_variables_by_guid.ContainsKey(item.EngineVariable.GUID)))
                    descriptions.AddDescription(new VariableDescription(new RemoteVersion(0, 3, 0, 0), item.EngineVariable.GUID, item.EngineVariable.Name,
                        item.VariableNamePrefix, item.EngineVariable.Unit, VariableImage.GetVariableType(item.EngineVariable)));
            }
            descriptions.AlphabeticallySort();
            return descriptions;
        }

        /// <summary>The links (variable bindings) are the engine's own; any other block must be one the platform supports.</summary>
        private bool CheckNode(FunctionNode node)
        {
            // Uses the same test as GenerateEvaluationCode, so both passes keep the same nodes.
            if (node.GetType() == typeof(VariableBindingNode) || m_platform.Capabilities.SupportsFunctionNode(node.GetType().Name))
                return true;

            // Setting m_errors here stops GenerationDone from writing an image, even when there is
            // nowhere to report the message.
            m_errors = true;
            if (m_parameters.CompilerOutputResults != null)
                m_parameters.CompilerOutputResults.AddMessage(new CompilerMessage(CompilerMessageType.Error, "",
                    string.Format("The block \"{0}\" ({1}) is not supported by the {2} platform.", node.NodeName, node.GetType().Name, m_platform.Name), node));
            return false;
        }

        /// <summary>Block: type name, GUID, then per terminal collection (inputs, parameters, outputs) the count and the variable indexes (-1: not connected).</summary>
        private void SaveNode(BinaryWriter bw, FunctionNode node)
        {
            SaveString(bw, node.GetType().Name);
            bw.Write(node.GUID.ToByteArray());
            // Collections are written in the fixed order inputs, parameters, outputs, and a null
            // collection is written as count 0.
            foreach (TerminalCollection terminals in new TerminalCollection[] { node.Inputs, node.Parameters, node.Outputs })
            {
                int count = terminals == null ? 0 : terminals.TerminalsListLength;
                bw.Write((short)count);
                for (int i = 0; i < count; i++)
                {
                    Terminal t = terminals.TerminalsList[i] as Terminal;
                    NativeVariableMapping mapping = t == null ? null : MapVariable(t.AttachedVariable);
                    // A terminal that is not a Terminal, or has no attached variable, writes -1.
                    // For example, two inputs, the first attached to the variable with index 3 and
                    // the second unattached, write the short 2, then 3 and -1.
                    bw.Write(mapping == null ? -1 : mapping.VariableIndex);
                }
            }
        }

        private NativeVariableMapping MapVariable(IVariable variable)
        {
            if (variable == null)
                return null;
            NativeVariableMapping mapping;
            // A variable seen before keeps its index. A new one gets the next index, equal to the
            // current count, so indexes run from 0 to n-1 without gaps.
            if (!m_variables_by_guid.TryGetValue(variable.GUID, out mapping))
            {
                mapping = new NativeVariableMapping(variable.Name, m_variables.Count, variable.GUID);
                m_variables.Add(mapping);
                m_variables_by_guid.Add(variable.GUID, mapping);
            }
            return mapping;
        }

        private GeneratedVariableOrigin VariableOriginOf(Guid guid)
        {
            // With no storage, or a GUID not found in it, the origin is Normal.
            VariableItem item = m_parameters.VariableStorage == null ? null : m_parameters.VariableStorage[guid];
            if (item == null)
                return GeneratedVariableOrigin.Normal;
            switch (item.VariableOrigin)
            {
                // Only HW and HWBlockControl have their own image origin; every other origin is
                // written as Normal.
                case VariableOrigin.HW: return GeneratedVariableOrigin.HW;
                case VariableOrigin.HWBlockControl: return GeneratedVariableOrigin.HWBlock;
                default: return GeneratedVariableOrigin.Normal;
            }
        }
    }
}
