/*
 * Keeps one TreeBranchHelper per DataGrid in a process-wide singleton and sends last-child
 * detection, draw-state updates and TreeBrancher registration to that grid's helper. Every public
 * method first resolves the helper through GetCreateTreeBranchHelper, which does the lookup under
 * a lock.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;

namespace RALROVO.Controls.Wpf
{
	public class TreeBranchManager {
		#region Private CTOR

		/// <summary>
		/// Private so that instances come only through Current.
		/// </summary>
		private TreeBranchManager() {
			m_Helpers = new Dictionary<WeakReferenceKey<DataGrid>, TreeBranchHelper>();
		}
		
		#endregion

		#region Private Static CTOR

		/// <summary>
		/// Lazy defers building the singleton until Current is first read.
		/// </summary>
		private static Lazy<TreeBranchManager> m_Current = new Lazy<TreeBranchManager>(() => new TreeBranchManager());

		#endregion

		#region Public Properties

		public static TreeBranchManager Current {
			get { return m_Current.Value; }
		}

		#endregion

		#region Other Methods

		public TreeBranchHelper GetCreateTreeBranchHelper(DataGrid dataGrid) {
			if (dataGrid == null)
				return null;

			TreeBranchHelper helper = null;

			lock (helperLocker) {
				var dgKey = new WeakReferenceKey<DataGrid>(dataGrid);
				// The grid is wrapped in a weak key so the map does not hold the grid itself;
				// GetCreate runs the factory when no helper is found.
				helper = m_Helpers.GetCreate(dgKey, () => new TreeBranchHelper());
			}

			return helper;
		}

		public void UpdateLastChildDetection(DataGrid dataGrid, object detectionTarget) {
			if (detectionTarget == null)
				return;

			var helper = GetCreateTreeBranchHelper(dataGrid);
			if (helper != null) {
				// The explicit cast throws InvalidCastException when the default view of
				// detectionTarget is not a ListCollectionView; the view must be set before
				// Register and UpdateLastChilds run.
				helper.Target = (ListCollectionView)CollectionViewSource.GetDefaultView(detectionTarget);
				helper.Register();

				helper.UpdateLastChilds(null);
			}
		}

		public void UpdateDataGridDrawState(DataGrid dataGrid, bool newValue) {
			var helper = GetCreateTreeBranchHelper(dataGrid);
			if (helper != null) {
				helper.UpdateTreeBrancherDrawState(newValue);
			}
		}

		public bool RegisterTreeBrancher(DataGrid ownerDataGrid, TreeBrancher treeBrancher) {
			var helper = GetCreateTreeBranchHelper(ownerDataGrid);

			// A null grid yields no helper, so false is returned without touching the brancher.
			return helper != null && helper.AddTreeBrancher(treeBrancher);
		}

		#endregion

		#region Fields & Properties

		private Dictionary<WeakReferenceKey<DataGrid>, TreeBranchHelper> m_Helpers;

		/// <summary>
		/// Static lock guarding m_Helpers.
		/// </summary>
		private static readonly object helperLocker = new object();

		#endregion
	}
}
