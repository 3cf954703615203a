/*
 * Reads an executable section and links it to its prototype, source lines, child variables and
 * nested methods. After the type UID comes a chain of optional 4-byte fields, each present per a
 * magic-token bit: language, flag, parameter count, debug count and implementation length. These
 * are followed by 4 bytes per parameter and then 12-byte debug records. SecondPass resolves the
 * prototype and builds the debug table, and ThirdPass then uses that prototype to type the child
 * variables and to list child exec sections as methods. GetCodePos maps a code offset to a file
 * and line. The two small structs pair a section or UID with an offset, or an offset with a source
 * line.
 */
using RALROVO.Core.Platforms;
using System.Collections.Generic;
using System.Diagnostics;

namespace RALROVO.SharkPLC.ImageParser
{
    public struct CallStackElement
    {
        public uint Uid;
        public uint Offset;

        public CallStackElement(uint uid, uint offset)
        {
            Uid = uid;
            this.Offset = offset;
        }

        public override string ToString()
        {
            // Formats as "uid:offset", for example "12:40".
            return string.Format("{0}:{1}", Uid, Offset);
        }
    }

    public struct CallStackDebugInfo
    {
        public ExecSection ExecSection;
        public uint Offset;
        public SourceFileSection SourceFile;
        public int LineNumber;

        public CallStackDebugInfo(ExecSection execSection, uint offset, SourceFileSection sourceFile, int lineNumber)
        {
            this.ExecSection = execSection;
            this.Offset = offset;
            this.SourceFile = sourceFile;
            this.LineNumber = lineNumber;
        }

        public override string ToString()
        {
            // Formats as "file:line" using the source file's name.
            return string.Format("{0}:{1}", SourceFile.Name, LineNumber);
        }
    }

    /// <summary>
    ///  Proxies parsed Exec sections.
    /// </summary>
    [DebuggerDisplay("EXE, kind = {MethodKind}, meta = {Metadata}, flag = {Flag}")]
    public class ExecSection : ProgramPartSection
    {
        internal bool IsLanguagePresent
        {
            get
            {
                return (this.MagicToken & 0x8) > 0;
            }
        }
        internal bool IsFlagPresent
        {
            get
            {
                return (this.MagicToken & 0x20) > 0;
            }
        }
        internal bool IsParamPresent
        {
            get
            {
                return (this.MagicToken & 0x80) > 0;
            }
        }
        internal bool IsDebugPresent
        {
            get
            {
                return (this.MagicToken & 0x100) > 0;
            }
        }

        internal bool IsImplementationLengthPresent
        {
            get
            {
                return (this.MagicToken & 0x200) > 0;
            }
        }
        internal int LanguageOffset
        {
            // Each offset adds 4 bytes only when the field before it is present, so every field's
            // position depends on all earlier presence bits.
            get { return this.TypeUidOffset + (IsTypeUidPresent ? 4 : 0); }
        }
        internal int FlagOffset
        {
            get { return this.LanguageOffset + (IsLanguagePresent ? 4 : 0); }
        }
        internal int ParamOffset
        {
            get { return this.FlagOffset + (IsFlagPresent ? 4 : 0); }
        }
        internal int DebugOffset
        {
            get { return this.ParamOffset + (IsParamPresent ? 4 : 0); }
        }

        internal int ImplementationLengthOffset
        {
            get { return this.DebugOffset + (IsDebugPresent ? 4 : 0); }
        }

        internal int ParamDescriptionOffset
        {
            get { return this.ImplementationLengthOffset + (IsImplementationLengthPresent ? 4 : 0); }
        }

        internal int DebugDescriptionOffset
        {
            // Skips 4 bytes per parameter; with a parameter count of 3 the debug records start 12
            // bytes after ParamDescriptionOffset.
            get { return this.ParamDescriptionOffset + this.GetSint32OrDefault(IsParamPresent, ParamOffset, 0) * 4; }
        }

        public MethodKind MethodKind
        {
            get
            {
                // The method kind is bits 24–27 of the metadata, left in place and not shifted.
                return (MethodKind)((uint)this.Metadata & 0x0F000000);
            }
        }

        public IList<DebugInfo> DebugInfos { get; private set; }

        FunctionPrototypeSection m_TypeSection;

        public FunctionPrototypeSection Prototype
        {
            get { return m_TypeSection; }
            protected set { m_TypeSection = value; }
        }

        List<MethodDescriptor> m_Methods = new List<MethodDescriptor>();
        List<ExecSection> m_MethodsImpl = new List<ExecSection>();

        IList<MethodDescriptor> m_MethodsRO;

        public IList<MethodDescriptor> Methods => m_MethodsRO;

        IList<ExecSection> m_MethodsImplRO;

        public IList<ExecSection> MethodsImpl => m_MethodsImplRO;

        /// <summary>
        /// Returns the last debug entry whose offset is at or below the given offset. Example with
        /// entry offsets 0, 10, 20 and offset 15: the search returns 2, entry 20 is above 15, so
        /// index 1 is used. Offset 25 returns 3, is clamped to 2 and gives entry 20. An empty
        /// table, or an offset before the first entry, gives false.
        /// </summary>
        public bool GetCodePos(uint offset, out SourceFileSection sourceFileSection, out int lineNr)
        {
            sourceFileSection = null;
            lineNr = 0;

            if (DebugInfos != null)
            {
                var index = FindDebugInfoIndex(offset);
                if (index >= DebugInfos.Count)
                    index = DebugInfos.Count - 1;
                // With an empty table the clamp leaves -1, and this check returns false.
                if (index < 0 || (index == 0 && offset < DebugInfos[index].Offset))
                    return false;

                if (DebugInfos[index].Offset > offset)
                    index--;

                if (index >= DebugInfos.Count || DebugInfos[index].Offset > offset)
                {
                    if (index == 0)
                        return false;
                    else
                        index--;
                }

                sourceFileSection = DebugInfos[index].File;
                lineNr = DebugInfos[index].Line;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Binary search over DebugInfos, which it assumes is sorted by ascending Offset. It
        /// returns the index of an exact match, or else the first index with a larger offset, which
        /// can equal Count.
        /// </summary>
        private int FindDebugInfoIndex(uint offset)
        {
            var first = 0;
            var last = DebugInfos.Count;

            while (first < last)
            {
                var mid = (first + last) / 2;
                if (DebugInfos[mid].Offset < offset)
                {
                    first = mid + 1;
                }
                else if (DebugInfos[mid].Offset > offset)
                {
                    last = mid;
                }
                else
                {
                    return mid;
                }
            }

            return first;

        }

        internal override void SecondPass()
        {
            // UID 0 is used when no type is referenced; `as` leaves Prototype null if the section
            // is not a FunctionPrototypeSection.
            Prototype = Image.GetSectionForUID(ReferencedTypeUid.GetValueOrDefault(0)) as FunctionPrototypeSection;

            var nrDebugInfos = GetSint32OrDefault(this.IsDebugPresent, this.DebugOffset, 0);
            var codePos = DebugDescriptionOffset;
            var debugInfos = new List<DebugInfo>();
            for (var i = 0; i < nrDebugInfos; i++)
            {
                // Each 12-byte record holds the source file UID at +4; the words at +8 and +0 are
                // passed as the remaining DebugInfo arguments.
                var debugInfo = new DebugInfo((SourceFileSection)Image.GetSectionForUID(GetUint32OrDefault(
                    true, codePos + 4, 0)
                    ), GetSint32OrDefault(true, codePos + 8, 0), GetSint32OrDefault(true, codePos + 0, 0));
                debugInfos.Add(debugInfo);

                codePos += 12;
            }

            DebugInfos = debugInfos.AsReadOnly();

            // AsReadOnly wraps the live lists, so methods added later in ThirdPass show up through
            // these views.
            this.m_MethodsImplRO = m_MethodsImpl.AsReadOnly();
            this.m_MethodsRO = m_Methods.AsReadOnly();

            base.SecondPass();
        }


        internal override void ThirdPass()
        {
            // resolve all child vars
            foreach (var child in ChildSections)
            {
                var var = child as VariableSection;
                if (var != null)
                {
                    // A variable named after the section itself gets the prototype's return type,
                    // except in programs.
                    if (var.Name == this.Name && !(this.Prototype is ProgramPrototypeSection))
                    {
                        // ensure that all variables with prototype name have the same type as the prototype
                        var.Type = Prototype.ReturnType;
                    }
                    else
                    {
                        foreach (var param in Prototype.Parameters)
                        {
                            // Names are matched exactly and the first matching parameter wins; its
                            // flags and metadata are OR-ed into the variable's own.
                            if (param.Name == var.Name)
                            {
                                var.Type = param.Type;
                                var.Flags |= param.Flag;
                                var.Metadata |= param.Metadata;
                                break;
                            }
                        }
                    }
                }
            }

            // Each nested exec section is recorded as a method, together with its own prototype.
            foreach (var child in ChildSections)
            {
                if (child is ExecSection)
                {
                    var execution = (ExecSection)child;
                    var proto = execution.Prototype;
                    this.m_Methods.Add(new MethodDescriptor(execution.Name, proto, execution));
                }
            }
        }


        public override object Clone()
        {
            // The clone gets fresh, empty method lists so that it does not share them with the
            // original.
            var clone = (ExecSection)base.Clone();
            clone.m_Methods = new List<MethodDescriptor>();
            clone.m_MethodsImpl = new List<ExecSection>();

            return clone;
        }
    }
}
