/*
 * Holds the text of a station's scripts: referenced assemblies, imports, globals, and the handlers
 * for run, stop and the start and end of an act cycle. Each field is stored as its own child
 * element, read and written in the same order under the shared model namespace.
 */
namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
    using RALROVO.Core.Persistence.Serialization;
    using System;

    [SerializationGuid("21159C34-9B2B-4678-AEAC-F22E37D32728")]
    public class Scripting : IRalrovoSerializable
    {
        /// <summary>
        /// Plain public fields, set directly by callers or by ReadFrom.
        /// </summary>
        public string RefAssemblies;
        public string Imports;
        public string Globals;

        public string OnRun;
        public string OnStop;

        public string OnActCycleBegin;
        public string OnActCycleEnd;

        /// <summary>
        /// Returns a new instance on each call, so callers never share one; its fields are null,
        /// not the empty strings ReadFrom uses as fallback.
        /// </summary>
        public static Scripting Empty
        {
            get
            {
                return new Scripting();
            }
        }

        public string DefaultName
        {
            get
            {
                return "scripting";
            }
        }

        /// <summary>
        /// Each read passes an empty string as its fallback, unlike Empty, which leaves the fields
        /// null.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            this.RefAssemblies = reader.ReadValueAsElement(RwGlobal.RwGlobalXmlNamespace, "refAssemblies", "");
            this.Imports = reader.ReadValueAsElement(RwGlobal.RwGlobalXmlNamespace, "imports", "");
            this.Globals = reader.ReadValueAsElement(RwGlobal.RwGlobalXmlNamespace, "globals", "");

            this.OnRun = reader.ReadValueAsElement(RwGlobal.RwGlobalXmlNamespace, "onRun", "");
            this.OnStop = reader.ReadValueAsElement(RwGlobal.RwGlobalXmlNamespace, "onStop", "");

            this.OnActCycleBegin = reader.ReadValueAsElement(RwGlobal.RwGlobalXmlNamespace, "onActCycleBegin", "");
            this.OnActCycleEnd = reader.ReadValueAsElement(RwGlobal.RwGlobalXmlNamespace, "onActCycleEnd", "");
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        /// <summary>
        /// Element names here must stay equal to those in ReadFrom, or the scripts will not
        /// round-trip.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsElement(RwGlobal.RwGlobalXmlNamespace, "refAssemblies", this.RefAssemblies);
            writer.WriteValueAsElement(RwGlobal.RwGlobalXmlNamespace, "imports", this.Imports);
            writer.WriteValueAsElement(RwGlobal.RwGlobalXmlNamespace, "globals", this.Globals);

            writer.WriteValueAsElement(RwGlobal.RwGlobalXmlNamespace, "onRun", this.OnRun);
            writer.WriteValueAsElement(RwGlobal.RwGlobalXmlNamespace, "onStop", this.OnStop);

            writer.WriteValueAsElement(RwGlobal.RwGlobalXmlNamespace, "onActCycleBegin", this.OnActCycleBegin);
            writer.WriteValueAsElement(RwGlobal.RwGlobalXmlNamespace, "onActCycleEnd", this.OnActCycleEnd);
        }
    }
}
