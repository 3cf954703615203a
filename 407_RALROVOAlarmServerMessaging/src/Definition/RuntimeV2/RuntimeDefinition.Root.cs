/*
 * Holds a whole runtime messaging definition: the node list, a structure version, an id-to-node
 * map and the errors found while loading. ReadFrom reads the "rt" root and then runs map filling,
 * reference resolution and validation in that order, so a returned definition has its children
 * resolved and its problems listed in Errors rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.VisitorPattern;


namespace RALROVO.AlarmServer.Messaging.Definition.RuntimeV2
{
    public class RuntimeDefinition : IRalrovoSerializable
    {

        /// <summary>
        /// Filled by DefinitionProcessing.FillMapRefs and not serialized; empty until the
        /// processing steps in ReadFrom run.
        /// </summary>
        internal readonly Dictionary<string, NodeBase> DefinitionsMap = new Dictionary<string, NodeBase>();
        List<NodeBase> m_Definitions = new List<NodeBase>();
        List<string> m_Errors = new List<string>();

        public List<NodeBase> Definitions
        {
            get { return m_Definitions; }
        }


        public System.Version StructureVersion { get; set; }

        public List<string> Errors
        {
            get { return m_Errors; }
        }



        public RuntimeDefinition()
        {
            StructureVersion = new Version();
        }

        /// <summary>
        /// Runs once per AppDomain before the type is first used, ahead of any read or write of
        /// nodes.
        /// </summary>
        static RuntimeDefinition()
        {
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable(AppDomain.CurrentDomain);
        }

        public static RuntimeDefinition ReadFrom(IReader rdr)
        {
            RuntimeDefinition definition = rdr.ReadRoot<RuntimeDefinition>(Constants.XML_Namespace_default, "rt");



            // Order matters: resolution looks ids up in the map, and validation reads the resolved
            // children.
            DefinitionProcessing.FillMapRefs(definition);
            DefinitionProcessing.ResolveRefs(definition);
            DefinitionProcessing.Validate(definition);
            return definition;
        }

        public void WriteTo(IWriter rdr)
        {
            rdr.WriteRoot(Constants.XML_Namespace_default, "rt", this);
        }

        public NodeBase GetByName(string str)
        {
            // Returns null for an unknown id; ResolveRefs treats that as an unresolved reference.
            if (this.DefinitionsMap.ContainsKey(str))
            {
                return DefinitionsMap[str];
            }
            else
            {
                return null;
            }
        }


        string IRalrovoSerializable.DefaultName
        {
            get { return "rt"; }
        }

        void IRalrovoSerializable.ReadFrom(IReader reader)
        {
            // Entries of the "nodes" list that are not NodeBase are dropped by OfType.
            m_Definitions.AddRange(reader.ReadListOfAbstractObjects(Constants.XML_Namespace_default, "nodes").OfType<NodeBase>());
            StructureVersion = new Version(reader.ReadValueAsElement<string>(Constants.XML_Namespace_default, "structureVersion", "1.0.0.0"));
        }

        Guid IRalrovoSerializable.TypeId
        {
            get { throw new NotImplementedException(); }
        }

        void IRalrovoSerializable.WriteTo(IWriter writer)
        {
            writer.WriteListOfAbstractObjects<NodeBase>(Constants.XML_Namespace_default, "nodes", m_Definitions);
            writer.WriteValueAsElement<string>(Constants.XML_Namespace_default, "structureVersion", this.StructureVersion.ToString());
        }
    }



}
