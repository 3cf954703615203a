/*
 * Models a schema gadget that carries an action, target names, button flags and a button address,
 * and persists these on top of the base gadget's data. ReadFrom and WriteTo call the base class
 * first, then move the MapGadgetData fields as attributes, and last a nested SchemaExtGadgetEqt
 * object stored under eqt. The action enum is stored as text through a private converter pair,
 * with Unknown as the catch-all in both directions.
 */
using System;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema
{
    [RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute("D4213676-1395-4747-AC95-C1A9A628B69F")]
    public class SchemaMapGadget : SchemaGadget
    {
        /// <summary>
        /// Action stored under action. Unknown is the fallback for unrecognised text and is written
        /// back as unknown, which reads in again as Unknown.
        /// </summary>
        public enum MapGadgetAction
        {
            Schema = 0,
		    Graph,
		    Link,
		    ShowHideObject,
		    Equitherm,
		    StationSchema,
            QuarterHourMax,
            ShowHideGroup,
            ShowAlarmOverview,
            ShowTextEditor,
            Unknown

        }

        /// <summary>
        /// Persisted settings. Button is stored under showAsButton and Typ under action, and each
        /// of the four MapButtonAddr parts has its own buttonAddr attribute.
        /// </summary>
        public struct MapGadgetData
        {
            public string Schema;
            public string Text;
            public string Station;
            public MapGadgetAction Typ;
            public bool Button;
            public bool PressButton;
            public bool PressButtonAfter;
            public RcAddr MapButtonAddr;
        }

        /// <summary>
        /// Until ReadFrom runs this holds the default struct: null strings, false flags and Typ
        /// equal to Schema, its 0 member.
        /// </summary>
        private MapGadgetData m_MapGadgetData;
        /// <summary>
        /// Returned by value, so edits to the result do not reach the gadget; unlike Eqt, it has no
        /// setter.
        /// </summary>
        public MapGadgetData Data
        {
            get { return m_MapGadgetData; }
        }

        /// <summary>
        /// Held outside the struct and settable by callers; ReadFrom replaces it with whatever the
        /// reader returns for eqt.
        /// </summary>
        private SchemaExtGadgetEqt m_Eqt;
        public SchemaExtGadgetEqt Eqt
        {
            get { return m_Eqt; }
            set { m_Eqt = value; }
        }

        public SchemaMapGadget() : base()
        { 
        
        }

        public override void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
        {
            // Reads base data first, matching the order in WriteTo.
            base.ReadFrom(reader);

            m_MapGadgetData.Button = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "showAsButton", false);
            m_MapGadgetData.PressButton = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "pressButton", false);
            m_MapGadgetData.PressButtonAfter = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "pressButtonAfter", false);
            m_MapGadgetData.Schema = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "schema", "");
            m_MapGadgetData.Station = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "station", "");
            m_MapGadgetData.Text = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "text", "");
            m_MapGadgetData.Typ = StringToMapGadgetAction(reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "action", ""));
            // Fills the address part by part directly on the field; each part defaults to 0 when
            // its attribute is absent.
            m_MapGadgetData.MapButtonAddr.Equip = reader.ReadValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "buttonAddrEquip", 0);
            m_MapGadgetData.MapButtonAddr.Group = reader.ReadValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "buttonAddrGroup", 0);
            m_MapGadgetData.MapButtonAddr.Number = reader.ReadValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "buttonAddrNumber", 0);
            m_MapGadgetData.MapButtonAddr.Interface = reader.ReadValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "buttonAddrInterface", 0);

            // Reads this last, as a child object rather than an attribute, passing an empty
            // argument array.
            m_Eqt = reader.ReadObject<SchemaExtGadgetEqt>("http://dev.jalmedor.eu/vision-proxy", "eqt", System.Array.Empty<object>());
        }

        public override void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "showAsButton", m_MapGadgetData.Button);
            writer.WriteValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "pressButton", m_MapGadgetData.PressButton);
            writer.WriteValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "pressButtonAfter", m_MapGadgetData.PressButtonAfter);
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "schema", m_MapGadgetData.Schema);
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "station", m_MapGadgetData.Station);
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "text", m_MapGadgetData.Text);
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "action", MapGadgetActionToString(m_MapGadgetData.Typ));
            writer.WriteValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "buttonAddrEquip", m_MapGadgetData.MapButtonAddr.Equip);
            writer.WriteValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "buttonAddrGroup", m_MapGadgetData.MapButtonAddr.Group);
            writer.WriteValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "buttonAddrNumber", m_MapGadgetData.MapButtonAddr.Number);
            writer.WriteValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "buttonAddrInterface", m_MapGadgetData.MapButtonAddr.Interface);

            // Writes this after all attributes, mirroring ReadFrom, which reads it last.
            writer.WriteObject("http://dev.jalmedor.eu/vision-proxy", "eqt", m_Eqt);
        }

        /// <summary>
        /// Every declared action except Unknown has its own string; Unknown and any out-of-range
        /// value reach default and are written as unknown.
        /// </summary>
        private string MapGadgetActionToString(MapGadgetAction type)
        {
            switch(type)
            {
                case MapGadgetAction.Schema:
                    return "schema";
                case MapGadgetAction.Graph:
                    return "graph";
                case MapGadgetAction.Link:
                    return "link";
                case MapGadgetAction.ShowHideObject:
                    return "showHideObject";
                case MapGadgetAction.Equitherm:
                    return "equitherm";
                case MapGadgetAction.StationSchema:
                    return "stationSchema";
                case MapGadgetAction.QuarterHourMax:
                    return "quarterHourMax";
                case MapGadgetAction.ShowHideGroup:
                    return "showHideGroup";
                case MapGadgetAction.ShowAlarmOverview:
                    return "showAlarmOverview";
                case MapGadgetAction.ShowTextEditor:
                    return "showTextEditor";
                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// Case-sensitive. For example "Graph", or the empty string from a missing action
        /// attribute, matches nothing and yields Unknown, not Schema, even though a fresh struct
        /// holds Schema.
        /// </summary>
        private MapGadgetAction StringToMapGadgetAction(string action)
        {
            switch (action)
            {
                case "schema":
                    return MapGadgetAction.Schema;
                case "graph":
                    return MapGadgetAction.Graph;
                case "link":
                    return MapGadgetAction.Link;
                case "showHideObject":
                    return MapGadgetAction.ShowHideObject;
                case "equitherm":
                    return MapGadgetAction.Equitherm;
                case "stationSchema":
                    return MapGadgetAction.StationSchema;
                case "quarterHourMax":
                    return MapGadgetAction.QuarterHourMax;
                case "showHideGroup":
                    return MapGadgetAction.ShowHideGroup;
                case "showAlarmOverview":
                    return MapGadgetAction.ShowAlarmOverview;
                case "showTextEditor": 
                    return MapGadgetAction.ShowTextEditor;
                default:
                    return MapGadgetAction.Unknown;
            }
        }

    }
}
