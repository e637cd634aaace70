/*
 * A non-typing lookup editor that binds rows by Name and Id and rebuilds its dropdown grid on each
 * opening. The static constructor registers it with its settings class, so grids can create it
 * from column settings. On opening, disabled rows are filtered out when the first row carries a
 * boolean IsDisabled, short lists lose the search panel, and a Code column appears only for
 * DataView sources that have one.
 */
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace ASMS2.UI.Controls
{
    public class LookUpSearchEdit : LookUpEdit
	{
		public static readonly DependencyProperty IsDefaultEditorProperty;
		static LookUpSearchEdit()
		{
			IsDefaultEditorProperty = DependencyProperty.Register("IsDefaultEditor", typeof(bool), typeof(LookUpSearchEdit));
			LookUpSearchEditSettings.RegisterEditor();
		}

		public bool IsDefaultEditor
		{
			get { return (bool)GetValue(IsDefaultEditorProperty); }
			set { SetValue(IsDefaultEditorProperty, value); }
		}

		public LookUpSearchEdit()
		{
			  
			AllowSpinOnMouseWheel = false;

			AutoPopulateColumns = false;

			AllowNullInput = true;
			IsTextEditable = false;
			ImmediatePopup = true;

			DisplayMember = "Name";
			ValueMember = "Id";
			StyleSettings = new SearchLookUpEditStyleSettings();
			EditValuePostMode = PostMode.Immediate;
		}

		public DataTable DataTable
		{
			get
			{
				// Gives null unless ItemsSource is a DataView; any other source takes the plain
				// Name-column branch in OnPopupOpened.
				DataView view = this.ItemsSource as DataView;
				if (view != null) return view.Table;
                else return null;
			}
		}

		protected override void OnPopupOpened()
		{
			var grid = this.GetGridControl();
			var tv = grid.View as TableView;
			tv.ShowIndicator = false;

			var tb = this.DataTable;

			// This runs on every opening and AutoPopulateColumns is off, so without clearing, each
			// opening would add the columns again.
			grid.Columns.Clear();

            if (grid.VisibleRowCount > 0)
            {
				
				// Only the first row is tested: if its IsDisabled cell holds a bool, the grid is
				// filtered to IsDisabled = False and the filter panel is hidden.
				if(grid.GetCellValue(grid.GetRowHandleByListIndex(0), "IsDisabled")  is bool)
                {
					grid.FilterCriteria = CriteriaOperator.Parse("IsDisabled = False");
					tv.ShowFilterPanelMode = ShowFilterPanelMode.Never;
				}

				// For example, 7 visible rows hide the search panel while 10 keep it; an empty
				// grid hides it as well.
				if (grid.VisibleRowCount < 10)
				{
					grid.View.ShowSearchPanelMode = ShowSearchPanelMode.Never;
				}
			}
			else
			{
				grid.View.ShowSearchPanelMode = ShowSearchPanelMode.Never;
			}



            if (tb != null)
			{
                if (tb.Columns.Contains("Code"))
                {
					grid.Columns.Add(new GridColumn { Header = "Code", FieldName = "Code", Width= 50 });
					grid.View.ShowColumnHeaders = true;
				}
                else
				{
					grid.View.ShowColumnHeaders = false;
				}

				grid.Columns.Add(new GridColumn { Header = $"Label ({BO.Translation.CURRENT_LANGUAGE})", FieldName = "Name", SortIndex=0, });
			}
			else
			{
				
				grid.View.ShowColumnHeaders = false;
				grid.Columns.Add(new GridColumn { Header = "Name", FieldName = "Name", SortIndex = 0, });
			}

			// Without headers the single Name column fills the width, and vertical lines are
			// dropped.
			if (!grid.View.ShowColumnHeaders)
			{
				tv.AutoWidth = true;
				tv.ShowVerticalLines = false;
			}

			
			base.OnPopupOpened();
		}
	}
}
