/*
 * Lets a property grid show and edit a menu item's bound variable as a single value. The type
 * converter turns the value into the variable's name and turns a typed name back into a value. It
 * resolves the name through the connections container of the menu item being edited, and creates
 * the variable when it is not found. The modal editor opens the variable selector dialog,
 * preselects the current variable and returns a new value when the user confirms.
 */
using System;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;
using System.Drawing.Design;

namespace RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu.PropertyGridImplementation
{
	[TypeConverter(typeof(GALDAVELMenuVariableTypeConverter))]
	[Description("Expand to change the rectangle values.")]
	public class GALDAVELMenuVariableAccessor
	{
		/// <summary>
		/// One shared instance, which ConvertFrom returns whenever a typed name cannot be resolved.
		/// </summary>
		static readonly GALDAVELMenuVariableAccessor m_empty = new GALDAVELMenuVariableAccessor();

		private VariableDescriptor m_variable;
		private VariablesConnectionsContainer m_variablesConnectionsContainer;

		private VariableSelectorDialog mVariablesSelectorDialog;
		public VariableSelectorDialog VariablesSelectorDialog
		{
			get { return this.mVariablesSelectorDialog; }
			set
			{
				this.mVariablesSelectorDialog = value;
				// Assigning a dialog also replaces the container with that dialog's own container,
				// so the two stay paired.
				this.m_variablesConnectionsContainer = mVariablesSelectorDialog.VariablesConnectionsContainer;
			}
		}

		[Browsable(false)]
		public static GALDAVELMenuVariableAccessor Empty
		{
			get
			{
				return m_empty;
			}
		}

		[Browsable(false)]
		public VariablesConnectionsContainer VariablesConnections
		{
			get
			{
				return m_variablesConnectionsContainer;
			}
			set
			{
				m_variablesConnectionsContainer = value;
			}
		}

		[Browsable(false)]
		public VariableDescriptor VariableDescriptor
		{
			get
			{
				return this.m_variable;
			}
			set
			{
				this.m_variable = value;
			}
		}

		/// <summary>
		/// Creates a value with no dialog and no container, bound to VariableDescriptor.Empty.
		/// </summary>
		public GALDAVELMenuVariableAccessor()
			: this(null, null, VariableDescriptor.Empty)
		{
		}

		public GALDAVELMenuVariableAccessor(VariableSelectorDialog variablesDialog, VariablesConnectionsContainer connectionsContainer, VariableDescriptor variableDescriptor)
		{
			this.mVariablesSelectorDialog = variablesDialog;
			this.m_variablesConnectionsContainer = connectionsContainer;
			this.m_variable = variableDescriptor;
		}
	}

	class GALDAVELMenuVariableTypeConverter : TypeConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(GALDAVELMenuVariableAccessor))
			{
				return true;
			}
			return base.CanConvertTo(context, destinationType);
		}
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
			{
				return true;
			}
			return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is GALDAVELMenuVariableAccessor)
			{
				GALDAVELMenuVariableAccessor color = (value as GALDAVELMenuVariableAccessor);
				return color.VariableDescriptor.Name;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				string strVariableName = (value as string);
				// The menu item being edited in the grid supplies the container, so conversion
				// depends on the grid's context.
				GALDAVELMenuItemWithVariable gadgetTextWithVariable = (context.Instance as GALDAVELMenuItemWithVariable);
				if (gadgetTextWithVariable != null && gadgetTextWithVariable.Variable != null && strVariableName != null)
				{
					VariablesConnectionsContainer connectionsContainer = gadgetTextWithVariable.Variable.VariablesConnections;
					// If the first connection has no provider or connection string, the name is
					// looked up under this fallback connection.
					string connection = "DefaultConnection";
					if (connectionsContainer != null && connectionsContainer[0] != null && connectionsContainer[0].VariablesProvider != null && connectionsContainer[0].VariablesProvider.ConnectionString != null)
						connection = gadgetTextWithVariable.Variable.VariablesConnections[0].VariablesProvider.ConnectionString;
					if (connectionsContainer != null)
					{
						VariableDescriptor variableDescriptor = connectionsContainer.FindVariable(connection, strVariableName);
						// A lookup that returns anything other than Empty is reused as it is, so
						// the same name maps back to the same variable.
						if (variableDescriptor != VariableDescriptor.Empty)
						{
							return new GALDAVELMenuVariableAccessor(gadgetTextWithVariable.Variable.VariablesSelectorDialog, connectionsContainer, variableDescriptor);
						}
						else
						{
							// An unknown name is not rejected: a variable with that name is
							// created under the chosen connection, and the result points at it.
							variableDescriptor = connectionsContainer.CreateVariable(connection, strVariableName, true);
							return new GALDAVELMenuVariableAccessor(gadgetTextWithVariable.Variable.VariablesSelectorDialog, connectionsContainer, variableDescriptor);
						}
					}
				}
			}
			// Reached for a non-string value, a missing menu item or variable, a null name or a
			// null container.
			return GALDAVELMenuVariableAccessor.Empty;
		}
	}
	public class GALDAVELMenuVariableAccessorUITypeEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (value == null || !(value is GALDAVELMenuVariableAccessor))
			{
				return null;
			}
			GALDAVELMenuVariableAccessor variableAccessor = (value as GALDAVELMenuVariableAccessor);
			if (variableAccessor.VariablesSelectorDialog != null)
			{
				// With no connections yet, the dialog first sets up its default connection so that
				// there is something to choose from.
				if (variableAccessor.VariablesSelectorDialog.VariablesConnectionsContainer.IsEmpty())
				{
					variableAccessor.VariablesSelectorDialog.UpdateDefaultConnection();
				}

				// Preselects the current variable and hides the advanced tools before the dialog
				// opens.
				variableAccessor.VariablesSelectorDialog.SelectVariable(variableAccessor.VariableDescriptor);
				variableAccessor.VariablesSelectorDialog.ShowAdvancedTools = false;
				if (variableAccessor.VariablesSelectorDialog.ShowDialog() == DialogResult.OK)
				{
					// On OK, a new value keeps the same dialog and container but takes the
					// dialog's selected variable. Any other result falls through and returns the
					// original value unchanged.
					GALDAVELMenuVariableAccessor v = new GALDAVELMenuVariableAccessor(variableAccessor.VariablesSelectorDialog, variableAccessor.VariablesConnections, variableAccessor.VariablesSelectorDialog.SelectedVariable);
					return v;
				}
			}
			return variableAccessor;
		}
	}
}
