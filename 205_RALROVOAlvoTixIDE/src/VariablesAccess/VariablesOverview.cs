/*
 * A Windows Forms user control that shows a VariablesList in a Janus GridEX grid and adds row
 * checking, selection, layout persistence and filtering. Assigning Variables binds the grid to the
 * list's List and then restores the current row and the first visible row. The filter is rebuilt
 * from scratch each time from three global flags (checked rows, FUPLA-visible, manual mode) plus
 * begins-with conditions taken from the filter-row cells. CheckedSelection,
 * SetFuplaAvailableFilter and SetManualModeFilter set those flags and then call the filter handler
 * directly. Grid double-click, selection-change and mouse-up events are passed on through the
 * control's own events, and edits to the OPCVisible column are written back to the Variable and
 * reported through DataEdited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Janus.Windows.GridEX;

namespace RALROVO.AlvoTix.IDE.VariablesAccess
{
    public class VariablesOverview : System.Windows.Forms.UserControl
    {
        #region Public Members

        public delegate void DataEditedDelegate();

        /// <summary>
        /// This is a plain delegate field, not an event, so any holder can replace or invoke it; it
        /// is called only after an OPCVisible cell edit has been written back to its Variable.
        /// </summary>
        public DataEditedDelegate DataEdited;

        private Janus.Windows.GridEX.GridEX dgVariables;
        /// <summary>
        /// These three flags are read only by dgVariables_ApplyingFilter, which turns each one that
        /// is set into an equality condition on top of the filter-row text conditions.
        /// </summary>
        private bool m_global_checked_condition = false;
        private bool m_global_fupla_visible_condition = false;
        private bool m_global_manual_visible_condition = false;

        #endregion

        #region Private Members

        /// <summary>
        /// When true, VariableSelectorView has hidden the selector, update time, quality and OPC
        /// columns.
        /// </summary>
        private bool m_selector_dialog_view_type = false;
        private VariablesList m_variables_list = null;
        private System.ComponentModel.Container components = null;

        #endregion

        #region Events

        public event EventHandler GridDoubleClick;

        public event EventHandler GridSelectionChanged;

        #endregion

        #region Constructors
        public VariablesOverview()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            // This must run after InitializeComponent, because it looks up columns that only exist
            // once the design-time layout has been loaded there.
            FillValueLists();
            m_global_checked_condition = false;
            m_global_fupla_visible_condition = false;
            m_global_manual_visible_condition = false;
            m_variables_list = null;
            m_selector_dialog_view_type = false;
		}

		#endregion

        #region Public Properties

        [Browsable(false)]
		internal Janus.Windows.GridEX.GridEX GridEX
		{
			get 
			{ 
				return dgVariables; 
			}
		}

        [Browsable(false)]
        public Janus.Windows.GridEX.GridEXRow[] CheckedRows
        {
            get
            {
                return dgVariables.GetCheckedRows();
            }
        }

        [Browsable(false)]
        public GridEXSelectedItemCollection SelectedItems
        {
            get
            {
                return dgVariables.SelectedItems;
            }
        }

        [Browsable(false)]
		public VariablesList Variables
		{
			get { return m_variables_list; }
			set 
			{ 
				// Setting null is allowed: Refill then unbinds the grid and leaves it empty.
				m_variables_list = value;
				Refill();
			}
		}

        [Browsable(false)]
		public int GridRow
		{
			get 
			{ 
				return dgVariables.Row; 
			}
			set 
			{ 
				// An out-of-range row makes the grid throw; the exception is swallowed, so the
				// assignment is silently ignored.
				try
				{
					dgVariables.Row = value;
				}
				catch {}
			}
		}

        [Browsable(false)]
		public bool VariableSelectorView
		{
			get { return m_selector_dialog_view_type; }
			set 
			{ 
				m_selector_dialog_view_type = value; 

				// In selector view four columns are hidden. Otherwise the loop shows every column
				// except the last two positions; with 12 columns, indexes 0 to 9 are shown and 10
				// and 11 keep their state.
				if(m_selector_dialog_view_type == true)
				{
					dgVariables.RootTable.Columns["Selector"].Visible = false;
                    dgVariables.RootTable.Columns["UpdateTime"].Visible = false;
					dgVariables.RootTable.Columns["Quality"].Visible = false;
                    dgVariables.RootTable.Columns["OPCVisible"].Visible = false;

				}
				else
				{
					for(int i=0; i<dgVariables.RootTable.Columns.Count-2;i++)
					{
						dgVariables.RootTable.Columns[i].Visible=true;
					}
				}

                // These two helper columns only hold values for the global filters, so they stay
                // hidden in both views.
                dgVariables.RootTable.Columns["CheckedSelection"].Visible = false;
                dgVariables.RootTable.Columns["FUPLAVisibleSelection"].Visible = false;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string GridLayout
		{
			get 
			{
				// Returns the layout as an XML string, which SetGridLayout can load back.
				return dgVariables.GetLayout().GetXmlString();
			}
		}

		public void SetGridLayout(string layout_string, bool clear_filters)
		{
			try
			{
				// Any failure in parsing or loading is swallowed by the catch below, so a bad
				// string leaves the grid as far as loading got.
				GridEXLayout layout = GridEXLayout.FromXMLString(layout_string);
				dgVariables.LoadLayout(layout);

                if(clear_filters)
				{
					dgVariables.RootTable.FilterCondition = null;
				}
				else if(dgVariables.RootTable.FilterCondition != null)
				{
					dgVariables.Row = -2;

					// When a filter is kept, each top-level condition's Value1 is copied as text
					// into the filter-row cell of the column with the same DataMember, so the
					// visible filter row matches the restored filter.
					if(dgVariables.RootTable.FilterCondition.FilterCondition != null && dgVariables.RootTable.FilterCondition.FilterCondition.Conditions != null)
					{
						GridEXFilterConditionCollection condition_collection = dgVariables.RootTable.FilterCondition.FilterCondition.Conditions;

						for(int i=0; i<condition_collection.Count; i++)
						{
							GridEXFilterCondition condition = condition_collection[i];

							if(condition != null)
							{
								GridEXCell filter_cell = dgVariables.FilterRow.Cells[condition.Column.DataMember];

								if(filter_cell != null)
								{
									//Values are always string
									string str_to_apply = condition.Value1.ToString();
									filter_cell.Text = str_to_apply;
									filter_cell.Value = str_to_apply;
								}
							}
						}
					}

					// Commits the filter-row cell values that were just written.
					dgVariables.UpdateData();
				}
			}
			catch{}
		}

		/// <summary>
		/// Backing event for the OnGridMouseUp accessor.
		/// </summary>
		private event MouseEventHandler GridMouseUp;

		#endregion

		#region Protected Methods

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Component Designer generated code
		private void InitializeComponent()
		{
            Janus.Windows.GridEX.GridEXLayout dgVariables_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VariablesOverview));
            this.dgVariables = new Janus.Windows.GridEX.GridEX();
            ((System.ComponentModel.ISupportInitialize)(this.dgVariables)).BeginInit();
            this.SuspendLayout();
            // 
            // dgVariables
            // 
            this.dgVariables.AllowCardSizing = false;
            this.dgVariables.ColumnAutoResize = true;
            dgVariables_DesignTimeLayout.LayoutString = resources.GetString("dgVariables_DesignTimeLayout.LayoutString");
            this.dgVariables.DesignTimeLayout = dgVariables_DesignTimeLayout;
            this.dgVariables.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgVariables.EditorsControlStyle.ButtonAppearance = Janus.Windows.GridEX.ButtonAppearance.Regular;
            this.dgVariables.FilterMode = Janus.Windows.GridEX.FilterMode.Automatic;
            this.dgVariables.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.dgVariables.FrozenColumns = 1;
            this.dgVariables.GroupByBoxVisible = false;
            this.dgVariables.HideSelection = Janus.Windows.GridEX.HideSelection.HighlightInactive;
            this.dgVariables.Location = new System.Drawing.Point(0, 0);
            this.dgVariables.Name = "dgVariables";
            this.dgVariables.ScrollBars = Janus.Windows.GridEX.ScrollBars.Vertical;
            this.dgVariables.Size = new System.Drawing.Size(584, 336);
            this.dgVariables.TabIndex = 0;
            this.dgVariables.VisualStyle = Janus.Windows.GridEX.VisualStyle.Office2003;
            this.dgVariables.CellValueChanged += new Janus.Windows.GridEX.ColumnActionEventHandler(this.dgVariables_CellValueChanged);
            this.dgVariables.MouseUp += new System.Windows.Forms.MouseEventHandler(this.dgVariables_MouseUp);
            this.dgVariables.RowDoubleClick += new Janus.Windows.GridEX.RowActionEventHandler(this.dgVariables_RowDoubleClick);
            this.dgVariables.SelectionChanged += new System.EventHandler(this.dgVariables_SelectionChanged);
            this.dgVariables.ApplyingFilter += new System.ComponentModel.CancelEventHandler(this.dgVariables_ApplyingFilter);
            this.dgVariables.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dgVariables_KeyUp);
            // 
            // VariablesOverview
            // 
            this.Controls.Add(this.dgVariables);
            this.Name = "VariablesOverview";
            this.Size = new System.Drawing.Size(584, 336);
            ((System.ComponentModel.ISupportInitialize)(this.dgVariables)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		#endregion

		#region Private Methods

        private void FillValueLists()
        {
			// The origin list gets every VariableOrigin name except those starting with "Input".
			// ReplaceValues makes the grid show the item text, which here equals the value.
			GridEXColumn variable_origin = dgVariables.RootTable.Columns["VariableOrigin"];
			if (variable_origin != null)
			{
				variable_origin.ValueList.Clear();
				variable_origin.ValueList.ReplaceValues = true;
                foreach (string var in System.Enum.GetNames(typeof(RALROVO.EvaluationEngine.FBD.Variables.VariableOrigin)))
                {
					if (!var.StartsWith("Input"))
						variable_origin.ValueList.Add(new GridEXValueListItem(var, var));
                }
			}			
			
			GridEXColumn quality = dgVariables.RootTable.Columns["Quality"];
			if (quality != null)
			{
				quality.ValueList.Clear();
				quality.ValueList.ReplaceValues = true;
				foreach (string var in Enum.GetNames(typeof(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality)))
				{
					quality.ValueList.Add(new GridEXValueListItem(var, var));
				}
			}

            // The type column gets a fixed list of eight type names instead of names from an enum.
            GridEXColumn variable_type = dgVariables.RootTable.Columns["Type"];
            if (variable_type != null)
            {
                variable_type.ValueList.Clear();
                variable_type.ValueList.ReplaceValues = true;
                variable_type.ValueList.Add(new GridEXValueListItem("Double64", "Double64"));
                variable_type.ValueList.Add(new GridEXValueListItem("Boolean", "Boolean"));
                variable_type.ValueList.Add(new GridEXValueListItem("Int64", "Int64"));
                variable_type.ValueList.Add(new GridEXValueListItem("String", "String"));
                variable_type.ValueList.Add(new GridEXValueListItem("DateTime", "DateTime"));
                variable_type.ValueList.Add(new GridEXValueListItem("TPG", "TPG"));
                variable_type.ValueList.Add(new GridEXValueListItem("ByteArray", "ByteArray"));
                variable_type.ValueList.Add(new GridEXValueListItem("AlarmState", "AlarmState"));
            }
        }

		/// <summary>
		/// Saves the current row and scroll position, rebinds, and then restores both. The current
		/// row is clamped to the last row: row 15 with 10 rows left becomes row 9. It is not set
		/// when the grid is empty.
		/// </summary>
		private void Refill()
		{
			int row = dgVariables.Row;
			int first_row = dgVariables.FirstRow;

			if(m_variables_list!=null)
			{
				dgVariables.DataSource = m_variables_list.List;
			}
			else
			{
				dgVariables.DataSource = null;
			}

			dgVariables.Refresh();
			
			if(dgVariables.RowCount > 0)
			{
				dgVariables.Row = Math.Min(row, dgVariables.RowCount-1);
			}
			
			try
			{
				// The old first row may no longer exist after the rebind; the exception is
				// ignored.
				dgVariables.FirstRow = first_row;
			}
			catch {}
		}

		internal void DeselectAllVariables()
		{
			dgVariables.UnCheckAllRecords();
		}

		/// <summary>
		/// Overwrites the check state of every grid row, not just the listed ones, using only the
		/// dictionary keys. !(contains ^ select) is true when both match. With select true, listed
		/// rows are checked and all others unchecked. With select false, listed rows are unchecked
		/// and all others checked.
		/// </summary>
		internal void AddSelection(Dictionary<Guid, Int32> guids, bool select)
		{
			for(int i=0; i<dgVariables.RowCount; i++)
			{
				Variable var = dgVariables.GetRow(i).DataRow as Variable;

				if (var != null)
				{
					GridEXRow row = dgVariables.GetRow(i);
					row.IsChecked = ! (guids.ContainsKey(var.DataStoreItem.EngineVariable.GUID) ^ select);
				}
			}
		}

		#region Grid functions

		#region Filtering

		/// <summary>
		/// Builds a new condition set on every call from the global flags and seven filter-row
		/// columns, then replaces the table filter, or clears it when nothing was added. The
		/// arguments are not read, so the flag setters call this with nulls.
		/// </summary>
		private void dgVariables_ApplyingFilter(object sender, System.ComponentModel.CancelEventArgs e)
		{
			GridEXFilterCondition condition = new GridEXFilterCondition();

            if  (m_global_checked_condition)
            {
                condition.AddCondition(new GridEXFilterCondition(dgVariables.RootTable.Columns["CheckedSelection"], ConditionOperator.Equal, true));
            }

            if (m_global_fupla_visible_condition)
            {
                condition.AddCondition(new GridEXFilterCondition(dgVariables.RootTable.Columns["FUPLAVisibleSelection"], ConditionOperator.Equal, true));
            }

            if (m_global_manual_visible_condition)
            {
                // Manual mode matches rows whose ManualMode value equals "M".
                condition.AddCondition(new GridEXFilterCondition(dgVariables.RootTable.Columns["ManualMode"], ConditionOperator.Equal, "M"));
            }

            // Filter Prefix
            GridEXCell filter_cell = dgVariables.FilterRow.Cells["VariableNamePrefix"];
            SetFilter(condition, filter_cell, dgVariables.RootTable.Columns["VariableNamePrefix"]);

			// Filter Data Name
			filter_cell = dgVariables.FilterRow.Cells["Name"];
            SetFilter(condition, filter_cell, dgVariables.RootTable.Columns["Name"]);

			// Filter Data Unit
			filter_cell = dgVariables.FilterRow.Cells["Unit"];
            SetFilter(condition, filter_cell, dgVariables.RootTable.Columns["Unit"]);
			
			// Filter Data Type
			filter_cell = dgVariables.FilterRow.Cells["Type"];
            SetFilter(condition, filter_cell, dgVariables.RootTable.Columns["Type"]);

			// Filter Data Quality
			filter_cell = dgVariables.FilterRow.Cells["Quality"];
            SetFilter(condition, filter_cell, dgVariables.RootTable.Columns["Quality"]);

            // Filter Data Blocks
            filter_cell = dgVariables.FilterRow.Cells["Blocks"];
            SetFilter(condition, filter_cell, dgVariables.RootTable.Columns["Blocks"]);

            // Filter Variable Origin
            filter_cell = dgVariables.FilterRow.Cells["VariableOrigin"];
            SetFilter(condition, filter_cell, dgVariables.RootTable.Columns["VariableOrigin"]);

            if (condition.Conditions.Count > 0)
            {
                dgVariables.RootTable.FilterCondition = condition;
            }
            else
            {
                dgVariables.RootTable.FilterCondition = null;
            }

            try
            {
                // Scrolls back to the top after filtering; a failure here is ignored.
                dgVariables.FirstRow = 0;
            }
            catch
            {
            }
		}

        /// <summary>
        /// A cell with a value adds a BeginsWith condition: "Pump" matches "Pump1" and "PumpA". Its
        /// Text is set to the value's string so that the display matches. A cell without a value is
        /// blanked and adds nothing, and a null cell is skipped entirely.
        /// </summary>
        private void SetFilter(GridEXFilterCondition condition, GridEXCell filter_cell, GridEXColumn gridEXColumn)
        {
            if ((filter_cell != null) && (filter_cell.Value != null))
            {
                filter_cell.Text = filter_cell.Value.ToString();
                condition.AddCondition(new GridEXFilterCondition(gridEXColumn, ConditionOperator.BeginsWith, filter_cell.Value.ToString()));
            }
            else if (filter_cell != null)
            {
                filter_cell.Text = "";
            }
        }
        #endregion 

		/// <summary>
		/// Redraws the values without rebinding and keeps the scroll position.
		/// </summary>
		internal void RefreshValues()
		{
			int first_row = dgVariables.FirstRow;

			dgVariables.Refresh();
			
			dgVariables.FirstRow = first_row;
		}

        /// <summary>
        /// Requires Variables to have been set: the list reloads itself first and then the grid is
        /// rebound.
        /// </summary>
        internal void RefillValues()
        {
			m_variables_list.Refill();
			Refill();
        }


		#endregion Grid functions

		private void dgVariables_SelectionChanged(object sender, System.EventArgs e)
		{
			if(GridSelectionChanged != null)
			{
				GridSelectionChanged(sender, e);	
			}
		}

		/// <summary>
		/// Replaces the selection with the first row whose Variable holds the same engine variable
		/// object as the item. It does nothing when the list or the item is null or no row matches.
		/// Rows whose DataRow is not a Variable are skipped.
		/// </summary>
		public void GridSelectRow(RALROVO.EvaluationEngine.FBD.Variables.VariableItem variable_item)
		{
			if(m_variables_list != null && variable_item != null)
			{
				GridEXRow[] all_rows = dgVariables.GetRows();

				foreach(GridEXRow one_grid_row in all_rows)
				{
					if (!(one_grid_row.DataRow is Variable))
						continue;
					object var = ((Variable)one_grid_row.DataRow).DataStoreItem.EngineVariable;
					{
						if(ReferenceEquals(var,variable_item.EngineVariable))
						{
							dgVariables.SelectedItems.Clear();
							dgVariables.SelectedItems.Add(one_grid_row.Position);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike GridSelectRow, this moves the current row instead of changing the selection; it
		/// stops at the first row whose engine variable compares equal with ==.
		/// </summary>
		internal void SelectVariable(RALROVO.EvaluationEngine.FBD.Variables.IVariable variable)
		{
			GridEXRow[] all_rows = dgVariables.GetRows();

			for (int i = 0; i < all_rows.Length; i++)
			{
				Variable row = all_rows[i].DataRow as Variable;
				if (row != null)
				{
					if(row.DataStoreItem.EngineVariable == variable)
					{
						dgVariables.Row = all_rows[i].Position;
						return;
					}
				}
			}
		}

		#region Event managment

		/// <summary>
		/// Space moves the current row down by one unless it is on the last record: with 5 records,
		/// row 3 becomes 4 but row 4 stays.
		/// </summary>
		private void dgVariables_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == System.Windows.Forms.Keys.Space && dgVariables.Row >= 0 && dgVariables.Row < dgVariables.RecordCount - 1)
			{
				dgVariables.Row++;
			}
		}

		private void dgVariables_RowDoubleClick(object sender, Janus.Windows.GridEX.RowActionEventArgs e)
		{
			if(GridDoubleClick != null)
			{
				GridDoubleClick(sender, e);
			}
		}

		/// <summary>
		/// Works on the rows' check boxes, not on the selection.
		/// </summary>
		internal void SelectAll(bool select)
		{
			if(select)
			{
				dgVariables.CheckAllRecords();
			}
			else
			{
				dgVariables.UnCheckAllRecords();
			}
		}

		/// <summary>
		/// Resets CheckedSelection on every Variable in the bound list, but only when check is
		/// true; it requires Variables to be set.
		/// </summary>
		private void ClearSelections(bool check)
		{
			foreach (Variable one_var in m_variables_list.List)
			{
				if(one_var != null)
				{
					if(check)
					{
						one_var.CheckedSelection = false;
					}
				}
			}
		}

		/// <summary>
		/// Clears the three flags, the CheckedSelection values and the grid's own filters.
		/// </summary>
		internal void CancelAllFilters()
		{
			m_global_checked_condition = false;
            m_global_fupla_visible_condition = false;
            m_global_manual_visible_condition = false;

			ClearSelections(true);
			dgVariables.RemoveFilters();
		}

		/// <summary>
		/// Takes a snapshot of the rows that are checked (or unchecked) now into the hidden
		/// CheckedSelection column, then turns on the flag and rebuilds the filter. Later check
		/// changes do not affect the filter until this is called again.
		/// </summary>
		internal void CheckedSelection(bool when_checked)
		{
			ClearSelections(true);

			GridEXRow[] checked_rows;

			if(when_checked)
			{
				checked_rows = dgVariables.GetCheckedRows();
			}
			else
			{
				checked_rows = dgVariables.GetUncheckedRows();
			}

			foreach (GridEXRow one_row in checked_rows)
			{
				Variable var = one_row.DataRow as Variable;
			
				if(var != null)
				{
					var.CheckedSelection = true;
				}
			}

			m_global_checked_condition = true;

			dgVariables_ApplyingFilter(null, null);
		}

        public void SetFuplaAvailableFilter(bool set_filter)
        {
            
            if (set_filter)
            {
                m_global_fupla_visible_condition = true;
            }
            else
            {
                m_global_fupla_visible_condition = false;
            }
            // Rebuilding the filter also reapplies the current filter-row text conditions.
            dgVariables_ApplyingFilter(null, null);
        }

        public void SetManualModeFilter(bool set_filter)
        {

            if (set_filter)
            {
                m_global_manual_visible_condition = true;
            }
            else
            {
                m_global_manual_visible_condition = false;
            }
            dgVariables_ApplyingFilter(null, null);
        }

		/// <summary>
		/// Custom accessors that expose the private GridMouseUp event, which dgVariables_MouseUp
		/// raises.
		/// </summary>
		public event MouseEventHandler OnGridMouseUp
		{
			add
			{
                GridMouseUp += value;
			}
			remove
			{
                GridMouseUp -= value;
            }
        }

        private void dgVariables_MouseUp(object sender, MouseEventArgs e)
        {
            if (GridMouseUp != null)
            {
                GridMouseUp(sender, e);
            }
        }

		#endregion Event management

		#endregion

        private void dgVariables_CellValueChanged(object sender, ColumnActionEventArgs e)
        {
            try
            {
                // Only OPCVisible edits are handled. The new cell value of the current row is
                // converted to bool and stored on its Variable. If anything throws, such as a
                // failed conversion, the exception is swallowed and DataEdited is not called.
                if(e.Column.Key == "OPCVisible")
                {
                    Variable var = dgVariables.GetRow().DataRow as Variable;
                    if (var != null)
                    {
                        var.OPCVisible = Convert.ToBoolean(dgVariables.GetValue(e.Column));
                        if (DataEdited != null)
                        {
                            DataEdited();
                        }
                    }
                }
            }
            catch
            {
            }

        }
    }
}
