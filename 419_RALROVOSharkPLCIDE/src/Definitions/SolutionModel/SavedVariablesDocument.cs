/*
 * Keeps a lock-guarded map from qualified variable identifiers to saved initial values, and
 * persists that map as XML. LoadFrom and StoreTo pass the map through a TemporaryContainer. The
 * container turns each entry into a key/value pair: the key is the identifier's escaped text and
 * the value is an InitialValueSerializable. That nested class writes one value as attributes, and
 * structures and arrays as a recursive list of child nodes. It reads the same shape back and
 * resolves type names against the current TypeManager. Callers add, remove, look up and enumerate
 * entries through the public members.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class SavedVariablesDocument : IPersistentDocument, IEnumerable<KeyValuePair<IIdentifier, InitialValue>>
    {
        /// <summary>
        /// Taken by AddVariableValue, Clear, Remove and the indexer; LoadFrom, StoreTo and
        /// enumeration use m_Variables without it.
        /// </summary>
        private object m_Lock = new object();
        /// <summary>
        /// LoadFrom replaces this whole instance with the loaded dictionary instead of filling it.
        /// </summary>
        private Dictionary<IIdentifier, InitialValue> m_Variables = new Dictionary<IIdentifier, InitialValue>();

        /// <summary>
        /// Добавляет новое сохранённое значение переменной
        /// </summary>
        public void AddVariableValue(IIdentifier fullName, InitialValue value)
        {
            lock (m_Lock)
            {
                // Adding an identifier that is already present overwrites its value, so the map
                // holds at most one value per identifier.
                if (m_Variables.ContainsKey(fullName))
                {
                    m_Variables[fullName] = value;
                }
                else
                {
                    m_Variables.Add(fullName, value);
                }
            }
        }
        /// <summary>
        /// Очищает документ
        /// </summary>
        public void Clear()
        {
            lock (m_Lock)
            {
                m_Variables.Clear();
            }
        }
        /// <summary>
        /// Удаляет значение переменной с заданным квалифицированным именем
        /// </summary>
        public void Remove(IIdentifier fullName)
        {
            lock (m_Lock)
            {
                // Removing an identifier that is not present does nothing.
                if (m_Variables.ContainsKey(fullName))
                {
                    m_Variables.Remove(fullName);
                }
            }
        }
        /// <summary>
        /// Индексатор по квалифицированному имени переменной
        /// </summary>
        /// <returns>ссылка на InitialValue</returns>
        public InitialValue this[IIdentifier fullName]
        {
            get
            {
                lock (m_Lock)
                {
                    // Returns null both for an unknown identifier and for one stored with a null
                    // value, so the two cases look the same to callers.
                    if (m_Variables.ContainsKey(fullName))
                    {
                        return m_Variables[fullName];
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Восстанавливает содержимое объекта из потока
        /// </summary>
        public void LoadFrom(Stream documentData)
        {
            try
            {
                RalrovoXmlSerializer xmls = new RalrovoXmlSerializer(documentData);
                // Reads the root "Variables" in the shark-ide-2 namespace, the same root StoreTo
                // writes, so documents round-trip through these two methods.
                TemporaryContainer tlast = xmls.ReadRoot<TemporaryContainer>(
                    "http://dev.jalmedor.eu/shark-ide-2", "Variables");
                // The loaded dictionary replaces the current one only once reading succeeded; on
                // any exception the earlier contents stay and only a trace with the exception
                // message is emitted.
                m_Variables = tlast.Variables;
            }
            catch(Exception e)
            {
                CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Load"),
                    GT._("Cannot load saved variables collection {0}"), new string[] { e.Message });
            }
        }
        /// <summary>
        /// Сериализует содержимое объекта в поток
        /// </summary>
        public void StoreTo(Stream documentData)
        {
            RalrovoXmlSerializer xmls = new RalrovoXmlSerializer(documentData);
            TemporaryContainer tlast = new TemporaryContainer();
            // The container wraps the live dictionary, so entries are written as they stand at
            // this moment.
            tlast.Variables = m_Variables;
            xmls.WriteRoot<TemporaryContainer>(
                "http://dev.jalmedor.eu/shark-ide-2", "Variables", tlast);
        }

        public IEnumerator<KeyValuePair<IIdentifier, InitialValue>> GetEnumerator()
        {
            // Hands out the dictionary's own enumerator, so pairs come in the dictionary's order.
            return m_Variables.GetEnumerator();
        }

        // The pairs typed (371's variable upload reads their Key and Value)
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The attribute GUID matches the one TypeId returns.
        /// </summary>
        [SerializationGuid("6D7815CC-CC5C-4774-BAA7-A2AAD713FD0C")]
        sealed class InitialValueSerializable : IRalrovoSerializable
        {
            /// <summary>
            /// Set only for struct field entries; null means no flags attribute was read or will be
            /// written.
            /// </summary>
            public Flags? Flags { get; set; }
            public string Name { get; set; }
            public InitialValue Value { get; set; }

            public string DefaultName => "InitialValueSerializable";

            public InitialValueSerializable(string name, InitialValue value)
            {
                Name = name;
                Value = value;
                Flags = null;
            }

            public InitialValueSerializable(string name) : this(name, null) { }
            public InitialValueSerializable() : this("", null) { }

            /// <summary>
            /// Struct field entries carry the field name and flags, so ReadFrom can rebuild named,
            /// flagged fields from the child nodes.
            /// </summary>
            public InitialValueSerializable(StructInitialvalue.Initializator initial)
                : this(initial.FieldName.Value, initial.Value)
            {
                Flags = initial.Flags;
            }

            /// <summary>
            /// Array elements are stored with an empty name; ReadFrom gives every element back an
            /// Arity of 1.
            /// </summary>
            public InitialValueSerializable(ArrayInitialvalue.Initializator initial)
                : this("", initial.Value) { }

            public void ReadFrom(IReader reader)
            {
                Name = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "name", "");
                string fmtType = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "stType", "");
                // Picks the first known type whose escaped full name equals stType; stays null if
                // the attribute is absent or nothing matches.
                Type type = (fmtType != ""
                    ? TypeManager.Current.Types.Where(y => y.FullNameIdentifier.OptEscapedValue == fmtType)
                        .FirstOrDefault() : null);
                string valType = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "valueType", "");
                string flags = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "flags", "");
                if(flags != "")
                {
                    // Case-insensitive parse of the enum name that WriteTo produced with ToString.
                    Flags = (Flags)Enum.Parse(typeof(Flags), flags, true);
                }
                else
                {
                    Flags = null;
                }
                if(valType == "structure")
                {
                    StructInitialvalue val = new StructInitialvalue();
                    // Each child node is read recursively as another InitialValueSerializable; a
                    // child without flags gets flags 0.
                    StructInitialvalue.Initializator[] initors = reader.ReadListOfObjects<InitialValueSerializable>(
                        "http://dev.jalmedor.eu/shark-ide-2", "nodes").Select(x => new StructInitialvalue.Initializator()
                    {
                        FieldName = CasePreservingIdentifier.Create(x.Name),
                        Flags = (x.Flags != null ? (Flags)x.Flags : 0),
                        Value = x.Value
                    }).ToArray();
                    val.Values.AddRange(initors);
                    val.Type = type;
                    Value = val;
                }
                else if(valType == "array")
                {
                    ArrayInitialvalue val = new ArrayInitialvalue();
                    ArrayInitialvalue.Initializator[] initors = reader.ReadListOfObjects<InitialValueSerializable>(
                        "http://dev.jalmedor.eu/shark-ide-2", "nodes").Select(x => new ArrayInitialvalue.Initializator()
                    {
                        Arity = 1,
                        Value = x.Value
                    }).ToArray();
                    val.Values.AddRange(initors);
                    val.Type = type;
                    Value = val;
                }
                else if(valType == "enum")
                {
                    SimpleInitialvalue val = new SimpleInitialvalue();
                    val.EnumValue = CasePreservingIdentifier.Create(
                        reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "value", ""));
                    val.Type = type;
                    Value = val;
                }
                else if(valType == "string")
                {
                    SimpleInitialvalue val = new SimpleInitialvalue();
                    val.StringValue = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "value", "");
                    val.Type = type;
                    Value = val;
                }
                else if(valType != "unknown")
                {
                    SimpleInitialvalue val = new SimpleInitialvalue();
                    // Only the type names "real" and "lreal" are read as double; every other name,
                    // including a missing stType, gives a decimal. E.g. stType "lreal" with value
                    // "2.5" yields RealValue 2.5, while no stType yields NumericValue 2.5m.
                    if(fmtType == "real" || fmtType == "lreal")
                    {
                        val.RealValue = reader.ReadValueAsAttribute<double>("http://dev.jalmedor.eu/shark-ide-2", "value", 0.0);
                    }
                    else
                    {
                        val.NumericValue = reader.ReadValueAsAttribute<decimal>("http://dev.jalmedor.eu/shark-ide-2", "value", 0.0m);
                    }
                    val.Type = type;
                    Value = val;
                }
                // Checked last, so isnull overrides whatever value the other attributes produced.
                if(reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/shark-ide-2", "isnull", false))
                {
                    Value = null;
                }
            }

            public Guid TypeId
            {
                get
                {
                    return new Guid("6D7815CC-CC5C-4774-BAA7-A2AAD713FD0C");
                }
            }

            public void WriteTo(IWriter writer)
            {
                writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "name", Name);
                if(Flags != null)
                {
                    writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "flags", ((Flags)Flags).ToString());
                }
                if(Value != null)
                {
                    // An untyped value writes no stType, so ReadFrom will read any number in it as
                    // decimal.
                    if(Value.Type != null)
                    {
                        writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2",
                            "stType", Value.Type.FullNameIdentifier.OptEscapedValue);
                    }
                    // The order fixes the valueType: structure first, then array, then simple.
                    if(Value is StructInitialvalue)
                    {
                        StructInitialvalue val = Value as StructInitialvalue;
                        writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "valueType", "structure");
                        // The count is written for the element list; ReadFrom takes the size from
                        // the nodes list itself.
                        writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/shark-ide-2", "numberOfElements", val.Values.Count);
                        writer.WriteListOfObjects<InitialValueSerializable>("http://dev.jalmedor.eu/shark-ide-2", "nodes",
                            val.Values.Select(x => new InitialValueSerializable(x)));
                    }
                    else if(Value is ArrayInitialvalue)
                    {
                        ArrayInitialvalue val = Value as ArrayInitialvalue;
                        writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "valueType", "array");
                        writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/shark-ide-2", "numberOfElements", val.Values.Count);
                        writer.WriteListOfObjects<InitialValueSerializable>("http://dev.jalmedor.eu/shark-ide-2", "nodes",
                            val.Values.Select(x => new InitialValueSerializable(x)));
                    }
                    else if(Value is SimpleInitialvalue)
                    {
                        SimpleInitialvalue si = Value as SimpleInitialvalue;
                        // NumericValue is tested before RealValue, so a value with both set is
                        // stored as numeric only.
                        if(si.NumericValue.HasValue)
                        {
                            writer.WriteValueAsAttribute<decimal>("http://dev.jalmedor.eu/shark-ide-2", "value", si.NumericValue);
                        }
                        else if(si.RealValue.HasValue)
                        {
                            writer.WriteValueAsAttribute<double>("http://dev.jalmedor.eu/shark-ide-2", "value", si.RealValue);
                        }
                        else if(si.EnumValue != null)
                        {
                            // Enum and string values are the only simple kinds that write a
                            // valueType, which ReadFrom uses to pick EnumValue or StringValue.
                            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "valueType", "enum");
                            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "value", si.EnumValue.Value);
                        }
                        else if(si.StringValue != null)
                        {
                            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "valueType", "string");
                            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "value", si.StringValue);
                        }
                        else
                        {
                            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "valueType", "unknown");
                        }
                    }
                }
                else
                {
                    // A null value is stored as the isnull flag alone, with no type or value
                    // attributes.
                    writer.WriteValueAsAttribute<bool>("http://dev.jalmedor.eu/shark-ide-2", "isnull", true);
                }
            }
        }


        /// <summary>
        /// Carries the dictionary as a list named "vals" of key/value pairs so that it can be the
        /// serialized root.
        /// </summary>
        class TemporaryContainer : IRalrovoSerializable
        {
            public Dictionary<IIdentifier, InitialValue> Variables = new Dictionary<IIdentifier, InitialValue>();
            public string DefaultName => "TemporaryContainer";

            public void ReadFrom(IReader reader)
            {
                var pre = reader.ReadListOfObjects<Core.Persistence.SerializationHelpers.PersistentKeyValue>(
                    "default", "vals");
                foreach(var x in pre)
                {
                    try
                    {
                        // An entry whose key text fails to parse is skipped; Add throws on a
                        // duplicate key, which this catch does not handle.
                        IIdentifier key = IdentifierHelpers.Parse(x.Key);
                        Variables.Add(key, (x.Value as InitialValueSerializable).Value);
                    }
                    catch(IdentifierParserException)
                    {
                    }
                }
            }

            public Guid TypeId => Guid.Empty;

            public void WriteTo(IWriter writer)
            {
                writer.WriteListOfObjects<Core.Persistence.SerializationHelpers.PersistentKeyValue>(
                    "default", "vals", Variables.Select(x => new Core.Persistence.SerializationHelpers.PersistentKeyValue()
                    {
                        Key = x.Key.EscapedValue,
                        Value = new InitialValueSerializable("", x.Value)
                    }));
            }
        }
    }
}
