/*
 * Wraps a variable descriptor so a gadget property can name a process variable by connection
 * string and variable name, be edited in a property grid and be stored in XML. The grid expands
 * the object through VariableTypeConverter. AttachedVariableUITypeEditor opens the attached
 * VariableSelectorDialog and hands back a new AttachedVariable for the chosen descriptor. Names or
 * connection strings typed into the grid go through TryToChange, which looks the pair up in the
 * dialog's VariablesConnectionsContainer and may create it. SaveToXML writes a Value element with
 * a Name attribute and a namespace-qualified cId attribute, and LoadFromXML reads it back; the
 * GUID is not written, so loaded descriptors carry Guid.Empty.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Globalization;
using System.ComponentModel.Design;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses
{
    /// <summary>
    /// The editor attribute gives the grid row a modal button, and the converter makes the row
    /// expandable into the members not marked Browsable(false): VariableName, ConnectionString and
    /// GUID.
    /// </summary>
    [Editor(typeof(AttachedVariableUITypeEditor), typeof(UITypeEditor))]
    [TypeConverter(typeof(VariableTypeConverter))]
    [Description("Expand to change the rectangle values.")]
    public class AttachedVariable
    {
        /// <summary>
        /// Current descriptor; every name, connection string, GUID and ToString accessor reads
        /// through it, and this class changes the variable only by assigning a different descriptor
        /// here.
        /// </summary>
        VariableDescriptor m_variable;

        /// <summary>
        /// Shared instances handed out for an unset variable; TryToChange checks for them by
        /// reference before it assigns a placeholder descriptor in its empty branch.
        /// </summary>
        private static readonly AttachedVariable m_empty = new AttachedVariable();
        private static readonly AttachedVariable m_empty_unneccessary = new AttachedVariable(false);

        /// <summary>
        /// When this is null, the selector editor and the container lookups in TryToChange and
        /// AttachVariableDescriptor leave the descriptor as it is.
        /// </summary>
        VariableSelectorDialog m_variableSelectorDialog;
        /// <summary>
        /// Carried into clones, editor results and XML-loaded instances, and it chooses which
        /// shared empty instance EmptyVariable returns.
        /// </summary>
        bool m_IsNeccessary;


        #region Properties

        [Browsable(false)]
        public VariableSelectorDialog VariableSelectorDialog
        {
            get
            {
                return m_variableSelectorDialog;
            }
            set
            {
                m_variableSelectorDialog = value;
            }
        }

        [Browsable(false)]
        public VariableDescriptor VariableDescriptor
        {
            get
            {
                return m_variable;
            }
            set
            {
                m_variable = value;
            }
        }        

        [Browsable(false)]
        public static AttachedVariable Empty { get { return m_empty; } }

        /// <summary>
        /// Returns one of the two shared instances instead of a new object; false gives the one
        /// built with AttachedVariable(false).
        /// </summary>
        public static AttachedVariable EmptyVariable(bool isNeccessary) 
        {
            if (isNeccessary)
            {
                return m_empty;
            }
            else
            {
                return m_empty_unneccessary;
            }
        }

        [Browsable(false)]
        public bool IsNeccessary
        {
            get
            {
                return m_IsNeccessary;
            }
            set
            {
                m_IsNeccessary = value;
            }
        }

        /// <summary>
        /// Setting the name keeps the current connection string: with connection "A" and name "x",
        /// assigning "y" calls TryToChange("A", "y"). ConnectionString below does the converse and
        /// keeps the name.
        /// </summary>
        public string VariableName
        {
            get
            {
                return m_variable.Name;
            }
            set
            {
                TryToChange(m_variable.ConnectionString, value);
            }
        }

        public string ConnectionString
        {
            get
            {
                return m_variable.ConnectionString;
            }
            set
            {
                TryToChange(value, m_variable.Name);
            }
        }

        /// <summary>
        /// Read-only, so it changes only when the whole descriptor is replaced.
        /// </summary>
        public Guid GUID
        { get { return m_variable.GUID; } }

        #endregion

        #region Constructors

        /// <summary>
        /// All other constructors chain here; those without a flag pass true, and those without a
        /// descriptor pass VariableDescriptor.Empty.
        /// </summary>
        public AttachedVariable(VariableSelectorDialog variableSelectorDialog, VariableDescriptor vd, bool isNeccessary)
        {
            this.VariableSelectorDialog = variableSelectorDialog;
            this.VariableDescriptor = vd;
            m_IsNeccessary = isNeccessary;
        }

        public AttachedVariable(VariableDescriptor variableDescriptor)
            : this(null, variableDescriptor, true)
        {
        }

        public AttachedVariable(VariableSelectorDialog vsd)
            : this(vsd, VariableDescriptor.Empty, true)
        {
        }

        public AttachedVariable(bool isNeccessary)
            : this(null, VariableDescriptor.Empty, isNeccessary)
        { 
        }

        public AttachedVariable()
            : this(null, VariableDescriptor.Empty, true)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Applies a connection string and name pair typed into the grid. If the descriptor is
        /// still the empty one, the user is told that both parts are needed, and a placeholder with
        /// Guid.Empty and an undefined type is built from the pair, unless this is a shared empty
        /// instance. Otherwise, when a dialog and its container exist, an existing variable is
        /// taken, and a missing one is created only if the user answers Yes. On No, or without a
        /// container, nothing changes.
        /// </summary>
        private void TryToChange(string connectionString, string variableName)
        {
            if (m_variable == VariableDescriptor.Empty)
            {
                MessageBox.Show("You have to specific both connection string and variable name.");
                if (!ReferenceEquals(this, m_empty) && !ReferenceEquals(this, m_empty_unneccessary))
                    m_variable = new VariableDescriptor(connectionString, variableName, Guid.Empty, null, VariableDescriptor.AlvoTixVariableType.Undefined);
            }
            else if (m_variableSelectorDialog != null && m_variableSelectorDialog.VariablesConnectionsContainer != null)
            {
                VariableDescriptor vd1 = m_variableSelectorDialog.VariablesConnectionsContainer.FindVariable(connectionString, variableName);
                if (vd1 != VariableDescriptor.Empty)
                {
                    m_variable = vd1;
                }
                else if (MessageBox.Show("This variable doesn't exists. Do you want to create it?", "JalmeDor HMI Editor", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    m_variable = m_variableSelectorDialog.VariablesConnectionsContainer.CreateVariable(connectionString, variableName, true);
                }
            }
        }

        /// <summary>
        /// Does the same lookup as TryToChange without prompts, and creates a missing variable
        /// every time. Without a dialog or container the call does nothing, so
        /// VariableSelectorDialog has to be set first.
        /// </summary>
        public void AttachVariableDescriptor(string connectionString, string variableName)
        {
            if (m_variableSelectorDialog != null && m_variableSelectorDialog.VariablesConnectionsContainer != null)
            {
                VariableDescriptor vd1 = m_variableSelectorDialog.VariablesConnectionsContainer.FindVariable(connectionString, variableName);
                if (vd1 != VariableDescriptor.Empty)
                {
                    m_variable = vd1;
                }
                else
                {
                    m_variable = m_variableSelectorDialog.VariablesConnectionsContainer.CreateVariable(connectionString, variableName, false);
                }
            }
        }

        /// <summary>
        /// Builds a new wrapper with the same dialog, descriptor and flag, so later assigning
        /// another descriptor to the clone leaves this object's field alone.
        /// </summary>
        public AttachedVariable VirtualClone() 
        {
            AttachedVariable attachedVariable = new AttachedVariable(this.VariableSelectorDialog, this.VariableDescriptor, this.m_IsNeccessary);
            return attachedVariable;
        }
        #endregion

        #region XML Methods

        /// <summary>
        /// Builds a variable from a bare name on the "DefaultConnection" connection. An empty name
        /// returns the shared Empty instance, whose IsNeccessary is true.
        /// </summary>
        public static AttachedVariable LoadFromXMLold(string var_name)
        {
            VariableDescriptor vd;
            
            string cId = string.Empty;

            
            if (cId == string.Empty && var_name != string.Empty)
            {
                vd = new VariableDescriptor("DefaultConnection", var_name, Guid.Empty, null, VariableDescriptor.AlvoTixVariableType.Undefined);
            }
            else if (var_name != string.Empty && cId != string.Empty)
            {
                vd = new VariableDescriptor(cId, var_name, Guid.Empty, null, VariableDescriptor.AlvoTixVariableType.Undefined);
            }
            else
            {
                return AttachedVariable.Empty;
            }

            AttachedVariable av = new AttachedVariable(vd);
            return av;
        }

        public static AttachedVariable LoadFromXML(XmlNode xmlNode)
        {
            return LoadFromXML(xmlNode, true);
        }

        /// <summary>
        /// Reads Name and the namespace-qualified cId, either of which may be absent. Name="Level"
        /// alone gives ("DefaultConnection", "Level"); a name with a cId uses both; an empty name
        /// gives a shared empty instance whatever cId holds. The dialog stays null, so it must be
        /// set before any lookup can happen.
        /// </summary>
        public static AttachedVariable LoadFromXML(XmlNode xmlNode, bool isNeccessary)
        {
            string var_name = string.Empty;
            string cId = string.Empty;
            XmlAttribute xa = null;

            xa = xmlNode.Attributes.GetNamedItem("Name") as XmlAttribute;
            
            if (xa != null)
            {
                var_name = xa.Value;
            }

            // The namespace URI must match the one SaveToXML writes, or the connection falls back
            // to the default.
            xa = xmlNode.Attributes.GetNamedItem("cId", "http://dev.vendor.example/xml/varid") as XmlAttribute;
            if (xa != null)
            {
                cId = xa.Value;
            }
            
            VariableDescriptor vd;

            if (cId == string.Empty && var_name != string.Empty)
            {
                vd = new VariableDescriptor("DefaultConnection", var_name, Guid.Empty, null, VariableDescriptor.AlvoTixVariableType.Undefined);
            }
            else if (var_name != string.Empty && cId != string.Empty)
            {
                vd = new VariableDescriptor(cId, var_name, Guid.Empty, null, VariableDescriptor.AlvoTixVariableType.Undefined);
            }
            else
            {
                return AttachedVariable.EmptyVariable(isNeccessary);
            }

            AttachedVariable av = new AttachedVariable(null, vd, isNeccessary);
            return av;
        }

        /// <summary>
        /// Writes what LoadFromXML reads, so a saved variable reloads with the same connection and
        /// name but with Guid.Empty and an undefined type.
        /// </summary>
        public void SaveToXML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("Value");
            xmlWriter.WriteAttributeString("Name", VariableName);
            xmlWriter.WriteAttributeString("cId", "http://dev.vendor.example/xml/varid", this.ConnectionString);
            xmlWriter.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// The same text the converter shows on the collapsed grid row.
        /// </summary>
        public override string ToString()
        {
            return VariableDescriptor.ToString();
        }
    }

    /// <summary>
    /// Modal editor that opens the variable's own VariableSelectorDialog from the grid button.
    /// </summary>
    public class AttachedVariableUITypeEditor : UITypeEditor
    {
        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (value == null && !(value is AttachedVariable))
            {
                return null;
            }

            AttachedVariable av = value as AttachedVariable;
            if (av.VariableSelectorDialog != null)
            {
                // An empty container gets its default connection filled in before the dialog
                // opens.
                if (av.VariableSelectorDialog.VariablesConnectionsContainer.IsEmpty())
                    av.VariableSelectorDialog.UpdateDefaultConnection();
                // Preselects the current descriptor so the dialog opens on it.
                av.VariableSelectorDialog.SelectVariable(av.VariableDescriptor);
                if (av.VariableSelectorDialog.ShowDialog() == DialogResult.OK)
                {
                    // OK yields a new AttachedVariable for the selection that keeps the dialog and
                    // the IsNeccessary flag, leaving av itself untouched.
                    AttachedVariable att = new AttachedVariable(av.VariableSelectorDialog, av.VariableSelectorDialog.SelectedVariable, av.IsNeccessary);
                    return att;

                }
            }
            // On cancel, or with no dialog attached, the original object comes back and the
            // property keeps its value.
            return av;
        }
    }

    /// <summary>
    /// Expands AttachedVariable into sub-properties through the base class and turns it into the
    /// descriptor's text for the collapsed row.
    /// </summary>
    class VariableTypeConverter : System.ComponentModel.ExpandableObjectConverter
    {
        public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(VariableDescriptor))
            {
                return true;
            }
            // Always call base, otherwise Expandable Properties will not work!
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is AttachedVariable)
            {
                AttachedVariable av = value as AttachedVariable;
                return av.VariableDescriptor.ToString();
            }

            // Always call base, otherwise Expandable Properties will not work!
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
