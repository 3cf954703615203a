/*
 * User control with minus, plus and INIT buttons placed side by side across the gadget's width,
 * showing only the buttons the gadget marks visible, and forwarding each click as OnButtonPressed
 * with a ButtonType. The layout is computed on construction and on every resize: visible buttons
 * take the order minus, plus, init, each gets an equal share of the width, and the last takes
 * whatever remains. The font, color and alignment setters push the value to every child Button.
 */
namespace RALROVO.AlvoTix.Touchscreen
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class AnalogSetUpDownInit : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Backing delegate for OnButtonPressed; the accessors are synchronized on the instance so
		/// concurrent subscribe and unsubscribe calls do not lose handlers.
		/// </summary>
		private OnButtonPressedDelegate mOnButtonPressed;

		public event OnButtonPressedDelegate OnButtonPressed
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				mOnButtonPressed += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				mOnButtonPressed -= value;
			}
		}

        /// <summary>
        /// Supplies the visibility flags and the GadgetLocation rectangle that the layout divides
        /// among the buttons.
        /// </summary>
        private AnalogSetPlusMinusInitGadget mAnalogPlusMinusGadget;

        internal System.Windows.Forms.Button btPlus;
        internal System.Windows.Forms.Button btMinus;
		internal System.Windows.Forms.Button btInit;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Write-only; the font goes to each child button, not to the control itself.
		/// </summary>
		public System.Drawing.Font TextFont
		{
            set
            {
                foreach (Control o in this.Controls)
                {
                    Button b = o as Button;

                    if (b != null)
                    {
                        b.Font = value;
                    }
                }//foreach
            }//set
		}//TextFont

        /// <summary>
        /// Declared without override, this hides Control.ForeColor, so only assignments made
        /// through an AnalogSetUpDownInit reference reach the buttons.
        /// </summary>
        public System.Drawing.Color ForeColor
        {
            set 
            {
                foreach (Control o in this.Controls)
                {
                    Button b = o as Button;

                    if (b != null)
                    {
                        b.ForeColor = value;
                    }
                }//foreach
                
                base.ForeColor = value;
            }//set
        }//ForeColor

        public System.Drawing.Color BackColor
        {
            set 
            {
                foreach (Control o in this.Controls)
                {
                    Button b = o as Button;

                    if (b != null)
                    {
                        b.BackColor = value;
                    }
                }//foreach

                base.BackColor = value;
            }//set
        }//BackColor

        public System.Drawing.ContentAlignment TextAlignment
        {
			set
			{
                foreach (Control o in this.Controls)
                {
                    Button b = o as Button;

                    if (b != null)
                    {
                        b.TextAlign = value;
                    }
                }//foreach
			}//set
        }//TextAlignment

        public AnalogSetUpDownInit(AnalogSetPlusMinusInitGadget analogPlusMinusGadget)
        {
            mAnalogPlusMinusGadget = analogPlusMinusGadget;            
			// The gadget must be assigned before InitializeComponent, because setting Size there
			// raises OnSizeChanged, which lays out the buttons from the gadget.
			InitializeComponent();
			InitializeButtonsSize();
        }//AnalogSetUpDownInit

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btPlus = new System.Windows.Forms.Button();
            this.btMinus = new System.Windows.Forms.Button();
            this.btInit = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btPlus
            // 
            this.btPlus.BackColor = System.Drawing.SystemColors.Control;
            this.btPlus.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btPlus.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(238)));
            this.btPlus.Location = new System.Drawing.Point(48, 0);
            this.btPlus.Name = "btPlus";
            this.btPlus.Size = new System.Drawing.Size(44, 23);
            this.btPlus.TabIndex = 1;
            this.btPlus.Text = "+";
            this.btPlus.Click += new System.EventHandler(this.btPlus_Click);
            // 
            // btMinus
            // 
            this.btMinus.BackColor = System.Drawing.SystemColors.Control;
            this.btMinus.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btMinus.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(238)));
            this.btMinus.Location = new System.Drawing.Point(0, 0);
            this.btMinus.Name = "btMinus";
            this.btMinus.Size = new System.Drawing.Size(44, 23);
            this.btMinus.TabIndex = 2;
            this.btMinus.Text = "-";
            this.btMinus.Click += new System.EventHandler(this.btMinus_Click);
            // 
            // btInit
            // 
            this.btInit.BackColor = System.Drawing.SystemColors.Control;
            this.btInit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btInit.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(238)));
            this.btInit.Location = new System.Drawing.Point(96, 0);
            this.btInit.Name = "btInit";
            this.btInit.Size = new System.Drawing.Size(44, 23);
            this.btInit.TabIndex = 1;
            this.btInit.Text = "INIT";
            this.btInit.Click += new System.EventHandler(this.btInit_Click);
            // 
            // AnalogSetUpDownInit
            // 
            this.Controls.Add(this.btMinus);
            this.Controls.Add(this.btPlus);
            this.Controls.Add(this.btInit);
            this.Name = "AnalogSetUpDownInit";
            this.Size = new System.Drawing.Size(144, 24);
            this.ResumeLayout(false);

        }
        #endregion

        protected override void OnSizeChanged(EventArgs e)
        {      
            // Laying out before the base call means SizeChanged subscribers already see the
            // buttons in place.
            InitializeButtonsSize();    
            base.OnSizeChanged(e);
        }//OnSizeChanged

		/// <summary>
		/// Calculates the visible buttons count according to which buttons are visible for the analog gadget.
		/// </summary>
		/// <returns>Integer - the visible buttons count.</returns>
		private int GetVisibleButtonsCount()
		{
			int visibleButtonsCount = 0;
			if (mAnalogPlusMinusGadget.PlusButtonVisible)
			{
				visibleButtonsCount ++;
			}//if
			if (mAnalogPlusMinusGadget.MinusButtonVisible)
			{
				visibleButtonsCount ++;
			}//if
			if (mAnalogPlusMinusGadget.InitButtonVisible)
			{
				visibleButtonsCount ++;
			}//if
			return visibleButtonsCount;
		}//GetVisibleButtonsCount

		/// <summary>
		/// Calculates the rectangle of the next button
		/// </summary>
		/// <param name="lastButtonX">the x location of the previous button</param>
		/// <param name="buttonIndex">the current button index i.e 1 if it's the first button, 2 if it's the second....</param>
		/// <returns>RectangleF representing the button location</returns>
		private RectangleF GetButtonRectangle(ref int lastButtonX, ref int buttonIndex)
		{
			RectangleF buttonRect = new RectangleF();
			if (GetVisibleButtonsCount() > 0)
			{
				buttonIndex ++;
				buttonRect.X = lastButtonX;
				// Only X and Width are used by InitializeButtonsSize; each button's Top and Height
				// come from this control.
				buttonRect.Y = mAnalogPlusMinusGadget.GadgetLocation.Y;
				if (buttonIndex == GetVisibleButtonsCount())
				{
					//Needed, because of the reduction of the single object area
					//i.e 67/2 = 33.34 ==> Floating point
					//the last button must take all the space that rest 33.34 =>34
					buttonRect.Width = (mAnalogPlusMinusGadget.GadgetLocation.X + mAnalogPlusMinusGadget.GadgetLocation.W) - lastButtonX;
				}//if
				else
				{
					buttonRect.Width = mAnalogPlusMinusGadget.GadgetLocation.W/GetVisibleButtonsCount();
				}//else
				buttonRect.Height = mAnalogPlusMinusGadget.GadgetLocation.H;
				lastButtonX = (int)buttonRect.Right;
			}//if				
			else
			{
				// With no visible buttons the whole gadget rectangle is returned, and neither
				// counter changes.
				buttonRect = new RectangleF(mAnalogPlusMinusGadget.GadgetLocation.X, mAnalogPlusMinusGadget.GadgetLocation.Y, mAnalogPlusMinusGadget.GadgetLocation.W, mAnalogPlusMinusGadget.GadgetLocation.H);
			}//else
			return buttonRect;
		}//GetButtonRectangle

		private void InitializeButtonsSize()
		{
			int lastButtonX = (int)mAnalogPlusMinusGadget.GadgetLocation.X;
			int buttonIndex = 0;
			// The call order fixes the left-to-right order minus, plus, init, whatever the
			// designer locations are; a hidden button gets the full gadget rectangle and is then
			// made invisible.
			RectangleF minusButtonRect = mAnalogPlusMinusGadget.MinusButtonVisible ? 
				GetButtonRectangle(ref lastButtonX, ref buttonIndex) :
				new RectangleF(mAnalogPlusMinusGadget.GadgetLocation.X, mAnalogPlusMinusGadget.GadgetLocation.Y, mAnalogPlusMinusGadget.GadgetLocation.W, mAnalogPlusMinusGadget.GadgetLocation.H);
            RectangleF plusButtonRect = mAnalogPlusMinusGadget.PlusButtonVisible ? 
				GetButtonRectangle(ref lastButtonX, ref buttonIndex) :
				new RectangleF(mAnalogPlusMinusGadget.GadgetLocation.X, mAnalogPlusMinusGadget.GadgetLocation.Y, mAnalogPlusMinusGadget.GadgetLocation.W, mAnalogPlusMinusGadget.GadgetLocation.H);
			RectangleF initButtonRect = mAnalogPlusMinusGadget.InitButtonVisible ? 
				GetButtonRectangle(ref lastButtonX, ref buttonIndex) :
				new RectangleF(mAnalogPlusMinusGadget.GadgetLocation.X, mAnalogPlusMinusGadget.GadgetLocation.Y, mAnalogPlusMinusGadget.GadgetLocation.W, mAnalogPlusMinusGadget.GadgetLocation.H);

            btMinus.Top    = 0;
            btMinus.Height = Height;

			// Subtracting this control's Left turns the gadget coordinate into a position inside
			// the control.
			btMinus.Left   = (int)minusButtonRect.Left - Left;
			btMinus.Width  = (int)(minusButtonRect.Width);
			btMinus.Visible = mAnalogPlusMinusGadget.MinusButtonVisible;

            btPlus.Top    = 0;
            btPlus.Height = Height;
			btPlus.Left   = (int)plusButtonRect.Left - Left;
			btPlus.Width  = (int)(plusButtonRect.Width);
			btPlus.Visible = mAnalogPlusMinusGadget.PlusButtonVisible;

            btInit.Top    = 0;
            btInit.Height = Height;
			btInit.Left   = (int)initButtonRect.Left - Left;
			btInit.Width  = (int)(initButtonRect.Width);
			btInit.Visible = mAnalogPlusMinusGadget.InitButtonVisible;
		}//InitializeButtonsSize
		#region Event Handling
		/// <summary>
		/// Raises OnButtonPressed with this control as sender; nothing happens when there are no
		/// subscribers.
		/// </summary>
		private void LaunchButtonEvent(ButtonType button_type)
		{
			if (mOnButtonPressed != null)
			{
				mOnButtonPressed(this, button_type);
			}
		}

        #region Events Handling
        /// <summary>
        /// Wired to the button's Click event in InitializeComponent, as are the minus and INIT
        /// handlers below.
        /// </summary>
        internal void btPlus_Click(object sender, EventArgs e)
		{
			LaunchButtonEvent(ButtonType.Plus);
		}

        internal void btMinus_Click(object sender, EventArgs e)
		{
			LaunchButtonEvent(ButtonType.Minus);
		}

		internal void btInit_Click(object sender, EventArgs e)
		{
			LaunchButtonEvent(ButtonType.INIT);
		}
        #endregion
		#endregion
	}//class AnalogSetUpDownInit
}//namespace
