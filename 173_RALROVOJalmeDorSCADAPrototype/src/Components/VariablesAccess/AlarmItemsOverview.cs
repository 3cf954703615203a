/*
 * Shows the reaction definitions of one alarm reaction configuration in a Janus grid and reports
 * which rows the user is working with. InitializeReactionConfiguration wraps every
 * ReactionDefinition in a ReactionItemHolder, stores the list and binds it through Refill.
 * Selection changes and check-box edits in the grid pass through LaunchItemsChanged, which raises
 * ItemsChanged with the checked rows, or with the selected rows when none is checked, and then
 * redraws the grid. Callers can also pull rows themselves with GetSelectedRow. The grid shows no
 * data until InitializeReactionConfiguration has run, because m_reaction_list stays null until
 * then.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Janus.Windows.GridEX;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.JalmeDor.SCADA.Prototype;
using RALROVO.JalmeDor.SCADA.Prototype.Dialogs;

namespace RALROVO.JalmeDor.SCADA.Prototype.Components.VariablesAccess
{
    /// <summary>
    /// User control showing the list of alarm reactions
    /// </summary>
    public class AlarmItemsOverview : UserControl
    {
        private Janus.Windows.GridEX.GridEX dgAlarms;
        private IContainer components;

        /// <summary>
        /// Bound to the grid as its data source; null until InitializeReactionConfiguration runs,
        /// and replaced by a new list on each later call to it.
        /// </summary>
        List<ReactionItemHolder> m_reaction_list;

        /// <summary>
        /// Backing delegate for ItemsChanged; it is null while no handler is attached, which
        /// LaunchItemsChanged checks before building any row array.
        /// </summary>
        private ItemsChangedDelegate m_items_changed;



        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            Janus.Windows.GridEX.GridEXLayout dgAlarms_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlarmItemsOverview));
            this.dgAlarms = new Janus.Windows.GridEX.GridEX();
            ((System.ComponentModel.ISupportInitialize)(this.dgAlarms)).BeginInit();
            this.SuspendLayout();
            // 
            // dgAlarms
            // 
            this.dgAlarms.ColumnAutoResize = true;
            dgAlarms_DesignTimeLayout.LayoutString = resources.GetString("dgAlarms_DesignTimeLayout.LayoutString");
            this.dgAlarms.DesignTimeLayout = dgAlarms_DesignTimeLayout;
            this.dgAlarms.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgAlarms.GroupByBoxVisible = false;
            this.dgAlarms.HideSelection = Janus.Windows.GridEX.HideSelection.Highlight;
            this.dgAlarms.Location = new System.Drawing.Point(0, 0);
            this.dgAlarms.Name = "dgAlarms";
            this.dgAlarms.Size = new System.Drawing.Size(674, 433);
            this.dgAlarms.TabIndex = 0;
            this.dgAlarms.VisualStyle = Janus.Windows.GridEX.VisualStyle.Office2003;
            this.dgAlarms.CellValueChanged += new Janus.Windows.GridEX.ColumnActionEventHandler(this.dgAlarms_CellValueChanged);
            this.dgAlarms.SelectionChanged += new System.EventHandler(this.dgAlarms_SelectionChanged);
            // 
            // AlarmItemsOverview
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgAlarms);
            this.Name = "AlarmItemsOverview";
            this.Size = new System.Drawing.Size(674, 433);
            ((System.ComponentModel.ISupportInitialize)(this.dgAlarms)).EndInit();
            this.ResumeLayout(false);
        }



        /// <summary>
        /// Event which is invoked when the state of control is changed (like changed selection in the list, changed value of the item state in the list,...)
        /// </summary>
        public event ItemsChangedDelegate ItemsChanged
        {
            // Synchronized locks on this instance, so concurrent add and remove calls cannot
            // overwrite each other's result while the delegate is combined or removed.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_items_changed = (ItemsChangedDelegate)System.Delegate.Combine(m_items_changed, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_items_changed = (ItemsChangedDelegate)System.Delegate.Remove(m_items_changed, value);
            }
        }

        /// <summary>
        /// Shows or hides the grid column keyed "CurrentState"; this relies on the grid layout
        /// containing a column with that key.
        /// </summary>
        public bool CurrentStateVisible
        {
            get { return dgAlarms.RootTable.Columns["CurrentState"].Visible; }
            set { dgAlarms.RootTable.Columns["CurrentState"].Visible = value; }
        }

        /// <summary>
        /// Creates new instance
        /// </summary>
        public AlarmItemsOverview()
        {
            InitializeComponent();
            
        }

        public void InitializeReactionConfiguration(RALROVO.AlvoTix.AlarmsRepository.Configuration.ReactionConfiguration reaction_configuration)
        {
            // A fresh list each time, so a second call drops the holders of the previous
            // configuration.
            m_reaction_list = new List<ReactionItemHolder>();
 
            foreach (RALROVO.AlvoTix.AlarmsRepository.Configuration.ReactionDefinition reaction_definition in reaction_configuration.Items)
            {
                // Each holder keeps both its own definition and the whole configuration it came
                // from.
                m_reaction_list.Add(new ReactionItemHolder(reaction_definition, reaction_configuration));
            }
            Refill();
        }

        /// <summary>
        /// With all_checked true, returns the holders of every checked row, or null when none is
        /// checked, without falling back to the selection. With false, returns a one-element array
        /// holding only the first selected row, or null when nothing is selected.
        /// </summary>
        public ReactionItemHolder[] GetSelectedRow(bool all_checked)
        {
            if (all_checked)
            {
                GridEXRow[] gexr = dgAlarms.GetCheckedRows();
                if (gexr != null && gexr.Length > 0)
                {
                    ReactionItemHolder[] rih_array = new ReactionItemHolder[gexr.Length];
                    for (int i = 0; i < gexr.Length; i++)
                    {
                        // The as cast yields null for a row whose bound object is not a
                        // ReactionItemHolder, so array entries can be null.
                        rih_array[i] = gexr[i].DataRow as ReactionItemHolder;
                    }
                    return rih_array;
                }
            }
            else
            {
                if (dgAlarms.SelectedItems.Count > 0)
                    return new ReactionItemHolder[] { dgAlarms.SelectedItems[0].GetRow().DataRow as ReactionItemHolder };
            }
            return null;
        }

        private void dgAlarms_SelectionChanged(object sender, EventArgs e)
        {
            LaunchItemsChanged();
        }

        /// <summary>
        /// Launches the ItemsChanged event
        /// </summary>
        private void LaunchItemsChanged()
        {
            // The row arrays are built only when a handler is attached, but the grid is redrawn
            // either way.
            if (m_items_changed != null)
            {
                GridEXRow[] gexr = dgAlarms.GetCheckedRows();
                if (gexr != null && gexr.Length > 0)
                {
                    ReactionItemHolder[] rih_array = new ReactionItemHolder[gexr.Length];
                    for (int i = 0; i < gexr.Length; i++)
                    {
                        rih_array[i] = gexr[i].DataRow as ReactionItemHolder;
                    }
                    m_items_changed(rih_array);
                }
                else if (dgAlarms.SelectedItems.Count > 0)
                {
                    // No row is checked, so every selected row is reported, unlike GetSelectedRow,
                    // which returns only the first.
                    ReactionItemHolder[] rih_array = new ReactionItemHolder[dgAlarms.SelectedItems.Count];
                    for (int i = 0; i < dgAlarms.SelectedItems.Count; i++)
                    {
                        rih_array[i] = dgAlarms.SelectedItems[i].GetRow().DataRow as ReactionItemHolder;
                    }
                    m_items_changed(rih_array);
                }
            }
            // Redraws after the handlers have run, so any change they made to the bound holders is
            // displayed.
            RefreshValues();
        }


        private void dgAlarms_CellValueChanged(object sender, Janus.Windows.GridEX.ColumnActionEventArgs e)
        {         
               //only a change in the check box column is reported
               if (e.Column == dgAlarms.RootTable.Columns[0])              
                   LaunchItemsChanged();                        
        }

        internal void RefreshValues()
        {
            // The top visible row is saved before Refresh and put back after it, which keeps the
            // scroll position unchanged.
            int row = dgAlarms.FirstRow; 
            dgAlarms.Refresh();
            dgAlarms.FirstRow = row;
        }

        /// <summary>
        /// Replaces the shown configuration with a new one; Refill keeps the grid's current row
        /// where it can.
        /// </summary>
        internal void RefillValues(RALROVO.AlvoTix.AlarmsRepository.Configuration.ReactionConfiguration reaction_configuration)
        {
            InitializeReactionConfiguration(reaction_configuration);
            Refill();
        }

        private void Refill()
        {
            // The current row index is remembered and restored, clamped to the new row count: row
            // 7 with only 5 rows left gives Math.Min(7, 4) = 4.
            int row = dgAlarms.Row;

            if (m_reaction_list != null)
            {
                dgAlarms.DataSource = m_reaction_list;
            }
            else
            {
                dgAlarms.DataSource = null;
            }
            dgAlarms.Refresh();

            // Skipped on an empty grid, where RowCount - 1 would be -1.
            if (dgAlarms.RowCount > 0)
                dgAlarms.Row = Math.Min(row, dgAlarms.RowCount - 1);
        }

    }
}
