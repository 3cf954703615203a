/*
 * Keeps one numeric variable and lets the operator raise or lower it by a fixed step, or type a
 * new value, within optional limits. LoadFromXML reads the gadget definition: location, the
 * variable name resolved through the variables service, step, limits, visual attributes, and the
 * visibility, text and image of the plus, minus and INIT buttons. It returns that variable name so
 * the caller knows which value the gadget depends on. OnButtonPressed receives the pressed button
 * type from an AnalogSetUpDownInit control, reads the current value from ValueProvider, computes
 * the new one and writes it back. Refresh can show the current value on that control's INIT
 * button, so AnalogInit must be assigned before Refresh runs with InitButtonShowsValue set.
 */
namespace RALROVO.AlvoTix.Touchscreen
{
	using System;
	using System.Xml;
	using System.Drawing;
	using System.Windows.Forms;

    using RALROVO.JalmeDor.SCADA.Runtime.Shared;
	using DataAccess.RemoteAccess;
    using RALROVO.EvaluationEngine.FBD.Variables;

	public class AnalogSetPlusMinusInitGadget : Gadget
	{
		/// <summary>
		/// Resolved variable name used for every read and write; stays null when no Value element
		/// is read, and LoadFromXML then returns an empty array.
		/// </summary>
		string	m_value_name;
		/// <summary>
		/// Amount added or subtracted per plus or minus press; an unparsable Step element keeps
		/// this default of 1.0.
		/// </summary>
		double	m_step = 1.0;
		/// <summary>
		/// The defaults span the whole double range, so they never change a value; if the limits
		/// are set equal, for example both 0, clamping is skipped entirely.
		/// </summary>
		double	m_min_value = double.MinValue;
		double	m_max_value = double.MaxValue;

		public	bool	PlusButtonVisible = true;

		public	string	PlusButtonImageFile;
		public	bool	PlusButtonStretchImage;
		public	bool	PlusButtonHasImage;
		public	Image	PlusButtonStateImage;

		public	string	PlusButtonText = "+";

		public	bool	MinusButtonVisible = true;
		public	string	MinusButtonImageFile;
		public	bool	MinusButtonStretchImage;
		public	bool	MinusButtonHasImage;
		public	Image	MinusButtonStateImage;

		public	string	MinusButtonText = "-";
		public	bool	InitButtonVisible = true;
		public	string	InitButtonImageFile;
		public	bool	InitButtonStretchImage;
		public	bool	InitButtonHasImage;
		public	Image	InitButtonStateImage;

		public	string	InitButtonText = "INIT";
		public	bool	InitButtonShowsValue = false;
		/// <summary>
		/// Numeric format specifier read from the initButton element; null or empty makes Refresh
		/// use plain "{0}" formatting.
		/// </summary>
		string	m_format_string = null;

		/// <summary>
		/// Control whose btInit button Refresh writes the current value into.
		/// </summary>
		AnalogSetUpDownInit	m_AnalogInit;
		public AnalogSetUpDownInit	AnalogInit
		{
			get {return m_AnalogInit;}
			set {m_AnalogInit = value;}
		}

		public AnalogSetPlusMinusInitGadget( VisualsManipulation value_provider ) : base( value_provider )
		{
		}

		/// <summary>
		/// Reads child elements until the AnalogPlusMinusINIT end tag and returns the single
		/// variable name the gadget depends on, or an empty array when the element is empty or no
		/// name was obtained.
		/// </summary>
		public override string[] LoadFromXML( System.Xml.XmlReader reader, string definiton_file_path )
		{
			if (!reader.IsEmptyElement)
			{
				// Stays empty when the Value element has no cId attribute in that namespace; it is
				// passed with the Name attribute to GetVariableSVC.
				string OPCID = "";
				while ( Auxiliary.ReadAndMoveToContent( reader ) )
				{
					if (reader.NodeType != XmlNodeType.EndElement)
						switch (reader.LocalName)
						{
							case "Location":
								GadgetLocation = ObjectLocation.LoadFromXML( reader );
								break;
							case "Value":
								// If reading cId or the resolution throws, the error is swallowed
								// and m_value_name keeps whatever was assigned before the throw,
								// possibly the raw Name attribute.
								try
								{
									this.m_value_name = RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute( reader, "Name" );
		                            OPCID = RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute( reader, "cId", "http://dev.jalmedor.net/xml/esgid" );                            
									this.m_value_name = ValueProvider.VariablesManipulation.GetVariableSVC( OPCID, m_value_name );
								}
								catch {;}
								break;

							case "Step":
								// A parse failure leaves the step at its previous value; MinValue
								// and MaxValue below behave the same way.
								try {m_step = XmlConvert.ToDouble( RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute( reader, "Value" ) );}
								catch {;}
								break;

							case "MinValue":
								try {m_min_value = XmlConvert.ToDouble( RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute( reader, "Value" ) );}
								catch (Exception e) {;}
								break;

							case "MaxValue":
								try {m_max_value = XmlConvert.ToDouble( RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute( reader, "Value" ) );}
								catch {;}
								break;

							case "VisualAttributes":
								VisualAttributes = ObjectVisualAttributes.LoadFromXML( reader );
								break;

							case "plusButton":
								// Unlike Step, this attribute is parsed outside any try block, so
								// a parse exception here leaves LoadFromXML.
								PlusButtonVisible = XmlConvert.ToBoolean( RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute( reader, "visible" ) );

								// An empty element has no children; reading on would consume the
								// next sibling as if it belonged to this button.
								if (reader.IsEmptyElement)
									break;

								while ( Auxiliary.ReadAndMoveToContent( reader ) )
								{
									if (reader.NodeType != XmlNodeType.EndElement)
										switch (reader.LocalName)
										{
											case "image":
												PlusButtonStretchImage = XmlConvert.ToBoolean( RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute( reader, "stretch" ) );
												string image_file_name1 = reader.ReadString();
												// When CanReachFile reports success, its out value
												// replaces the name read from the element and is the
												// path given to Image.FromFile.
												if (CanReachFile( image_file_name1, definiton_file_path, out image_file_name1 ))
												{
            	                                    PlusButtonImageFile = image_file_name1;
													try
													{
														PlusButtonStateImage = System.Drawing.Image.FromFile( image_file_name1 );
														// HasImage becomes true only after a successful
														// load; a load exception is swallowed and leaves it
														// false by default.
														if (PlusButtonStateImage != null)
															PlusButtonHasImage = true;
													}
													catch {;}
                                                }
												else
												{
													PlusButtonHasImage = false;
												}

												break;

											case "text":
												PlusButtonText = reader.ReadString();
												break;
										}

	
									// Leaving at the button's own end tag hands control back to
									// the outer loop, which then reads the next sibling element.
									if (reader.LocalName == "plusButton" && reader.NodeType == XmlNodeType.EndElement)
										break;
								}
								break;

							case "minusButton":
								MinusButtonVisible = XmlConvert.ToBoolean( RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute( reader, "visible" ) );

								if (reader.IsEmptyElement)
									break;

								while ( Auxiliary.ReadAndMoveToContent( reader ) )
								{
									if (reader.NodeType != XmlNodeType.EndElement)
										switch (reader.LocalName)
										{
											case "image":
												MinusButtonStretchImage = XmlConvert.ToBoolean( RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute( reader, "stretch" ) );
												string image_file_name2 = reader.ReadString();
                                                if (CanReachFile( image_file_name2, definiton_file_path, out image_file_name2 ))
                                                {
													MinusButtonImageFile = image_file_name2;
                                                    try
													{
														MinusButtonStateImage = System.Drawing.Image.FromFile( image_file_name2 );
														if (MinusButtonStateImage != null)
															MinusButtonHasImage = true;
													}
													catch {;}
													break;
                                                }
												else
												{
													MinusButtonHasImage = false;
												}
												break;

											case "text":
												MinusButtonText = reader.ReadString();
												break;
										}

									if (reader.LocalName == "minusButton" && reader.NodeType == XmlNodeType.EndElement)
										break;
								}
								break;

							case "initButton":
								InitButtonVisible = XmlConvert.ToBoolean( RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute( reader, "visible" ) );
								// A failure reading or parsing showsValue keeps the default false,
								// so the INIT button keeps its configured text.
								try {InitButtonShowsValue = XmlConvert.ToBoolean( RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute( reader, "showsValue" ) );}
								catch {;}

								if (!reader.IsEmptyElement)
								{
									while ( Auxiliary.ReadAndMoveToContent( reader ) )
									{
										if (reader.NodeType != XmlNodeType.EndElement)
											switch (reader.LocalName)
											{
												case "image":
													InitButtonStretchImage = XmlConvert.ToBoolean( RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute( reader, "stretch" ) );
													string image_file_name3 = reader.ReadString();
													if (CanReachFile( image_file_name3, definiton_file_path, out image_file_name3 ))
													{
														InitButtonImageFile = image_file_name3;
													
														try
														{
															InitButtonStateImage = System.Drawing.Image.FromFile( image_file_name3 );
															if (InitButtonStateImage != null)
																InitButtonHasImage = true;
														}
														catch {;}
													}
													else
													{
														InitButtonHasImage = false;
													}
													break;

												case "text":
													InitButtonText = reader.ReadString();
													break;

												case "formatString":
													this.m_format_string = reader.ReadString();
													break;
											}


										if (reader.LocalName == "initButton" && reader.NodeType == XmlNodeType.EndElement)
											break;
									}
								}
								break;
						}
			
					// Stop at the gadget's own end tag so elements after it are left for the
					// caller.
					if (reader.LocalName == "AnalogPlusMinusINIT" && reader.NodeType == XmlNodeType.EndElement)
						break;
				}

				if (m_value_name != null)
					return new string[] { m_value_name};
			}

			return new string[ 0 ];
		}

        /// <summary>
        /// Does nothing but show a message when operating is not allowed; otherwise one value is
        /// read, adjusted according to button_type and written back under the same GUID.
        /// </summary>
        internal void OnButtonPressed( AnalogSetUpDownInit sender, ButtonType button_type )
		{
			if (ValueProvider.AllowOperate)
			{
				// If no value image exists for the name, nothing is written.
				VariableImage current_value = ValueProvider.GetValueImage( m_value_name );

				if (current_value != null)
				{
					try
					{
						double value = Convert.ToDouble( current_value.Value );

						switch (button_type)
						{
							case ButtonType.Plus:
							    // Example: value 9.5, step 1, limits 0 to 10 gives 10.5, which
							    // Math.Min brings down to 10.
							    double newValue = value + m_step; 
								if (m_max_value != m_min_value)
									if (newValue > m_max_value || newValue < m_min_value)
										newValue = Math.Max( Math.Min( m_max_value, newValue ), m_min_value );
										
								// The new image is always typed Double and marked
								// NowAndGoodManual, whatever type the variable had before.
								current_value = new VariableImage( current_value.GUID, newValue,
				                                                   VariableType.Double, ValueAttributes.NowAndGoodManual );
								break;
							case ButtonType.Minus:
								double value2 = value - m_step;
								if (m_max_value != m_min_value)
									if (value2 > m_max_value || value2 < m_min_value)
										value2 = Math.Max( Math.Min( m_max_value, value2 ), m_min_value );
										
								current_value = new VariableImage( current_value.GUID, value2,
				                                                   VariableType.Double, ValueAttributes.NowAndGoodManual );
								break;
							case ButtonType.INIT:
								
								// The login form is reused as a numeric entry dialog; the typed
								// text is read back from its Password property.
								using (LoginForm f = new LoginForm())
							    {
									// Owner and TopMost are copied from the main touchscreen form
									// so the dialog stays above it.
									f.Owner = TouchscreenForm.TouchscreenMainForm;
									f.TopMost = TouchscreenForm.TouchscreenMainForm.TopMost;
							        f.Text = ((TouchscreenForm)TouchscreenForm.TouchscreenMainForm).mLocalizationDictionary.GetTranslatedText("EnterValue", "Enter value");
		                            f.loginKeyb.ValueButtonsVisible = true;
		                            f.Text = "Enter value";
		                            f.ShowEditedText = true;
			                        
									// If the dialog is cancelled, current_value still holds the
									// image just read, and the SetValue below writes that same
									// image back.
									if (f.ShowDialog() == DialogResult.OK)
									{
										try
										{
											// XmlConvert uses invariant formatting: "12.5" parses,
											// while "12,5" throws and leads to the error message
											// with no write.
											double newValue2 = XmlConvert.ToDouble(f.Password);
											if (m_max_value != m_min_value)
												if (newValue2 > m_max_value || newValue2 < m_min_value)
													newValue2 = Math.Max( Math.Min( m_max_value, newValue2 ), m_min_value );
													
											current_value = new VariableImage( current_value.GUID, newValue2,
							                                                   VariableType.Double, ValueAttributes.NowAndGoodManual );
										}
										catch
										{
											MessageBox.Show("Entered value is not valid.");
											current_value = null;
										}
									}
                                }                                
								
								break;
							default:
								// Any other button type clears the image so nothing is written.
								current_value = null;
								break;
						}

						if (current_value != null)
							ValueProvider.SetValue( m_value_name, current_value, false );
					}
					catch {;}
				}
			}
			else
			{
				MessageBox.Show( CANNOT_CHANGE_VALUE_STRING, "JalmeDor Touchscreen" );
			}
		}

		/// <summary>
		/// The is_visible argument is not used; the INIT button text is only changed when
		/// InitButtonShowsValue is set.
		/// </summary>
		public override void Refresh( bool is_visible )
		{
			if (this.InitButtonShowsValue)
			{
			    VariableImage current_value = ValueProvider.GetValueImage( m_value_name );
			    if (current_value != null)
			    {
			    	try
			    	{
			    		if (this.m_format_string != null && this.m_format_string != "")
			    		{
				    		// Example: format string "F2" becomes "{0:F2}", so a value of 3.14159
				    		// is shown as "3.14".
				    		string fmt = "{0:" + this.m_format_string.Trim() + "}";
			    			this.m_AnalogInit.btInit.Text = String.Format(fmt, current_value.Value);
						}
						else
						{
							this.m_AnalogInit.btInit.Text = String.Format("{0}", current_value.Value);
						}
								
			    	}
			    	catch (Exception e)
			    	{
			    		// Any exception, including an invalid format string, shows "???" instead
			    		// of a value; a missing value image does the same below.
			    		this.m_AnalogInit.btInit.Text = "???";
			    	}
			    }
			    else 
			    {
    				this.m_AnalogInit.btInit.Text = "???";
			    }


			}
		}
	}
}
