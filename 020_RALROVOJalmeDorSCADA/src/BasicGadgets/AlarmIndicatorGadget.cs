/*
 * Displays an alarm indicator: a gadget bound to one variable that holds an ordered list of
 * AlarmIndicatorValue states. Each state has Active, Acknowledged and Memory flags, its own visual
 * attributes and an optional bitmap or text. Paint draws the first state in the list, using that
 * state's attributes and image. LoadFromXML and SaveToXML use an AlarmIndicator element holding
 * the base gadget data, the variable and a StatesDescription element with one State per entry;
 * loaded states go through Add so each points back to this gadget. The interface members expose
 * states, images, stretch, variables and attributes to generic gadget code.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
    public class AlarmIndicatorGadget : GadgetBase, IEnumerable<AlarmIndicatorValue>, IGadgetValueContainer, IGadgetImages, IStretch,
        IAttachedVariables,IVisualAttributes
    {
        /// <summary>
        /// Order matters: Paint uses entry 0, and saving and loading keep the list order.
        /// </summary>
        private List<AlarmIndicatorValue> m_alarmIndicatorValues;
        
        private AttachedVariable m_attachedValue;

        [Editor(typeof(AlarmIndicatorValueCustomCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public List<AlarmIndicatorValue> AlarmIndicatorValues
        {
            get { return m_alarmIndicatorValues; }
            set { m_alarmIndicatorValues = value; }
        }

        public AttachedVariable AttachedValue
        {
            get { return m_attachedValue; }
            set { m_attachedValue = value;}
        }

        /// <summary>
        /// Hidden from the property grid; Paint overwrites it with the first state's attributes
        /// before each draw.
        /// </summary>
        [Browsable(false)]
        public override VisualAttributes VisualAttributes
        {
            get { return base.VisualAttributes; }
            set { base.VisualAttributes = value; }
        }

        /// <summary>
        /// Starts with no states and an unbound variable; GetDefaultInstance or LoadFromXML fills
        /// the list.
        /// </summary>
        public AlarmIndicatorGadget(GadgetBase gb)
            : base(gb)
        {
            m_alarmIndicatorValues = new List<AlarmIndicatorValue>();
            m_attachedValue = new AttachedVariable();
        }

        public static AlarmIndicatorGadget GetDefaultInstance()
        {
            // Builds five states with (Active, Acknowledged, Memory) set to: Normal
            // false/false/false, Active true/false/true, AcknowLedged true/true/true, Memory
            // false/true/true, UnackUnreset false/false/true. They are added straight to the list
            // and parented through their constructor.
            AlarmIndicatorGadget digitalIndicatorGadget = new AlarmIndicatorGadget(new GadgetBase());

            AlarmIndicatorValue value = new AlarmIndicatorValue(digitalIndicatorGadget, "Normal");
            value.Active = AlarmIndicatorValue.AlarmState.False;
            value.Acknowledged = AlarmIndicatorValue.AlarmState.False;
            value.Memory = AlarmIndicatorValue.AlarmState.False;
            digitalIndicatorGadget.AlarmIndicatorValues.Add(value);

            value = new AlarmIndicatorValue(digitalIndicatorGadget, "Active");
            value.Active = AlarmIndicatorValue.AlarmState.True;
            value.Acknowledged = AlarmIndicatorValue.AlarmState.False;
            value.Memory = AlarmIndicatorValue.AlarmState.True;
            digitalIndicatorGadget.AlarmIndicatorValues.Add(value);

            value = new AlarmIndicatorValue(digitalIndicatorGadget, "AcknowLedged");
            value.Active = AlarmIndicatorValue.AlarmState.True;
            value.Acknowledged = AlarmIndicatorValue.AlarmState.True;
            value.Memory = AlarmIndicatorValue.AlarmState.True;
            digitalIndicatorGadget.AlarmIndicatorValues.Add(value);

            value = new AlarmIndicatorValue(digitalIndicatorGadget, "Memory");
            value.Active = AlarmIndicatorValue.AlarmState.False;
            value.Acknowledged = AlarmIndicatorValue.AlarmState.True;
            value.Memory = AlarmIndicatorValue.AlarmState.True;
            digitalIndicatorGadget.AlarmIndicatorValues.Add(value);

            value = new AlarmIndicatorValue(digitalIndicatorGadget, "UnackUnreset");
            value.Active = AlarmIndicatorValue.AlarmState.False;
            value.Acknowledged = AlarmIndicatorValue.AlarmState.False;
            value.Memory = AlarmIndicatorValue.AlarmState.True;
            digitalIndicatorGadget.AlarmIndicatorValues.Add(value);

            return digitalIndicatorGadget;
        }

        public void Add(AlarmIndicatorValue digitalIndicatorValue)
        {
            m_alarmIndicatorValues.Add(digitalIndicatorValue);
            // Sets the back-reference so the state belongs to this gadget; LoadFromXML relies on
            // this for every loaded state.
            digitalIndicatorValue.ParrentGadget = this;
        }

        public override string ToString()
        {
            string result = "Alarm Indicator";
            return result;
        }

        public static AlarmIndicatorGadget LoadFromXML(XmlNode node)
        {
            // Base gadget data is read from the same node first, then the child elements below.
            AlarmIndicatorGadget result = new AlarmIndicatorGadget(LoadFromXml(node));

            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "Value":
                        result.AttachedValue = AttachedVariable.LoadFromXML(childNode);
                        break;
                    case "StatesDescription":
                        // States are appended in document order; children of StatesDescription not
                        // named State are ignored, as are unknown top-level children.
                        foreach (XmlNode state in childNode.ChildNodes)
                        {
                            switch (state.Name)
                            {
                                case "State":
                                    result.Add(AlarmIndicatorValue.LoadFromXML(state));
                                    break;
                            }
                        }
                        break;
                }
            }
            return result;
        }

        public override void Paint(Graphics g)
        {
            // With no states nothing is drawn, not even the base gadget.
            if (AlarmIndicatorValues.Count != 0)
            {
                AlarmIndicatorValue indicatorValue = AlarmIndicatorValues[0] as AlarmIndicatorValue;
                // Copying the state's attributes onto the gadget makes base.Paint draw the
                // background and frame in that state's style.
                this.VisualAttributes = indicatorValue.VisualAttributes;
                base.Paint(g);
                if (indicatorValue.BitmapLoaded)
                {
                    RectangleF r = new RectangleF((float)Geometry.X, (float)Geometry.Y, (float)Geometry.Width, (float)Geometry.Height);
                    // Stretch scales the bitmap to the gadget bounds. Otherwise the bitmap is
                    // drawn at its own size from the top-left corner, truncated to whole pixels
                    // and clipped to the bounds.
                    if (indicatorValue.Stretch)
                    {
                        g.DrawImage(indicatorValue.Bitmap, r);
                    }
                    else
                    {
                        System.Drawing.Region oldClip = g.Clip;
                        Rectangle srcRect = new Rectangle((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height);
                        g.Clip = new Region(r);
                        g.DrawImageUnscaled(indicatorValue.Bitmap, srcRect);
                        // Restoring the previous clip keeps drawing after this gadget from being
                        // limited to its rectangle.
                        g.Clip = oldClip;
                    }
                }
                else
                {
                    // An empty bitmap path means the state is shown as its text.
                    if (indicatorValue.BitmapPath == "")
                    {
                        DrawTextField(indicatorValue.Text, g, Geometry.BoundsF, indicatorValue.VisualAttributes);
                    }
                    else
                    {
                        // A path that is set but whose bitmap is not loaded shows only the file
                        // name, white on black in a 12-point monospace font.
                        DrawTextField(Path.GetFileName(indicatorValue.BitmapPath), Brushes.White,
                            ContentAlignment.MiddleCenter, g, new Font(FontFamily.GenericMonospace, 12), Brushes.Black, Geometry.BoundsF);    
                    }
                }
            }
        }


        public override void SaveToXML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("AlarmIndicator");

            // Written in the order LoadFromXML reads: base data, then the variable, then
            // StatesDescription with one element per state.
            base.SaveToXML(xmlWriter);

            AttachedValue.SaveToXML(xmlWriter);

            xmlWriter.WriteStartElement("StatesDescription");
            foreach (AlarmIndicatorValue indicatorValue in AlarmIndicatorValues)
            {
                indicatorValue.SaveToXML(xmlWriter);
            }
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        public override void  Resize(double scaleX, double scaleY)
        {
            base.Resize(scaleX, scaleY);
            foreach (AlarmIndicatorValue digitalIndicatorValue in m_alarmIndicatorValues)
            {
                // Fonts scale by the mean of both factors; for example, scaleX 2 and scaleY 1 give
                // 1.5.
                digitalIndicatorValue.ResizeFont((scaleX + scaleY)/2);
            }
        }

        public override GadgetBase VirtualClone()
        {
            // Deep copy: the variable and each state are cloned, and the states are reparented to
            // the clone, so editing the copy leaves this gadget's states untouched.
            AlarmIndicatorGadget clone = new AlarmIndicatorGadget(base.VirtualClone());
            clone.m_attachedValue = m_attachedValue.VirtualClone();
            foreach (AlarmIndicatorValue digitalIndicatorValue in m_alarmIndicatorValues)
            {
                AlarmIndicatorValue digitalIndicatorValue2 = digitalIndicatorValue.VirtualClone(clone) as AlarmIndicatorValue;
                digitalIndicatorValue2.ParrentGadget = clone;
                clone.m_alarmIndicatorValues.Add(digitalIndicatorValue2);
            }
            return clone;
        }

        public IEnumerator<AlarmIndicatorValue> GetEnumerator()
        {
            return m_alarmIndicatorValues.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_alarmIndicatorValues.GetEnumerator() as System.Collections.IEnumerator;
        }

        public object[] GetValueList()
        {
            // Returns a snapshot array in list order; later changes to the list are not reflected
            // in it.
            object[] result = new object[m_alarmIndicatorValues.Count];
            for (int i = 0; i < m_alarmIndicatorValues.Count; i++)
            {
                result[i] = m_alarmIndicatorValues[i];
            }

            return result;
        }

        public TouchEditImage[] GetImagesList()
        {
            List<TouchEditImage> resultArray = new List<TouchEditImage>();
            foreach (AlarmIndicatorValue value in AlarmIndicatorValues)
            {
                // States without a bitmap are skipped, so the array can be shorter than the state
                // list, or empty.
                if (value.Bitmap != null)
                {
                    resultArray.Add(new TouchEditImage(value.Bitmap, value.BitmapPath));    
                }
            }

            return resultArray.ToArray();
        }

        public bool GetStretch()
        {
            // True only when every state stretches; an empty list gives true.
            foreach (AlarmIndicatorValue digitalIndicatorValue in AlarmIndicatorValues)
            {
                if (!digitalIndicatorValue.Stretch)
                {
                    return false;
                }
            }
            return true;
        }

        public void SetStretch(bool stretch)
        {
            foreach (AlarmIndicatorValue digitalIndicatorValue in AlarmIndicatorValues)
            {
                digitalIndicatorValue.Stretch = stretch;
            }
        }

        [Browsable(false)]
        public List<AttachedVariable> AttachedVariables
        {
            get
            {
                // A new one-element list is built on every read, so adding to it binds no further
                // variables.
                return new List<AttachedVariable> { AttachedValue };
            }
        }

        [Browsable(false)]
        public List<VisualAttributes> VisualAttributesList
        {
            get
            {
                // One entry per state, in list order.
                List<VisualAttributes> result = new List<VisualAttributes>();
                foreach (AlarmIndicatorValue indicatorValue in m_alarmIndicatorValues)
                {
                    result.Add(indicatorValue.VisualAttributes);
                }
                return result;
            } 
        }
    }
}
