using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Link to a variable of an external data source (not of this solution's library model): the
    /// variable's id, the field path inside it, its module, its type name and the program declaring
    /// it (none for a global variable), with metadata such as the enumeration's default states.
    /// The external counterpart of <see cref="VariableModelLink"/> (LinkHelpers.ToExternal/ToInternal),
    /// as <see cref="ExternalProgramLink"/> is of ProgramLink.
    /// </summary>
    [SerializationGuid("8B0E2C57-6F1D-4C39-9E55-2A7D1F4B3C10")]
    public class ExternalVariableLink : HmiLinkBase, IHmiExportableVariableLink, IHmiPathLink
    {
        private const string SerializationNamespace = "http://dev.jalmedor.eu/shark-ide-2";

        private IIdentifier m_SharkVarId;
        private IIdentifier m_FieldPath;
        private string m_ModuleName;
        private IIdentifier m_Type;
        private IIdentifier m_ProgramName;
        private List<IExternalVariableLinkMetadata> m_Metadata = new List<IExternalVariableLinkMetadata>();

        public ExternalVariableLink(IIdentifier sharkVarId, IIdentifier fieldPath, string moduleName, IIdentifier type, IIdentifier programName)
        {
            m_SharkVarId = sharkVarId;
            m_FieldPath = fieldPath;
            m_ModuleName = moduleName;
            m_Type = type;
            m_ProgramName = programName;
        }

        public ExternalVariableLink()
        {
        }

        public IIdentifier SharkVarId => m_SharkVarId;

        public IIdentifier FieldPath => m_FieldPath;

        public string ModuleName => m_ModuleName;

        /// <summary>Full name of the variable's type, if known.</summary>
        public IIdentifier Type => m_Type;

        /// <summary>The program declaring the variable; null for a global variable.</summary>
        public IIdentifier ProgramName => m_ProgramName;

        public bool IsGlobalVariable => m_ProgramName == null;

        public IEnumerable<IExternalVariableLinkMetadata> Metadata => m_Metadata;

        /// <summary>Adds the entry, replacing one of the same key.</summary>
        public void AddMetadata(IExternalVariableLinkMetadata metadata)
        {
            m_Metadata.RemoveAll(m => m.Key == metadata.Key);
            m_Metadata.Add(metadata);
        }

        /// <summary>
        /// (262's unlock and 357's page check call it): checks the link against the data source's image and
        /// takes the type of the linked member from it; false when the image holds no such variable or member.
        /// </summary>
        public bool UpdateFromImage(Image image)
        {
            if (image == null || m_SharkVarId == null)
                return false;

            var variable = image.Variables.FirstOrDefault(v => Equals(v.GetFullNameIdentifier(), m_SharkVarId));
            if (variable == null)
                return false;

            var type = variable.Type;
            if (m_FieldPath != null && !Image.TryCalculateOffsetByPath(m_FieldPath, variable.Type, out _, out _, out type))
                return false;

            if (type != null)
            {
                var typeName = type.GetFullNameIdentifier();
                if (!typeName.Equals(CanonicalIdentifier.Empty))
                    m_Type = typeName;
            }
            return true;
        }

        /// <summary>The variable's id followed by the field path.</summary>
        public IIdentifier FullPath => m_SharkVarId == null || m_FieldPath == null
            ? m_SharkVarId
            : IdentifierHelpers.Parse(m_SharkVarId.EscapedValue + "." + m_FieldPath.EscapedValue, true);

        public override object TargetObject => null;

        public override string PathPreview => FullPath != null ? FullPath.Value : GT._("n/a");

        public override string FullPathPreview => PathPreview;

        public override bool Equals(object obj)
        {
            return obj is ExternalVariableLink other
                && Equals(other.m_SharkVarId, m_SharkVarId)
                && Equals(other.m_FieldPath, m_FieldPath)
                && string.Equals(other.m_ModuleName, m_ModuleName, StringComparison.InvariantCultureIgnoreCase)
                && Equals(other.m_ProgramName, m_ProgramName);
        }

        public override int GetHashCode()
        {
            return (m_SharkVarId?.GetHashCode() ?? 0) ^ (m_FieldPath?.GetHashCode() ?? 0) ^ (m_ModuleName ?? string.Empty).ToUpperInvariant().GetHashCode();
        }

        public override object Clone()
        {
            var clone = new ExternalVariableLink(m_SharkVarId, m_FieldPath, m_ModuleName, m_Type, m_ProgramName);
            clone.m_Metadata.AddRange(m_Metadata);
            return clone;
        }

        public override void ReadFrom(IReader reader)
        {
            m_SharkVarId = ReadIdentifier(reader, "SharkVarId");
            m_FieldPath = ReadIdentifier(reader, "FieldPath");
            m_ModuleName = reader.ReadValueAsAttribute<string>(SerializationNamespace, "ModuleName");
            m_Type = ReadIdentifier(reader, "Type");
            m_ProgramName = ReadIdentifier(reader, "ProgramName");
            m_Metadata = reader.ReadListOfAbstractObjects(SerializationNamespace, "Metadata").OfType<IExternalVariableLinkMetadata>().ToList();
        }

        public override void WriteTo(IWriter writer)
        {
            WriteIdentifier(writer, "SharkVarId", m_SharkVarId);
            WriteIdentifier(writer, "FieldPath", m_FieldPath);
            if (m_ModuleName != null)
                writer.WriteValueAsAttribute(SerializationNamespace, "ModuleName", m_ModuleName);
            WriteIdentifier(writer, "Type", m_Type);
            WriteIdentifier(writer, "ProgramName", m_ProgramName);
            if (m_Metadata.Count > 0)
                writer.WriteListOfAbstractObjects(SerializationNamespace, "Metadata", m_Metadata);
        }

        private static IIdentifier ReadIdentifier(IReader reader, string name)
        {
            var raw = reader.ReadValueAsAttribute<string>(SerializationNamespace, name);
            return string.IsNullOrEmpty(raw) ? null : IdentifierHelpers.Parse(raw, true);
        }

        private static void WriteIdentifier(IWriter writer, string name, IIdentifier value)
        {
            if (value != null)
                writer.WriteValueAsAttribute(SerializationNamespace, name, value.OptEscapedValue);
        }
    }
}
