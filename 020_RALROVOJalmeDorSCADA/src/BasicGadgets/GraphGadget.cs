/*
 * Describes a graph gadget: a set of plotted lines plus sampling, axis, legend, file-buffer and
 * quarter-hour settings, drawn in the editor only as a labelled box. LoadFromXML and SaveToXML
 * read and write the settings with the same element names, so a saved gadget loads back, and any
 * element missing from the XML keeps the constructor default. VirtualClone copies every setting
 * and clones each line with the copy as its owner. The line list, estimated value and counter are
 * also shared with the property-grid collection editor and listed together through
 * AttachedVariables.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;
using System.Drawing.Design;


namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
    public class GraphGadget : GadgetBase, IGadgetValueContainer, IGadgetImages, RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses.IStretch, RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses.IAttachedVariables, RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses.IVisualAttributes
    {
        #region Enums
        /// <summary>
        /// Corner that holds the legend; it is saved and loaded by name, not by number.
        /// </summary>
        public enum LegendLayout
        {
            LeftTop = 0,
            RightTop = 1,
            LeftBottom = 2,
            RightBottom = 3
        }
       
        /// <summary>
        /// Saved by name as the Kind attribute; on load any value other than "Graph" gives Button.
        /// </summary>
        public enum GraphKind
        {
            Button = 0,
            Graph = 1
        }
        /// <summary>
        /// Saved by name as the text of the Type element; on load any text other than "TimeGraph"
        /// gives QuarterHourMax.
        /// </summary>
        public enum GraphType
        {
            TimeGraph = 0,
            QuarterHourMax = 1
               
         }

        #endregion Enums

        #region Members
            private GraphKind m_kind;
            private GraphType m_type;
            private int m_samplingInterval;
            private string m_buttonText;
            /// <summary>
            /// Edited through TimeEditor, which stores the picked TouchEditTime's TimeInSec here;
            /// the QuarterHourMax type sets it to 900.
            /// </summary>
            private int m_shownDataLength;
            /// <summary>
            /// Kept separately from the shown length; the defaults hold 120 against 60 shown.
            /// </summary>
            private int m_dataHoldLength;
            private bool m_fixedAxis;
            private double m_axisMinimum;
            private double m_axisMaximum;
            private LegendLayout m_legendPlacement;
            private bool m_legendVisible;
            private bool m_saveBufferToFile;
            private string m_bufferFileName;
            private int m_minimalSaveInterval;
            /// <summary>
            /// Plotted lines, each constructed with this gadget as its parent; the collection
            /// editor may replace the whole list with its snapshot when an edit is cancelled.
            /// </summary>
            private List<AccessoryClasses.GraphValue> m_graphValues;
            /// <summary>
            /// Together with m_counter, forms the quarter-hour settings, which are saved under
            /// QuarterHourSettings and listed last in AttachedVariables.
            /// </summary>
            private AttachedVariable m_estimatedValue;
#endregion Private Members
            private AttachedVariable m_counter;
#region Accessors
            public AttachedVariable Counter
            {
                get { return m_counter; }
                set { m_counter = value; }
            }
            public AttachedVariable EstimatedValue
            {
                get { return m_estimatedValue; }
                set { m_estimatedValue = value; }
            }
            /// <summary>
            /// Choosing QuarterHourMax also sets ShownDataLength to 60 * 15 = 900, while choosing
            /// TimeGraph leaves the length as it was. LoadFromXML goes through this setter too, so
            /// a ShownDataLength element read after Type replaces the 900.
            /// </summary>
            public GraphType Type
            {
                get { return m_type; }
                set
                {
                    m_type = value;
                    if (value == GraphType.QuarterHourMax)
                    {
                        ShownDataLength = 60 * 15;
                    }
                }
            }
            public string ButtonText
            {
                get { return m_buttonText; }
                set { m_buttonText = value; }
            }
            /// <summary>
            /// The collection editor can swap in a new list here on cancel, so a reference taken
            /// before an edit may no longer be the gadget's list afterwards.
            /// </summary>
            [Editor(typeof(GraphValueValueCustomCollectionEditor), typeof(UITypeEditor))]
            public List<AccessoryClasses.GraphValue> GraphValues
            {
                get { return m_graphValues; }
                set { m_graphValues = value; }
            }
            public int MinimalSaveInterval
            {
                get { return m_minimalSaveInterval; }
                set { m_minimalSaveInterval = value; }
            }
            /// <summary>
            /// The editor turns off existence checks, so a name for a file that is not there yet
            /// can be picked.
            /// </summary>
            [Editor(typeof(BufferFileNameEditor), typeof(UITypeEditor))]
            public string BufferFileName
            {
                get { return m_bufferFileName; }
                set { m_bufferFileName = value; }
            }
            public bool SaveBufferToFile
            {
                get { return m_saveBufferToFile; }
                set { m_saveBufferToFile = value; }
            }
            public bool LegendVisible
            {
                get { return m_legendVisible; }
                set { m_legendVisible = value; }
            }
            public LegendLayout LegendPlacement
            {
                get { return m_legendPlacement; }
                set { m_legendPlacement = value; }
            }
            public double AxisMaximum
            {
                get { return m_axisMaximum; }
                set { m_axisMaximum = value; }
            }
            public double AxisMinimum
            {
                get { return m_axisMinimum; }
                set { m_axisMinimum = value; }
            }

            /// <summary>
            /// Saved together with AxisMinimum and AxisMaximum as the three attributes of a single
            /// YAxis element.
            /// </summary>
            public bool FixedYaxis
            {
                get { return m_fixedAxis; }
                set { m_fixedAxis = value; }
            }

            public int SamplingInterval
            {
                get { return m_samplingInterval; }
                set { m_samplingInterval = value; }
            }
            public int DataHoldLength
            {
                get { return m_dataHoldLength; }
                set { m_dataHoldLength = value; }
            }
            public GraphKind Kind
            {
                get { return m_kind; }
                set { m_kind = value; }
            }
            /// <summary>
            /// The grid shows this as DataShownLength, but the XML element is still named
            /// ShownDataLength.
            /// </summary>
            [Editor(typeof(TimeEditor), typeof(UITypeEditor)), DisplayName("DataShownLength")]
            public int ShownDataLength
            {
               get { return m_shownDataLength; }
               set { m_shownDataLength = value; }
            }
#endregion Accessors

            /// <summary>
            /// Wraps the given base gadget and sets the defaults: sampling 5, a 60-long view over a
            /// 120-long hold, a fixed Y axis from 0 to 110, a visible legend at LeftTop, no file
            /// buffering, an empty line list, and fresh estimated value and counter. LoadFromXML
            /// relies on these for any element it does not find.
            /// </summary>
            public GraphGadget(GadgetBase gb)
                
                : base(gb)
            {
                m_kind = GraphKind.Graph;
                m_samplingInterval = 5;
                m_buttonText = "graph";
                m_shownDataLength = 60;
                m_dataHoldLength = 120;
                m_fixedAxis =true ;
                m_axisMinimum = 0;
                m_axisMaximum = 110;
                m_legendPlacement = LegendLayout.LeftTop;
                m_legendVisible = true;
                m_saveBufferToFile = false;
                m_bufferFileName = "fileName";
                m_minimalSaveInterval = 30;
                m_graphValues = new List<GraphValue>();
                m_type = GraphType.TimeGraph;
                m_counter = new AttachedVariable(false);
                m_estimatedValue = new AttachedVariable(false);

            }

            /// <summary>
            /// Editor drawing only: the base frame plus the word "Graph" across the bounds, with no
            /// data plotted.
            /// </summary>
            public override void Paint(Graphics gr)
            {
                base.Paint(gr);
                DrawTextField("Graph",gr,Geometry.BoundsF,VisualAttributes );
            }

            /// <summary>
            /// Built on a new GadgetBase, so the result carries only the constructor defaults.
            /// </summary>
            public static new GraphGadget GetDefaultInstance()
            {
                GraphGadget gg = new GraphGadget(new GadgetBase());
                return gg;
            }

            /// <summary>
            /// Builds the base part from the same node, reads the Kind attribute, which must be
            /// present, and then walks the child elements by name. Unknown names, such as
            /// ShowMeasuredValues written by SaveToXML, are skipped. A known element that lacks its
            /// expected attribute throws. Numbers and booleans go through XmlConvert, which matches
            /// the format SaveToXML writes with.
            /// </summary>
            public static GraphGadget LoadFromXML(XmlNode node)
            {
                GraphGadget gg = new GraphGadget(LoadFromXml(node));

                if (node.Attributes["Kind"].Value == "Graph")
                {
                    gg.m_kind = GraphKind.Graph;
                }
                else
                {
                    gg.m_kind = GraphKind.Button;
                }


                foreach (XmlNode n in node.ChildNodes)
                {
                    string s;
                    s = n.Name;
                    switch (s)
                    {
                        // The background colour is stored in the gadget's visual attributes, not
                        // in a field of this class.
                        case "GraphBackgroundColor":
                            {
                                gg.VisualAttributes.BackgroundColor = TouchEditColor.LoadFromXML(n);
                                break;
                            }
                        case "SamplingInterval":
                            {
                                gg.m_samplingInterval = XmlConvert.ToInt32(n.Attributes["Value"].Value);
                                break;
                            }
                        case "ButtonText":
                            {
                                gg.m_buttonText = n.Attributes["Value"].Value;
                                break;
                            }
                        // Uses the Type setter, so QuarterHourMax resets ShownDataLength to 900.
                        // SaveToXML writes Type before ShownDataLength, so a stored length still
                        // wins on reload.
                        case "Type":
                            {
                                if (n.InnerText == GraphType.TimeGraph.ToString())
                                {
                                    gg.Type = GraphType.TimeGraph;
                                    break;
                                }
                                else
                                {
                                    gg.Type = GraphType.QuarterHourMax;
                                    break;
                                }
                            }
                        case "ShownDataLength":
                            {
                                gg.m_shownDataLength = XmlConvert.ToInt32(n.Attributes["Value"].Value);
                                break;
                            }
                        case "DataHoldLength":
                            {
                                gg.m_dataHoldLength = XmlConvert.ToInt32(n.Attributes["Value"].Value);
                                break;
                            }
                        // One element carries all three axis settings; Fixed, Maximum and Minimum
                        // must all be present, or reading it throws.
                        case "YAxis":
                            {
                                gg.m_fixedAxis =XmlConvert.ToBoolean( n.Attributes["Fixed"].Value);
                                gg.m_axisMaximum = XmlConvert.ToDouble(n.Attributes["Maximum"].Value);
                                gg.m_axisMinimum = XmlConvert .ToDouble (n.Attributes["Minimum"].Value);
                                break;
                            }
                        // A placement name that matches none of the four cases leaves the default
                        // LeftTop in place.
                        case "LegendPlacement":
                            {
                                switch (n.Attributes["Value"].Value)
                                {
                                    case "LeftBottom":
                                        {
                                            gg.m_legendPlacement = LegendLayout.LeftBottom;
                                            break;
                                        }
                                    case "LeftTop":
                                        {
                                            gg.m_legendPlacement = LegendLayout.LeftTop;
                                            break;
                                        }
                                    case "RightBottom":
                                        {
                                            gg.m_legendPlacement = LegendLayout.RightBottom;
                                            break;
                                        }
                                    case "RightTop":
                                        {
                                            gg.m_legendPlacement = LegendLayout.RightTop;
                                            break;
                                        }

                                }
                                break;
                            }
                        case "LegendVisible":
                            {
                                gg.m_legendVisible = XmlConvert.ToBoolean(n.Attributes["Value"].Value);
                                break;
                            }
                        case "SaveBufferToFile":
                            {
                                gg.m_saveBufferToFile = XmlConvert.ToBoolean(n.Attributes["Value"].Value);
                                break;
                            }
                        case "BufferFileName":
                            {
                                gg.m_bufferFileName = n.Attributes["Value"].Value;
                                break;
                            }
                        case "MinimalSaveInterval":
                            {
                                gg.m_minimalSaveInterval =XmlConvert.ToInt32( n.Attributes["Value"].Value);
                                break;
                            }
                        // Both GraphLine and Value children become lines, in document order, each
                        // owned by this gadget; other child names are ignored.
                        case "Values":
                            {
                                foreach (XmlNode n1 in n.ChildNodes)
                                {
                                    if (n1.Name == "GraphLine")
                                    {
                                        gg.m_graphValues.Add(GraphValue.LoadFromXML(n1,gg));
                                    }
                                    if (n1.Name  =="Value")//add compability with JalmeDor 3.04
                                    {
                                        gg.m_graphValues.Add(GraphValue.LoadFromXML(n1, gg));
                                    }

                                }
                                break;
                            }
                        // Each setting is loaded from the first inner node of its child. An
                        // exception ends this element only, and loading goes on with the next one.
                        // Anything read before the error stays, and the rest keep their defaults.
                        case "QuarterHourSettings":
                            {
                                try
                                {

                                    foreach (XmlNode n1 in n.ChildNodes)
                                    {
                                        if (n1.Name == "EstimatedValue")
                                        {
                                            gg.EstimatedValue = AttachedVariable.LoadFromXML(n1.ChildNodes[0], false);
                                        }
                                        if (n1.Name == "Counter")
                                        {
                                            gg.Counter = AttachedVariable.LoadFromXML(n1.ChildNodes[0], false);
                                        }

                                    }
                                    break;
                                }
                                catch { break; }
                                
                            }

                    }


                }




                return gg;
            }

            /// <summary>
            /// Writes one Graph element: Kind as an attribute, then the base gadget's content, then
            /// one child per setting, and the lines inside Values. Type is written before
            /// ShownDataLength so that the Type setter cannot overwrite the stored length on
            /// reload.
            /// </summary>
            public override void SaveToXML(XmlWriter xmlWriter)
            {
                xmlWriter.WriteStartElement("Graph");
                // Written by name so LoadFromXML can compare it with "Graph".
                xmlWriter.WriteAttributeString("Kind", m_kind.ToString());
                // The base content goes inside the Graph element because LoadFromXML hands that
                // same node to the base loader.
                base.SaveToXML(xmlWriter);

                xmlWriter.WriteStartElement("SamplingInterval");
                xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(m_samplingInterval));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("Type");
                // Stored as element text rather than an attribute; LoadFromXML compares InnerText.
                xmlWriter.WriteString(m_type.ToString());
                xmlWriter.WriteEndElement();

                // The estimated value and the counter each get their own wrapper element, and
                // LoadFromXML reads the first child node of each.
                xmlWriter.WriteStartElement("QuarterHourSettings");

                xmlWriter.WriteStartElement("EstimatedValue");
                m_estimatedValue.SaveToXML(xmlWriter);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("Counter");
                m_counter.SaveToXML(xmlWriter);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("ButtonText");
                xmlWriter.WriteAttributeString("Value", m_buttonText);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("ShownDataLength");
                xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(m_shownDataLength));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("DataHoldLength");
                xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(m_dataHoldLength));
                xmlWriter.WriteEndElement();

                //VBcommpatible
                xmlWriter.WriteStartElement("ShowMeasuredValues");
                // This element repeats the hold length; LoadFromXML does not read it back.
                xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(m_dataHoldLength));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("YAxis");
                xmlWriter.WriteAttributeString("Fixed", XmlConvert.ToString(m_fixedAxis));
                xmlWriter.WriteAttributeString("Minimum", XmlConvert.ToString(m_axisMinimum));
                xmlWriter.WriteAttributeString("Maximum", XmlConvert.ToString(m_axisMaximum));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("LegendPlacement");
                xmlWriter.WriteAttributeString("Value", m_legendPlacement.ToString());
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("LegendVisible");
                xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(m_legendVisible));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("SaveBufferToFile");
                xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(m_saveBufferToFile));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("BufferFileName");
                xmlWriter.WriteAttributeString("Value", m_bufferFileName );
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("MinimalSaveInterval");
                xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(m_minimalSaveInterval));
                xmlWriter.WriteEndElement();

                // Each line writes its own element; with no lines an empty Values element is still
                // written.
                xmlWriter.WriteStartElement("Values");
                foreach (AccessoryClasses.GraphValue gv in m_graphValues)
                {
                    gv.SaveToXML(xmlWriter);
                }
                xmlWriter.WriteEndElement();

                // Closes the Graph element opened at the start.
                xmlWriter.WriteEndElement();

            }

            /// <summary>
            /// Returns the same label for every instance, whatever its settings.
            /// </summary>
            public override string ToString()
            {
                string s =  "Graph";
                return s;

            }
#region Cloning

            /// <summary>
            /// Builds the copy on the cloned base and assigns each setting. The counter and
            /// estimated value go through their own VirtualClone instead of sharing references.
            /// Each line is cloned with the new gadget as its owner into the copy's fresh list, in
            /// the same order.
            /// </summary>
            public override GadgetBase VirtualClone()
            {
                GraphGadget gg = new GraphGadget(base.VirtualClone());
                gg.m_axisMaximum = this.m_axisMaximum;
                gg.m_axisMinimum = this.m_axisMinimum;
                gg.m_bufferFileName = this.m_bufferFileName;
                gg.m_buttonText = this.m_buttonText;
                gg.m_counter = this.m_counter.VirtualClone();
                gg.m_dataHoldLength = this.m_dataHoldLength;
                gg.m_estimatedValue = this.m_estimatedValue.VirtualClone();
                gg.m_fixedAxis = this.m_fixedAxis;
                gg.m_kind = this.m_kind;
                gg.m_legendPlacement = this.m_legendPlacement;
                gg.m_legendVisible = this.m_legendVisible;
                gg.m_minimalSaveInterval = this.m_minimalSaveInterval;
                gg.m_samplingInterval = this.m_samplingInterval;
                gg.m_saveBufferToFile = this.m_saveBufferToFile;
                gg.m_shownDataLength = this.m_shownDataLength;
                gg.m_type = this.m_type;
                
                foreach (AccessoryClasses.GraphValue a in m_graphValues)
                {
                    gg.m_graphValues.Add(a.VirtualClone(gg));
                }

                return gg;
            }
#endregion Cloning

#region IGadgetValueContainer Members
            /// <summary>
            /// Returns the lines in list order as a new array, so adding or removing entries in it
            /// leaves the gadget's list unchanged; with no lines the array is empty.
            /// </summary>
            public object[] GetValueList()
        {
            object[] values = new object[m_graphValues.Count];

            for (int i = 0; i < m_graphValues.Count ; i++)
            {
                values[i] = m_graphValues[i];
            }

            return values;
        }
#endregion IGadgetValueContainer Members


#region IGadgetImages Members
        /// <summary>
        /// This gadget contributes no images, and callers get null rather than an empty array.
        /// </summary>
        public TouchEditImage[] GetImagesList()
        {
            return null ;
        }
#endregion


            #region IStretch Members

            /// <summary>
            /// Always reports stretching; SetStretch ignores its argument, so this cannot be
            /// switched off.
            /// </summary>
            public bool GetStretch()
            {
                return true;
            }

            public void SetStretch(bool stretch)
            {
                //do nothing
            } 
            #endregion

            #region IAttachedVariables Members
            /// <summary>
            /// Builds a new list on each read: every line's attached value in line order, then the
            /// estimated value, then the counter. With two lines, for example, the counter sits at
            /// index 3.
            /// </summary>
            [Browsable(false)]
            public List<AttachedVariable> AttachedVariables
            {
                get { 
                    List<AttachedVariable> la = new List<AttachedVariable>();
                    foreach (GraphValue gv in GraphValues)
                    {
                        la.Add(gv.AttachedValue);

                    }
                    la.Add(EstimatedValue);
                    la.Add(Counter);
                    return la;
                }
            }
            #endregion

            #region IVisualAttributes Members
            /// <summary>
            /// A one-element list holding this gadget's own visual attributes.
            /// </summary>
            [Browsable(false)]
            public List<RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.VisualAttributes> VisualAttributesList
            {
                get { 
                    return new List<RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.VisualAttributes>(){this.VisualAttributes}; 
                
                }
            }
            #endregion
        }
    }
