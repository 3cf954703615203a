/*
 * Keeps the three lists that describe one application start, processes to launch, input files to
 * read back and output files, and moves them to and from XML. The save method writes a Processes,
 * an InputFiles and an OutputFiles section, in that order. The load method walks the reader
 * through whatever sections are present, rebuilding each list from its child elements, and returns
 * at the CommParams end element. Cloning starts from a fresh instance, discards its sample entries
 * and fills it with copies.
 */
using System.Collections.Generic;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MPC
{
    public class MPCHwAddrParametersMain : IMPCHwAddressParameters
    {
        /// <summary>
        /// The list properties below have no setters but hand out the live lists, so callers can
        /// add or remove entries directly; load and clone refill the same list objects rather than
        /// replacing them.
        /// </summary>
        private List<MPCDriverOutputFile> m_OutputFiles;
        public List<MPCDriverOutputFile> OutputFiles
        {
            get { return m_OutputFiles; }
        }

        private List<MPCDriverInputFile> m_InputFiles;
        public List<MPCDriverInputFile> InputFiles
        {
            get { return m_InputFiles; }            
        }

        private List<MPCDriverProcess> m_Procesess;
        public List<MPCDriverProcess> Processes
        {
            get { return m_Procesess; }
        }

        /// <summary>
        /// Passed on to the constructor of a clone; the load method uses its own parentDriver
        /// argument instead.
        /// </summary>
        private MPCDriverImplementation m_ParentDriver;

        /// <summary>
        /// Copied by the clone but neither written by the save method nor read by the load method,
        /// so it does not survive an XML round trip.
        /// </summary>
        private string m_WorkingDirectory;
        public string WorkingDirectory
        {
            get { return m_WorkingDirectory; }
            set { m_WorkingDirectory = value; }
        }
        

        /// <summary>
        /// Each list starts with one sample entry. Loading from XML clears a list only if its
        /// section element is present, so the sample entries survive whenever a
        /// section is missing.
        /// </summary>
        public MPCHwAddrParametersMain(MPCDriverImplementation parentDriver)
        {            
            m_OutputFiles = new List<MPCDriverOutputFile>();
            m_InputFiles = new List<MPCDriverInputFile>();
            m_Procesess = new List<MPCDriverProcess>();
            m_ParentDriver = parentDriver;

            MPCDriverOutputFile of = new MPCDriverOutputFile(parentDriver);
            of.FileName = @"c:\temp\test.out";
            of.WriteTemplate = "{schema0.T18.TPG_default} {SW.source}";            
            m_OutputFiles.Add(of);

            MPCDriverInputFile ifl = new MPCDriverInputFile();
            ifl.FileName = @"c:\temp\test.in";
            ifl.ReadingRegex = @"(.*)";
            // Goes through the setter, which keeps only the text before the first semicolon, so
            // this sample input file lists the single variable SW.inp1.
            ifl.ReadingRegexVariables = @"SW.inp1;";
            m_InputFiles.Add(ifl);

            MPCDriverProcess p = new MPCDriverProcess();
            p.ExecutablePath = @"C:\Program Files\scilab-5.1\bin\Scilex";
            p.ExecutableArguments = @" -f c:\temp\test.sce -nogui";
            p.WaitBeforeKill = 30000;
            m_Procesess.Add(p);
        }        

        

        /// <summary>
        /// Expects the writer to be inside an element that the caller opened and closes. Sections
        /// are written even for empty lists, where WriteEndElement emits a self-closing tag such as
        /// &lt;Processes /&gt;; the load method reads that as an empty list, so an emptied list
        /// stays empty after a round trip instead of getting the sample entry back.
        /// </summary>
        public void SaveCommunicationParametersToXMLImplementation(System.Xml.XmlWriter text_writer)
        {
            text_writer.WriteStartElement("Processes");
            foreach (var p in m_Procesess)
            {
                text_writer.WriteStartElement("Process");                
                text_writer.WriteElementString("ExecutablePath", p.ExecutablePath);
                text_writer.WriteElementString("ExecutableArguments", p.ExecutableArguments);
                text_writer.WriteElementString("WorkingDirectory", p.WorkingDirectory);
                // XmlConvert writes numbers in invariant form, which is what XmlConvert.ToInt32
                // expects in the load method.
                text_writer.WriteElementString("WaitBeforeKill", XmlConvert.ToString(p.WaitBeforeKill));
                text_writer.WriteElementString("Order", XmlConvert.ToString(p.Order));
                text_writer.WriteEndElement();
            }
            text_writer.WriteEndElement();

            text_writer.WriteStartElement("InputFiles");
            foreach (var ifl in m_InputFiles)
            {
                text_writer.WriteStartElement("InputFile");
                text_writer.WriteElementString("FileName", ifl.FileName);
                text_writer.WriteElementString("ReadingRegex", ifl.ReadingRegex);
                text_writer.WriteElementString("ReadingRegexVariables", ifl.ReadingRegexVariables);
                text_writer.WriteEndElement();
            }
            text_writer.WriteEndElement();

            text_writer.WriteStartElement("OutputFiles");
            foreach (var of in m_OutputFiles)
            {
                text_writer.WriteStartElement("OutputFile");
                text_writer.WriteElementString("FileName", of.FileName);
                text_writer.WriteElementString("WriteTemplate", of.WriteTemplate);
                // XmlConvert writes the flag as 'true' or 'false', both accepted by
                // ReadElementContentAsBoolean on load.
                text_writer.WriteElementString("Append", XmlConvert.ToString(of.Append));
                text_writer.WriteEndElement();
            }
            text_writer.WriteEndElement();
        }

        /// <summary>
        /// Walks the reader until the enclosing CommParams end element. Each section
        /// element replaces its list. Empty elements such as &lt;Processes/&gt; clear the list.
        /// </summary>
        public void LoadCommunicationParametersFromXMLImplementation(System.Xml.XmlReader comm_params_reader, MPCDriverImplementation parentDriver)
        {            
            // Runs while Auxiliary.ReadAndMoveToContent returns true. Sections are handled in
            // whatever order they appear and elements with other names are passed over; a section
            // that appears twice is cleared again, so the last one decides the list.
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                if (comm_params_reader.NodeType == XmlNodeType.Element)
                    switch (comm_params_reader.LocalName)
                    {
                        case "Processes":
                            {                                    
                                m_Procesess.Clear();
                                // An empty section element has no end tag, so without this break
                                // the inner loop would never see </Processes> and would read on
                                // through the following sections. The same holds for the two
                                // sections below.
                                if (comm_params_reader.IsEmptyElement)
                                    break;
                                while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
                                {
                                    // A <Process/> with no children adds nothing; only a non-empty
                                    // Process element starts a new entry, and that entry begins
                                    // with the MPCDriverProcess defaults.
                                    if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
                                        if (comm_params_reader.LocalName == "Process")
                                        {
                                            MPCDriverProcess p = new MPCDriverProcess();
                                            // Child elements are matched by local name only.
                                            // Unknown names are read past without effect, and
                                            // absent fields keep their defaults, for example
                                            // WaitBeforeKill stays 30000.
                                            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
                                            {
                                                switch (comm_params_reader.LocalName)
                                                {
                                                    case "WaitBeforeKill":
                                                        // A value XmlConvert cannot parse, such as '30 s' or
                                                        // one beyond the Int32 range, is swallowed and the
                                                        // field keeps its current value; Order below behaves
                                                        // the same way.
                                                        try { p.WaitBeforeKill = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
                                                        catch { }
                                                        break;
                                                    case "ExecutablePath":
                                                        p.ExecutablePath = comm_params_reader.ReadString();
                                                        break;
                                                    case "ExecutableArguments":
                                                        p.ExecutableArguments = comm_params_reader.ReadString();
                                                        break;
                                                    case "WorkingDirectory":
                                                        p.WorkingDirectory = comm_params_reader.ReadString();
                                                        break;
                                                    case "Order":
                                                        try { p.Order = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
                                                        catch { }
                                                        break;
                                                }
                                                // This end check stops the field loop; if the reader
                                                // runs out before </Process>, the partly read entry
                                                // is still added.
                                                if (comm_params_reader.LocalName == "Process" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                                                    break;
                                            }
                                            m_Procesess.Add(p);
                                        }

                                    // Stopping at </Processes> hands control back to the outer
                                    // loop for the next section.
                                    if (comm_params_reader.LocalName == "Processes" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                                        break;
                                }
                                break;
                            }
                        case "InputFiles":
                            {                                
                                m_InputFiles.Clear();
                                if (comm_params_reader.IsEmptyElement)
                                    break;
                                while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
                                {
                                    if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
                                        if (comm_params_reader.LocalName == "InputFile")
                                        {
                                            MPCDriverInputFile ifl = new MPCDriverInputFile();
                                            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
                                            {
                                                switch (comm_params_reader.LocalName)
                                                {
                                                    case "FileName":
                                                        ifl.FileName = comm_params_reader.ReadString();
                                                        break;
                                                    case "ReadingRegex":
                                                        ifl.ReadingRegex = comm_params_reader.ReadString();
                                                        break;
                                                    case "ReadingRegexVariables":
                                                        // Passed through the setter, so of 'a;b' only 'a' is
                                                        // kept.
                                                        ifl.ReadingRegexVariables = comm_params_reader.ReadString();
                                                        break;
                                                }

                                                if (comm_params_reader.LocalName == "InputFile" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                                                    break;
                                            }

                                            m_InputFiles.Add(ifl);
                                        }

                                    if (comm_params_reader.LocalName == "InputFiles" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                                        break;
                                }

                                break;
                            }
                        case "OutputFiles":
                            {                                
                                m_OutputFiles.Clear();
                                if (comm_params_reader.IsEmptyElement)
                                    break;
                                while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
                                {
                                    if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
                                        if (comm_params_reader.LocalName == "OutputFile")
                                        {
                                            // Built with the parentDriver passed to this call, not
                                            // with the one stored by the constructor.
                                            MPCDriverOutputFile of = new MPCDriverOutputFile(parentDriver);
                                            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
                                            {
                                                switch (comm_params_reader.LocalName)
                                                {
                                                    case "FileName":
                                                        of.FileName = comm_params_reader.ReadString();
                                                        break;
                                                    case "WriteTemplate":
                                                        of.WriteTemplate = comm_params_reader.ReadString();
                                                        break;
                                                    case "Append":
                                                        // ReadElementContentAsBoolean accepts 'true',
                                                        // 'false', '1' and '0' and throws otherwise; unlike
                                                        // the integer fields it has no try block, so a bad
                                                        // value ends the whole load with an exception.
                                                        of.Append = comm_params_reader.ReadElementContentAsBoolean();
                                                        break;
                                                }

                                                if (comm_params_reader.LocalName == "OutputFile" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                                                    break;
                                            }

                                            m_OutputFiles.Add(of);
                                        }

                                    if (comm_params_reader.LocalName == "OutputFiles" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                                        break;
                                }
                                break;
                            }
                    }

                // Returning here leaves the reader on the CommParams end element for the caller.
                if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                    return;
            }
        }

        public IMPCHwAddressParameters CloneCommunicationParameters()
        {
            // The constructor adds one sample entry to each list, so the three Clear calls are
            // needed: copying two processes without them would give the clone three.
            MPCHwAddrParametersMain ret = new MPCHwAddrParametersMain(m_ParentDriver);
            ret.InputFiles.Clear();
            ret.OutputFiles.Clear();
            ret.Processes.Clear();

            // Input files and processes are copied through Clone methods that build new objects,
            // so editing those entries in the clone does not touch this instance.
            foreach (var ifl in m_InputFiles)
                ret.InputFiles.Add(ifl.Clone());

            foreach (var of in m_OutputFiles)
                ret.OutputFiles.Add(of.Clone());

            foreach (var p in m_Procesess)
                ret.Processes.Add(p.Clone());

            ret.WorkingDirectory = m_WorkingDirectory;

            return ret;
        }
    }
}
