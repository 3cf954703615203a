/*
 * Shows one flat button for each state of a StatesDescription, laid out in a row or a column, and
 * reports the clicked state to subscribers. SetStates stores the states and rebuilds all buttons,
 * placing each state's StateDescription in the Tag of its button and of any picture box on it.
 * ButtonClick passes that Tag to the OnDigitalButtonPressed handlers, and HighlightButton compares
 * it with a value to mark the active state. The styling setters affect only the buttons that exist
 * when they run, so a later SetStates recreates buttons with each state's own attributes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Touchscreen
{
	public class DigitalSetter : System.Windows.Forms.Panel
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Colours that HighlightButton gives the button whose state value matches; the constructor
        /// sets them to PaleGreen and Black.
        /// </summary>
        public Color HighlightedForeColor;
		public Color HighlightedBackColor;
        /// <summary>
        /// The add and remove accessors below combine handlers into this single multicast delegate
        /// field, which ButtonClick invokes.
        /// </summary>
        private OnDigitalButtonPressedDelegate	m_on_digital_button_pressed;
        private StatesDescription				m_states_description;

        public event OnDigitalButtonPressedDelegate OnDigitalButtonPressed
		{
			add    {m_on_digital_button_pressed = (OnDigitalButtonPressedDelegate)System.Delegate.Combine( m_on_digital_button_pressed, value );}
			remove {m_on_digital_button_pressed = (OnDigitalButtonPressedDelegate)System.Delegate.Remove( m_on_digital_button_pressed, value );}
		}

        public Font TextFont
		{
			set
			{
				foreach (Control c in Controls)
					if (c is Button)
						((Button)c).Font = value;
			}
		}

		/// <summary>
		/// Declared with new, so only an assignment through a DigitalSetter reference reaches the
		/// buttons; one made through a Control or Panel reference sets only the panel's colour.
		/// </summary>
		public new Color ForeColor
		{
			set
			{
				foreach (Control c in Controls)
					if (c is Button)
						((Button)c).ForeColor = value;
                
                base.ForeColor = value;
			}
		}

        public new Color BackColor
		{
			set
			{
				foreach (Control c in Controls)
					if (c is Button)
						((Button)c).BackColor = value;

                base.BackColor = value;
            }
		}

		public ContentAlignment TextAlignment
		{
			set
			{
				foreach (Control c in Controls)
					if (c is Button)
						((Button)c).TextAlign = value;
			}
		}

		public DigitalSetter()
		{
			InitializeComponent();

		    HighlightedBackColor = Color.PaleGreen;
            HighlightedForeColor = Color.Black;
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			//
			// DigitalSetter
			//
			this.Name = "DigitalSetter";
			this.Size = new System.Drawing.Size(224, 40);
		}
		#endregion

		public void SetStates( StatesDescription states, DigitalSetterGadget.DigitalSetterLayout layout )
		{
			m_states_description = states;

			CreateButtons( layout );
		}

		/// <summary>
		/// Removes any earlier buttons and sizes each new one to an equal share of the panel.
		/// </summary>
		private void CreateButtons( DigitalSetterGadget.DigitalSetterLayout layout )
		{
			this.Controls.Clear();

			// Example: width 224 with 3 states gives 74.67, rounded to 75 per button; with no
			// states the division gives infinity, but the loop does not run and the panel stays
			// empty.
			double button_width = (double)Width/(double)m_states_description.States.Length;
			double button_height = (double)Height/(double)m_states_description.States.Length;

			for (int i=0;i<m_states_description.States.Length;i++)
			{
                Button new_button = new Button();

				switch (layout)
				{
					case DigitalSetterGadget.DigitalSetterLayout.Horizontal:
						new_button.Location = new Point((int)(i*button_width), 0);
                        new_button.Size = new Size((int)Math.Round( button_width ), Height);
						// Docking overrides the computed Location, so the order in which buttons
						// are added decides their final placement.
						new_button.Dock = DockStyle.Right;
						break;
					case DigitalSetterGadget.DigitalSetterLayout.Vertical:
                        new_button.Location = new Point(0, (int)(i*button_height));
                        new_button.Size = new Size(Width, (int)Math.Round( button_height ));
						new_button.Dock = DockStyle.Bottom;
						break;
				}

				new_button.Text = m_states_description.States[i].Text;
				new_button.FlatStyle = FlatStyle.Flat;
				new_button.Font = new Font( m_states_description.States[i].VisualAttributes.FontFace, (float)m_states_description.States[i].VisualAttributes.FontSize, m_states_description.States[i].VisualAttributes.FontStyle, m_states_description.States[i].VisualAttributes.FontUnit );
				new_button.TextAlign = m_states_description.States[i].VisualAttributes.TextAlignment;
				new_button.ForeColor = m_states_description.States[i].VisualAttributes.TextColor;
				new_button.BackColor = m_states_description.States[i].VisualAttributes.BackgroundColor;
				new_button.Click += new System.EventHandler( ButtonClick );

				// The picture box fills the button and receives its clicks, so it gets the same
				// handler and the same Tag as the button.
				if (m_states_description.States[i].HasImage)
				{
					PictureBox pb = new PictureBox();
					pb.Image = m_states_description.States[i].StateImage;
					if (m_states_description.States[i].StretchImage)
						pb.SizeMode = PictureBoxSizeMode.StretchImage;
					else
						pb.SizeMode = PictureBoxSizeMode.CenterImage;
					if (m_states_description.States[i].VisualAttributes.Border == BorderStyle.None)
						pb.BorderStyle = BorderStyle.None;
					else
						pb.BorderStyle = BorderStyle.FixedSingle;
                
					new_button.Controls.Add( pb );
					pb.Click+=new EventHandler(ButtonClick);

					pb.Tag = m_states_description.States[i];
					pb.Dock = DockStyle.Fill;                
				}

				new_button.Tag = m_states_description.States[i];
				Controls.Add( new_button );
			}			
		}

		/// <summary>
		/// Only the Tag of the clicked control is used; an exception from a subscriber is swallowed
		/// so one click cannot break the panel.
		/// </summary>
		void ButtonClick( object sender, EventArgs e )
		{
			if (m_on_digital_button_pressed != null)
			{
				try
				{
					if (sender is Button || sender is PictureBox)
						m_on_digital_button_pressed( this, (StateDescription)((Control)sender).Tag );			
				}
				catch {;}
			}
		}

        /// <summary>
        /// Gives the button whose state Value equals p_value the highlight colours and flat style;
        /// every other tagged button gets Standard style and its state's own colours back.
        /// </summary>
        internal void HighlightButton(long p_value)
		{
			foreach (object c in this.Controls)
			{
				Button b = c as Button;
                if (b!=null && b.Tag != null && ((StateDescription)b.Tag).Value == p_value)
                {
                	b.FlatStyle = FlatStyle.Flat;
                    b.BackColor = HighlightedBackColor;
                    b.ForeColor = HighlightedForeColor;
                }
                else if (b.Tag != null)
                {
                	b.FlatStyle = FlatStyle.Standard;
                	b.BackColor = ((StateDescription)b.Tag).VisualAttributes.BackgroundColor;
                    b.ForeColor = ((StateDescription)b.Tag).VisualAttributes.TextColor;
                }
            }
		}
	}
}
