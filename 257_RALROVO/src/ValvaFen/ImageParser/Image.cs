using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Platforms;
using System.Linq;

namespace RALROVO.SharkPLC.ImageParser
{
        public class Image
        {
        #region Properties

        #region Private fields

        private List<Section>               m_Sections = new List<Section>();
        private List<VariableSection>       m_Variables = new List<VariableSection>();
        private List<NamespaceSection>      m_Namespaces = new List<NamespaceSection>();
        private Dictionary<uint, Section>   m_UIDMap = new Dictionary<uint, Section>();
        private Dictionary<Section, NamespaceSection> m_ExecFB2NamespaceMap = new Dictionary<Section, NamespaceSection>();

        #endregion

        /// <summary>
        /// Adds image's Section to current image object. Section will be automatically added into UID map and if its Variable of Namespace
        /// it will be added to actual namespace (in m_Variables or m_Namespaces collection for accelerated access
        /// </summary>
        /// <param name="section"></param>
        internal void AddSection(Section section)
        {
            m_Sections.Add(section);
            if (section is GlobalHeader)
            {
                GlobalHeader = (GlobalHeader)section;
            }
            else if ( section is DummySection)
            {
            }
            else if (section is SourceFileSection)
            {
                // Source file sections are always mapped, even with UID 0, so that GetCodePos can
                // resolve them by UID.
                m_UIDMap.Add(section.UID, section);
                // Do nothing (source section does not declare symobls)
            }
            else
            {
                if (section.UID != 0)
                    m_UIDMap.Add(section.UID, section);
                if (section is VariableSection)
                    m_Variables.Add((VariableSection)section);
                if (section is NamespaceSection)
                    m_Namespaces.Add((NamespaceSection)section);
                
            }
        }

        public NamespaceSection DefaultNamespace
        {
            get
            {
                return m_DefaultNamespace;
            }
            private set
            {
                m_DefaultNamespace = value;
            }
        }

        public GlobalHeader GlobalHeader
        {
            get
            {
                return m_GlobalHeader;
            }
            private set
            {
                m_GlobalHeader = value;
            }
        }
        #endregion

        private NamespaceSection m_DefaultNamespace;
        private GlobalHeader m_GlobalHeader;

        public IList<NamespaceSection> Namespaces
        {
            get { return m_Namespaces.AsReadOnly(); }
        }

        public IList<Section> Sections
        {
            get { return m_Sections.AsReadOnly(); }
        }

        public IList<VariableSection> Variables
        {
            get { return m_Variables.AsReadOnly(); }
        }

        /// <summary>
        /// Gets Section instance based on its Unique identifier ID. (Unique identifier ID of section is acquired during Sections's creation from inspecting binary image)
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public Section GetSectionForUID(uint uid)
        {
            Section result = null;
            // UID 0 means no section and always yields null, even though the map could hold
            // primitive types registered with other UIDs.
            if (uid != 0)
                m_UIDMap.TryGetValue(uid, out result);
            return result;
        }

        /// <summary>
        /// Gets the section in the hierarchy whose relative path(passed as parameter "path") begin at root parameter. If the complete path exists the corresponding Section is returned
        /// otherwise method returns null
        /// </summary>
        /// <param name="root">
        /// The root section of hierarchy that will be searched for the given subsection.
        /// </param>
        /// <param name="path">
        /// The path should be the relative path of desired section beginning at root element. 
        /// </param>
        /// <returns> 
        /// The desired section if the complete path exists, otherwise null
        /// </returns>
        public Section GetSectionByPath(Section root, IIdentifier path)
        {
            // Only simple identifiers are accepted; the lookup compares against lower-cased
            // section names, so the canonical form is expected to be lower case.
            if(!path.IsSimple)
                throw new ArgumentException(string.Format("Path '{0}' have to be simple IIdentifier", path.Value));

            var pathStr = path.CanonicalForm.Value;
            if (path is ICompoundIdentifier ci)
            {
                // An empty compound path resolves to the root itself, which ends the recursion.
                if (ci.Count == 0)
                    return root;
                else
                    pathStr = ci.First().CanonicalForm.Value;
            }

            // With no root, the first segment must name a top-level section; the remaining
            // segments are then resolved below it.
            if (root == null)
            {
                //may check all the sections declared in that image for a namespace with that name
                for (int i = 0; i < m_Sections.Count; i++)
                {
                    if (m_Sections[i] is ProgramPartSection)
                    {
                        var secAsPPS = (ProgramPartSection)m_Sections[i];
                        if (secAsPPS.ParentSection == null && secAsPPS.Name.ToLowerInvariant() == pathStr)
                        {
                            root = m_Sections[i];
                            break;
                        }
                    }
                }
                if (root != null) // bullet proofing
                {
                    if (path is ICompoundIdentifier)
                        return GetSectionByPath(root, CasePreservingCompoundIdentifier.Create(((ICompoundIdentifier)path).Skip(1), false));
                }
            }
            else
            {
                if (root is ProgramPartSection rootAsSection)
                {
                    foreach (var child in rootAsSection.ChildSections)
                    {
                        if (child.Name.ToLowerInvariant() == pathStr)
                        {
                            // Several children may share a name, so a failed descent continues
                            // with the next matching child instead of returning null.
                            var section = GetSectionByPath(child, CasePreservingCompoundIdentifier.Create((path as ICompoundIdentifier).Skip(1), false));
                            if (section != null)
                                return section;
                        }
                    }
                }
            }
            return null;
        }
        internal string GetNameForIndex(int i)
        {
            if (this.GlobalHeader != null)
            {
                // Throws if the index is out of range of the identifier table.
                return this.GlobalHeader.Idents[i];
            }
            else
                throw new ApplicationException("not yet initialized global section");
        }
        internal string GetNameForOffset(uint offset)
        {
            if (this.GlobalHeader != null)
            {
                return this.GlobalHeader.Offset2Name(offset);
            }
            else
                throw new ApplicationException("not yet initialized global section");
        }

        public IList<CallStackDebugInfo> GetDebugInfo(IEnumerable<CallStackElement> callStack)
        {
            if(callStack == null) return null;

            var ret = new List<CallStackDebugInfo>();

            // enumerate every frame in the call stack
            foreach(CallStackElement frame in callStack)
            {
                // Frames whose UID does not resolve to an ExecSection are dropped, so the result
                // may be shorter than the call stack.
                if( (GetSectionForUID(frame.Uid) as ExecSection) is ExecSection exec &&
                    exec != null )
                {
                    SourceFileSection srcFile;
                    int lineNumber;

                    if(exec.GetCodePos(frame.Offset, out srcFile, out lineNumber))
                    {
                        ret.Add( new CallStackDebugInfo(exec, frame.Offset, srcFile, lineNumber) );
                    }
                    else
                    {
                        // A frame whose offset has no mapped source line is still reported, with a
                        // null file and line 0.
                        ret.Add( new CallStackDebugInfo(exec, frame.Offset, null, 0) );
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Calls TryCalculateOffsetByPath and returns the calculated offset
        /// </summary>
        public static uint CalculateOffsetByPath(ReadOnlySpan<char> fieldPath, DataTypeSection root, uint offset, out uint length)
        {
            // The incoming offset argument is discarded and overwritten; failure is not reported,
            // and the partial offset is returned.
            TryCalculateOffsetByPath(fieldPath, root, out offset, out length, out _);
            return offset;
        }
        /// <summary>
        /// This method calculates with fieldPath will we the offset(relative to root), size and data type of the data yelded by the path.
        /// E.g.: If the root is an array of doubles and we give the path: "_arr_[3]" then the offset will be 24
        /// If root is a struct and we give the followiong path: field1.field2[3] and typeof(field2) is array then the offset could be 48 (typeOf(field1) is struct and sizeOf(field1) is 24
        ///                                                                                                                          but it is aligned to 8 so there is 2 bytes of padding
        /// If running on 64 bit winodws)
        /// </summary>
        /// <param name="fieldPath">
        /// Path to the field within root that offset will should be calculated for.
        /// Only simple Identifiers and array indexes are supported.        
        /// </param>
        /// <param name="root">
        /// Root of the data type hierarchy(will be given to the path fieldPath and search will start on that object)
        /// </param>
        /// <param name="offset">
        /// Output parameter where the calculated offset will be put if an offset can be calculated, otherwise will have initial value
        /// </param>
        /// <param name="length">
        /// Output parameter where the size/length of the type given by path will be put
        /// </param>
        /// <param name="type">
        /// Output parameter where the type defined by fieldPath will be put. 
        /// </param>
        /// <returns>
        /// Returns true if all the members defined by fieldPath could be found otherwise could that does not exist.
        /// On return the out parameter types contains the part of the hierarchy that could be parsed based on fieldpath
        /// </returns>
        public static bool TryCalculateOffsetByPath(ReadOnlySpan<char> fieldPath, DataTypeSection root,
                                                    out uint offset, out uint length, out DataTypeSection type)
        {
            var tokenizer = new IdentifierHelpers.Tokenizer();
            tokenizer.Reset(fieldPath, true);

            offset = 0;
            // With an empty path the result is offset 0 and the full size of the root.
            length = (uint)root.Size;
            bool result = true;
            while (tokenizer.ReadNextToken())
            {
                bool found = false;
                switch (tokenizer.TokenType)
                {
                    case IdentifierHelpers.TokenType.Array:
                        {
                            if (!(root is ArraySection))
                                break;

                            var arr = root as ArraySection;
                            var indexes = IdentifierHelpers.Token.GetArrayIndexes(tokenizer.Token);
                            for (int i = 0; i < indexes.Length; i++)
                            {
                                // Indexes outside LowIndex..LowIndex+Count-1 are skipped without
                                // adding an offset. Example: LowIndex 1, element size 8, index 4
                                // gives offset 24.
                                if (arr == null) { found = false; break; }
                                if (indexes[i] < arr.LowIndex || indexes[i] >= (arr.LowIndex + arr.Count))
                                    continue;
                                root = arr.Type;
                                offset += (uint)((indexes[i] - arr.LowIndex) * arr.Type.Size);
                                length = (uint)(arr.Type.Size);
                                // Each further index steps into the next nested array dimension;
                                // once the element type is not an array, arr becomes null.
                                arr = arr.Type as ArraySection; // can handle the case when indexes.Length is greater than array's dimension
                                found = true;
                            }
                        }
                        break;
                    case IdentifierHelpers.TokenType.String:
                        {
                            if (root is FBSection)
                            {
                                var mrootType = root as FBSection;
                                // "base" moves to the parent function block without changing the
                                // offset, so fields of the parent are taken as laid out at the
                                // same start.
                                if (tokenizer.Token.InvariantCaseLessEquals("base".AsSpan()) &&
                                   (mrootType as FBSection)?.ParentFB != null)
                                {
                                    root = (mrootType as FBSection).ParentFB;
                                    found = true;
                                    break;
                                }

                                // Fields are searched from the block itself up through its
                                // parents, and the first match by case-insensitive name wins.
                                for (var tst = mrootType; tst != null; tst = tst.ParentFB as FBSection)
                                {
                                    for (int i = 0; i < tst.Fields.Count; i++)
                                    {
                                        if (tokenizer.Token.InvariantCaseLessEquals(tst.Fields[i].Name.AsSpan()))
                                        {
                                            root     =  tst.Fields[i].Type;
                                            offset   += (uint)tst.Fields[i].Offset;
                                            length   = (uint)tst.Fields[i].Type.Size;
                                            found    = true;
                                            break;
                                        }
                                    }
                                    if (found) break;
                                }
                            }
                            else if (root is StructSection)
                            {
                                var mrootType = root as StructSection;
                                for (int i = 0; i < mrootType.Fields.Count; i++)
                                {
                                    if (tokenizer.Token.InvariantCaseLessEquals(mrootType.Fields[i].Name.AsSpan()))
                                    {
                                        root = mrootType.Fields[i].Type;
                                        offset += (uint)mrootType.Fields[i].Offset;
                                        length = (uint)mrootType.Fields[i].Type.Size;
                                        found = true;
                                        break;
                                    }
                                }
                            }
                            else if (root is ArraySection)
                            {
                                // we have to handle the case if user did not specify an index of an array. Therefore it is an error if the last IdentifierPart is refering to an array
                                break;
                            }
                            else
                            {
                                // A name applied to a non-aggregate type is accepted without
                                // changing the offset.
                                length = (uint)root.Size;
                                found = true;
                            }
                        }
                        break;
                    case IdentifierHelpers.TokenType.Operator:
                        // intentional fall through
                    case IdentifierHelpers.TokenType.Keyword:
                        found = true;
                        break;
                    default:
                        break;
                }

                // One unresolved token makes the whole result false, but the walk continues and
                // type keeps the last resolved level.
                result &= found;
            }
            type = root;
            return result;
        }

        /// <summary>
        /// This method calculates with fieldPath resolves to where the type resides starting looking for it in root
        /// 
        /// This is the Identifier version of the same function. It is used by the compiler -- no allocations are made using this version.
        /// </summary>
        public static bool TryCalculateOffsetByPath(IIdentifier fieldPath, DataTypeSection root,
                                                    out uint offset, out uint length, out DataTypeSection type)
        {
            // The pooled token buffer is handed back only at the end, so an exception thrown in
            // between keeps it out of the pool.
            LocalBuffer<object> tokens = IdentifierHelpers.GetTokenBuffer();
            ReadOnlySpan<object> identifierBuf;

            if(fieldPath is ICompoundIdentifier CompFieldPath)
            {
                identifierBuf = CanonicalCompoundIdentifier.ExpandIdentifiers(
                        CompFieldPath.Compounds,
                        ref tokens,
                        out _,
                        false);
            }
            else
            {
                tokens.Add(fieldPath);
                identifierBuf = tokens.Span();
            }

            offset   = 0;
            length   = (uint)root.Size;

            bool result = true;
            
            for (int i = 0; i < identifierBuf.Length; i++)
            {
                bool found = false;

                // check for a simple identifier
                if(identifierBuf[i] is IIdentifier identifier)
                {
                    identifier = identifier.CanonicalForm;

                    if(root is FBSection mrootType)
                    {
                        bool s_found = false;
                        if(identifier.CanonicalEquals("base".AsSpan()) && mrootType.ParentFB != null)
                        {
                            root        = mrootType.ParentFB;
                            s_found     = true;
                            found       = true;
                        }
                        
                        if(!s_found)
                        {
                            for(var staticVar = mrootType; staticVar != null && !found; staticVar = (staticVar.ParentFB as FBSection))
                            {
                                for (int j = 0; j < staticVar.Fields.Count; j++)
                                {
                                    if(identifier.CanonicalEquals(staticVar.Fields[j].Name.AsSpan()))
                                    {
                                        root        = staticVar.Fields[j].Type;
                                        offset      += (uint)staticVar.Fields[j].Offset;
                                        length      = (uint)staticVar.Fields[j].Type.Size;
                                        found       = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if(root is StructSection)
                    {   
                        StructSection structRoot = root as StructSection;
                        for (int j = 0; j < structRoot.Fields.Count; j++)
                        {
                            if(identifier.CanonicalEquals(structRoot.Fields[j].Name.AsSpan()))
                            {
                                root        = structRoot.Fields[j].Type;
                                offset      += (uint)structRoot.Fields[j].Offset;
                                length      = (uint)structRoot.Fields[j].Type.Size;
                                found       = true;
                                break;
                            }
                        }
                    }
                    else if(root is ArraySection arraySection)
                    {
                        // handle the case that the member is a simple identifier but the type of the target is array. This means that the user want to index the array using the value of the identifier
                    }
                    else
                    {
                        length   = (uint)root.Size;
                        found    = true;
                    }
                }
                // check for array operator
                else if(identifierBuf[i] is ArrayOperator indexOperator)
                {
                    // If root is not an array, arr is null and the index is not resolved.
                    var arr = root as ArraySection;
                    for (int indIt = 0; indIt < indexOperator.Indexes.Length; indIt++)
                    {
                        if (arr == null) { found = false; break; }
                        if (indexOperator.Indexes[indIt] < arr.LowIndex || indexOperator.Indexes[indIt] >= (arr.LowIndex + arr.Count))
                            continue;
                        root = arr.Type;
                        offset += (uint)((indexOperator.Indexes[indIt] - arr.LowIndex) * arr.Type.Size);
                        length = (uint)(arr.Type.Size);
                        arr = arr.Type as ArraySection; // can handle the case when indexes.Length is greater than array's dimension
                        found = true;
                    }
                }
                // check operators
                else if(identifierBuf[i] is PointCompoundOperator)
                {
                    found = true;
                }

                result &= found;
            }

            type = root;

            IdentifierHelpers.ReturnTokenBuffer(ref tokens);
            return result;
        }

        /// <summary>
        /// Primitive types are registered in every image so that UID lookups resolve them without
        /// sections in the file.
        /// </summary>
        public Image()
        {
            DefaultNamespace = NamespaceSection.CreateDefault(this);
            m_Namespaces.Add(DefaultNamespace);
            foreach (var p in PrimitiveTypeSection.PrimitiveTypes)
            {
                m_UIDMap.Add(p.UID, p);
            }
        }
        #region Static members

        static private Dictionary<uint, Section> m_Prototypes = new Dictionary<uint, Section>();

        /// <summary>
        /// Prototypes are keyed by the 7-bit kind held in bits 24 to 30 of each section descriptor;
        /// Parse clones them, so they must never be changed in place.
        /// </summary>
        static Image()
        {
            GlobalHeader global = new GlobalHeader();
            m_Prototypes = new Dictionary<uint, Section>() {
                                { ((uint)Section.TypeType.Dummy             ), new DummySection()           },
                                { ((uint)Section.TypeType.SubrangeSection   ), new SubrangeSection()        },
                                { ((uint)Section.TypeType.DerivedTypeSection), new DerivedTypeSection()     },
                                { ((uint)Section.TypeType.StringSection     ), new StringSection()          },
                                { ((uint)Section.TypeType.EnumSection       ), new EnumSection()            },
                                { ((uint)Section.TypeType.StructSection     ), new StructSection()          },
                                { ((uint)Section.TypeType.FBSection         ), new FBSection()              },
                                { ((uint)Section.TypeType.ArraySection      ), new ArraySection()           },
                                { ((uint)Section.TypeType.PointerSection    ), new PointerSection()         },
                                { ((uint)Section.TypeType.ReferenceSection  ), new ReferenceSection()       },
                                { ((uint)Section.TypeType.FuntionPrototypeSection), new FunctionPrototypeSection()      },
                                { ((uint)Section.TypeType.MethodPrototypeSection),  new MethodPrototypeSection()      },
                                { ((uint)Section.TypeType.ProgramPrototypeSection), new ProgramPrototypeSection()      },
                                { ((uint)Section.TypeType.InterfaceSection  ), new InterfaceSection()       },
                                { ((uint)Section.TypeType.VMTSection        ), new VMTSection()             },
                                { ((uint)Section.TypeType.Namespace         ), new NamespaceSection()       },
                                { ((uint)Section.TypeType.Constant          ), new ConstSection()           },
                                { ((uint)Section.TypeType.Variable          ), new VariableSection()        },
                                { ((uint)Section.TypeType.Function          ), new ExecSection()            },
                                { ((uint)Section.TypeType.Method            ), new ExecSection()            },
                                { ((uint)Section.TypeType.Program           ), new ExecSection()            },
                                { ((uint)Section.TypeType.SourceFileSection ), new SourceFileSection()      }
                                
            };
        }

        #endregion

        #region Image parsing

        public static Image Parse(BinaryReader rdr, bool strippedImage = false)
        {   
            try
            {
                Image image = new Image();

                // The first four bytes are read into the buffer and passed to the global header's
                // ParseHeader.
                byte[] buffer = new byte[8];
                rdr.Read(buffer, 0, 4);

                ImageParserContext context = new ImageParserContext();

                // Read global header 
                Section currSection = new GlobalHeader();
                currSection.ParseHeader(rdr.BaseStream, buffer, image, context);
                // Section bodies are padded to 4 bytes: a length of 13 reads 16 bytes, which keeps
                // the next descriptor aligned.
                currSection.FirstPass(rdr.ReadBytes((currSection.Length + 3) & (-4)), image, context);
                image.AddSection(currSection);

                // Parsing stops at the first short read, so a truncated trailing descriptor is
                // ignored.
                while (rdr.Read(buffer, 0, 4) >= 4)
                {
                    uint descriptor = GenericBitConverter.ReadUInt32(image.GlobalHeader.Endianness, buffer, 0);

                    if(!m_Prototypes.TryGetValue((descriptor >> 24) & 0x7F, out currSection))
                    {
                        throw new ApplicationException("uknown declaration in the image");
                    }

                    currSection = (Section)currSection.Clone();
                    currSection.ParseHeader(rdr.BaseStream, buffer, image, context);
                    currSection.FirstPass(rdr.ReadBytes((currSection.Length + 3) & (-4)), image, context);
                    image.AddSection(currSection);
                }

                // The second pass runs only after all sections exist, because cross-references by
                // UID need the whole map.
                foreach (var s in image.Sections)
                {
                    s.SecondPass();
                }
                //third pass
                if (!strippedImage)
                {
                    List<VariableSection> parallelThirdPass = new List<VariableSection>();
                    foreach (var s in image.Sections)
                    {
                        if (s is VariableSection)
                            parallelThirdPass.Add((VariableSection)s);
                        else //for all non-variable sections the strings that reside in the images will not be touched anymore
                        {
                            s.ThirdPass();
                            s.ImageSection = null;
                        }
                    }

                    // Only variable sections run their third pass in parallel; each releases its
                    // raw bytes afterwards, so no pass may read ImageSection later.
                    Parallel.ForEach(parallelThirdPass, delegate(VariableSection section) {
                                                            section.ThirdPass();
                                                            //free memory
                                                            section.ImageSection = null; 
                                                        });
                }
                return image;
            }
            catch (Exception ex)
            {
                // Every failure, including an unknown descriptor, is wrapped in one
                // ApplicationException whose inner exception holds the cause.
                throw new ApplicationException("An error occurred during parsing of binary file", ex);
            }
        }

        public static Image Parse(Stream image, bool strippedImage = false)
        {
            // Disposing the reader also closes the caller's stream.
            using (BinaryReader reader = new BinaryReader(image))
            {
                return Parse(reader, strippedImage);
            }
        }

        public static Image Parse(byte[] image, bool strippedImage = false)
        {
            using (MemoryStream s = new MemoryStream(image))
            {
                return Parse(s, strippedImage);
            }
        }

        #endregion
    }
    internal sealed class ImageParserContext
    {
        public uint? NamespaceUid { get; set; }
        public uint? ReferencedTypeUid { get; set; }
        public int? Memsize { get; set; }
    }
}
