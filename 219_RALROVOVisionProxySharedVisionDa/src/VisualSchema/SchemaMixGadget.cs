/*
 * Models a composite schema gadget that combines a script, animation sequences and a set of
 * connected data points, and persists all of it after the base gadget's data. ReadFrom and WriteTo
 * first handle four boolean attributes, then the script as element content, then the animation and
 * connected-data-point lists. Each list item is a nested struct that reads and writes itself
 * through the same reader and writer. An animation frame in turn embeds a whole SchemaGadget, so
 * gadgets can nest.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema
{
    [RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute("14979187-CA4A-4490-B86A-BA24D594824B")]
    public class SchemaMixGadget : SchemaGadget
    {
        /// <summary>
        /// A value type holding reference-type members. Copying it, as Data does, copies the list
        /// references, so both copies share the same Animations and ConnectedDataPoints lists while
        /// the flags and Script stay separate.
        /// </summary>
        public struct MixGadgetData
        {
            public List<ConnectedDataPointInfo> ConnectedDataPoints;
            public string Script;
            public List<AnimationData> Animations;
            public bool IndicateAlarm;
            public bool IndicateNoAct;
            public bool UsePopupDataPointsStructure;
            public bool PropagateMouseEvents;


            /// <summary>
            /// One state entry of a connected data point. DefaultName gives its element name, and
            /// TypeId is looked up from the serialization GUID attribute on the runtime type.
            /// </summary>
            public struct ConnectedDataPointState : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
            {
                public int Id;
                public string Text;
                public int PropertyId;

                public string DefaultName => "state";

                public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
                {
                    Id = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "id", 0);
                    Text = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "text", "");
                    // A missing prop attribute reads as -1, whereas a missing id defaults to 0.
                    PropertyId = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "prop", -1);
                }

                public Guid TypeId => RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(this.GetType());

                public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
                {
                    writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "id", Id);
                    writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "text", Text);
                    writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "prop", PropertyId);
                }
            }

            /// <summary>
            /// A data point linked to the gadget, with its address, description and list of states.
            /// </summary>
            public struct ConnectedDataPointInfo : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
            {
                public int Id;
                public RcAddr DataPointAddress;
                public string DataPointDescription;
                public List<ConnectedDataPointState> States;

                public string DefaultName => "connectedDataPoint";

                public Guid TypeId => RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(this.GetType());


                public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
                {

                    Id = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "id", 0);
                    DataPointDescription = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "description", "");
                    // Only equip, group and number are persisted for this address, as three flat
                    // attributes on this item's element.
                    DataPointAddress.Equip = reader.ReadValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "equip", 0);
                    DataPointAddress.Group = reader.ReadValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "group", 0);
                    DataPointAddress.Number = reader.ReadValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "number", 0);
                    // Copies the reader's result into a new List, so later edits to States do not
                    // touch the sequence the reader returned.
                    States = new List<ConnectedDataPointState>(reader.ReadListOfObjects<ConnectedDataPointState>("http://dev.jalmedor.eu/vision-proxy", "states", (object[])null));
                }

                public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
                {
                    writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "id", Id);
                    writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "description", DataPointDescription);
                    writer.WriteValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "equip", DataPointAddress.Equip);
                    writer.WriteValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "group", DataPointAddress.Group);
                    writer.WriteValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "number", DataPointAddress.Number);

                    // Writes States as a nested list under states, the key that ReadFrom reads.
                    writer.WriteListOfObjects<ConnectedDataPointState>("http://dev.jalmedor.eu/vision-proxy", "states", States);
                }
            }

            /// <summary>
            /// One animation, identified by Id and made of an ordered list of frames.
            /// </summary>
            public struct AnimationData : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
            {
                public int Id;
                public string Description;
                public List<AnimationFrame> Frames;

                public string DefaultName => "animationData";

                public Guid TypeId => RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(this.GetType());

                

                public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
                {
                    Id = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "id", 0);
                    Description = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "description", "");
                    // Frames are copied into a new List in the order the reader yields them.
                    Frames = new List<AnimationFrame>(reader.ReadListOfObjects<AnimationFrame>("http://dev.jalmedor.eu/vision-proxy", "frames", (object[])null));
                }

                public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
                {
                    writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "id", Id);
                    writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "description", Description);
                    writer.WriteListOfObjects<AnimationFrame>("http://dev.jalmedor.eu/vision-proxy", "frames", Frames);
                }

                /// <summary>
                /// One animation step: a complete gadget plus a Time value.
                /// </summary>
                public struct AnimationFrame : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
                {
                    public int Id;
                    public SchemaGadget Gadget;
                    public uint Time;

                    public string DefaultName => "animationFrame";

                    public Guid TypeId => RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(this.GetType());

                    

                    public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
                    {
                        Id = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "id", 0);
                        // Time defaults to 1, not 0, when the attribute is absent.
                        Time = reader.ReadValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "time", 1);
                        // The abstract read lets Gadget be any SchemaGadget subtype, including
                        // another SchemaMixGadget. The as cast yields null instead of throwing
                        // when the stored object is not a SchemaGadget.
                        Gadget = reader.ReadAbstractObject("http://dev.jalmedor.eu/vision-proxy", "schemaGadget", null) as SchemaGadget;
                    }

                    public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
                    {
                        writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "id", Id);
                        writer.WriteValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "time", Time);
                        // Uses the abstract variant to match the abstract read, since Gadget is
                        // typed as the base class.
                        writer.WriteAbstractObject("http://dev.jalmedor.eu/vision-proxy", "schemaGadget", Gadget);
                    }
                }
            }

        }

        /// <summary>
        /// Holds the default struct until ReadFrom runs: all four flags are false, and Script and
        /// both lists are null, so code reading them before a load must allow for null.
        /// </summary>
        private MixGadgetData m_MixGadgetData;
        /// <summary>
        /// Returned by value; see MixGadgetData for what that copy still shares with the gadget.
        /// </summary>
        public MixGadgetData Data
        {
            get { return m_MixGadgetData; }
        }

        public SchemaMixGadget()
            : base()
        { 
        
        }

        public override void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
        {
            // Reads base gadget data first, the same order WriteTo uses.
            base.ReadFrom(reader);

            m_MixGadgetData.IndicateAlarm = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "indicateAlarm", false);
            m_MixGadgetData.IndicateNoAct = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "indicateNoAct", false);
            m_MixGadgetData.UsePopupDataPointsStructure = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "usePopupDataPointsStructure", false);
            m_MixGadgetData.PropagateMouseEvents = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "propagateMouseEvents", false);


            // The script is stored as element content, not as an attribute, so the writer must
            // also use the element variant under script.
            m_MixGadgetData.Script = reader.ReadValueAsElement<string>("http://dev.jalmedor.eu/vision-proxy", "script", "");
            // Each list is copied into a fresh List owned by this gadget. A missing list is passed
            // a null argument array, like the nested lists.
            m_MixGadgetData.Animations = new List<MixGadgetData.AnimationData>(reader.ReadListOfObjects<MixGadgetData.AnimationData>("http://dev.jalmedor.eu/vision-proxy", "animations", (object[])null));
            m_MixGadgetData.ConnectedDataPoints = new List<MixGadgetData.ConnectedDataPointInfo>(reader.ReadListOfObjects<MixGadgetData.ConnectedDataPointInfo>("http://dev.jalmedor.eu/vision-proxy", "connectedDataPoints", (object[])null));
        }

        public override void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
        {
            // Writes in the same sequence as ReadFrom: base data, the four flag attributes, the
            // script element, then animations and connected data points.
            base.WriteTo(writer);

            writer.WriteValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "indicateAlarm", m_MixGadgetData.IndicateAlarm);
            writer.WriteValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "indicateNoAct", m_MixGadgetData.IndicateNoAct);
            writer.WriteValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "usePopupDataPointsStructure", m_MixGadgetData.UsePopupDataPointsStructure);
            writer.WriteValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "propagateMouseEvents", m_MixGadgetData.PropagateMouseEvents);

            writer.WriteValueAsElement<string>("http://dev.jalmedor.eu/vision-proxy", "script", m_MixGadgetData.Script);
            writer.WriteListOfObjects<MixGadgetData.AnimationData>("http://dev.jalmedor.eu/vision-proxy", "animations", m_MixGadgetData.Animations);
            writer.WriteListOfObjects<MixGadgetData.ConnectedDataPointInfo>("http://dev.jalmedor.eu/vision-proxy", "connectedDataPoints", m_MixGadgetData.ConnectedDataPoints);
        }

    }
}
