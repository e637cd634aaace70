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
				DataView view = this.ItemsSource as DataView;
				if (view != null) return view.Table;
                else return null;
			}
		}

		protected override void OnPopupOpened()
		{
			var g = this.GetGridControl();
			var tv = g.View as TableView;
			tv.ShowIndicator = false;

			var tb = this.DataTable;

			g.Columns.Clear();

            if (g.VisibleRowCount > 0)
            {
				
				if(g.GetCellValue(g.GetRowHandleByListIndex(0), "IsDisabled")  is bool)
                {
					g.FilterCriteria = CriteriaOperator.Parse("IsDisabled = False");
					tv.ShowFilterPanelMode = ShowFilterPanelMode.Never;
				}

				if (g.VisibleRowCount < 10)
				{
					g.View.ShowSearchPanelMode = ShowSearchPanelMode.Never;
				}
			}
			else
			{
				g.View.ShowSearchPanelMode = ShowSearchPanelMode.Never;
			}



            if (tb != null)
			{
                if (tb.Columns.Contains("Code"))
                {
					g.Columns.Add(new GridColumn { Header = "Code", FieldName = "Code", Width= 50 });
					g.View.ShowColumnHeaders = true;
				}
                else
				{
					g.View.ShowColumnHeaders = false;
				}

				g.Columns.Add(new GridColumn { Header = $"Label ({BO.Translation.CURRENT_LANGUAGE})", FieldName = "Name", SortIndex=0, });
			}
			else
			{
				
				g.View.ShowColumnHeaders = false;
				g.Columns.Add(new GridColumn { Header = "Name", FieldName = "Name", SortIndex = 0, });
			}

			if (!g.View.ShowColumnHeaders)
			{
				tv.AutoWidth = true;
				tv.ShowVerticalLines = false;
			}

			
			base.OnPopupOpened();
		}
	}
}
