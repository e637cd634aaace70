/*
 * Lookup editor for the items of one lookup table, read from the client cache. Its popup can also
 * add a new item typed into the textNewItem box. Setting LookupTableId binds the cached items and
 * keeps them current through the cache's VersionChanged event while the control is loaded. Focus
 * in the new-item box sets the adding flag; while it is set, closing the popup or releasing Escape
 * calls AddNewItem.
 */
using Sydevan.Asms2;
using Sydevan.Data;
using Sydevan.Data.Cache;
using ASMS2.ClientSVC;
using ASMS2.Common;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ASMS2.UI.Controls
{
	public partial class LookupTableItemEdit : LookUpEdit
    {
		/// <summary>
		/// True once the new-item box gets keyboard focus; cleared when focus leaves it for
		/// anything but a LookupTableItemEdit, and after a submit on popup close.
		/// </summary>
		bool adding = false;
		/// <summary>
		/// The new-item box as captured on popup close; AddNewItem falls back to it when Popup is
		/// null.
		/// </summary>
		TextEdit textEdit;

		public LookupTableItemEdit()
		{
			InitializeComponent();
			StyleSettings = new SearchLookUpEditStyleSettings();
		}

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
			if (e.Key == Key.Space)
			{
				this.EditValue = null;
			}
			// Every key is marked handled, so key-down input goes no further; Space additionally
			// clears the value.
			e.Handled = true;
        }
		public int LookupTableId
		{
			get { return m_LookupTableId; }
			set
			{
				m_LookupTableId = value;
				var view = CacheFactory.GetCache<Sydevan.Asms2.LookupTableItem>();
				// Narrows the shared cache to this table, e.g. LookupTableId = 5.
				this.FilterCriteria = DevExpress.Data.Filtering.CriteriaOperator.Parse("LookupTableId = " + value);
					
				view.VersionChanged += view_VersionChanged;
				this.ItemsSource = view.CurrentItems;

				// Unloading detaches the cache handler and loading re-attaches it, removing first
				// so this pair never attaches it twice.
				Unloaded += (object s, RoutedEventArgs e) => { view.VersionChanged -= view_VersionChanged; };
				Loaded += (object s, RoutedEventArgs e) => { view.VersionChanged -= view_VersionChanged; view.VersionChanged += view_VersionChanged; };

			}
		}

		int m_LookupTableId;



		void view_VersionChanged()
		{
			
			// Invoke runs the refresh on the control's dispatcher thread and waits for it, since
			// ItemsSource belongs to the UI.
			Dispatcher.Invoke(RefreshItemsSource);
		}

		private object RefreshItemsSource()
        {
			var result = CacheFactory.GetCache<LookupTableItem>().CurrentItems;
			this.ItemsSource = result;
			return result;
        }

		private void buttonAddNew_Click(object sender, RoutedEventArgs e)
		{
			AddNewItem();
		}

		protected override void OnPopupClosed()
		{
			// The box is captured before the close so AddNewItem can still read it afterwards.
			textEdit = LayoutHelper.FindElement(((PopupBase)this.Popup).PopupContent as FrameworkElement, (FrameworkElement x) => x is TextEdit && x.Name == "textNewItem") as TextEdit;

			// With adding set, the base close is skipped; the flag is reset first and the typed
			// text is submitted instead.
			if (!adding)
			{
				this.GetGridControl().Columns.Clear();
				base.OnPopupClosed();
			}
			else
			{
				adding = false;
				AddNewItem();


			}
		}


		protected override void OnKeyUp(KeyEventArgs e)
		{
			
			if (e.Key == Key.Escape && adding)
			{
		

				AddNewItem();


			}
			base.OnKeyUp(e);
		}

		protected override void OnPopupOpened()
		{
			
			var tbl = Sydevan.Data.Cache.CacheFactory.Get<LookupTable>(this.m_LookupTableId);

			var grid =  (Grid)LayoutHelper.FindElement(((PopupBase)this.Popup).PopupContent as FrameworkElement, (FrameworkElement x) => x is Grid && x.Name == "theGrid");


			string nameHeader = "Label";
            if (tbl.AllowTranslations)
            {
				nameHeader = $"Label ({BO.Translation.CURRENT_LANGUAGE})";
			}

			var gridControl = this.GetGridControl();

			

			// Disabled items are always hidden here, and fewer than 10 visible rows also hides the
			// search panel.
			gridControl.FilterCriteria = CriteriaOperator.Parse("IsDisabled = False");
			gridControl.View.ShowFilterPanelMode = ShowFilterPanelMode.Never;

			if (gridControl.VisibleRowCount < 10)
			{
				gridControl.View.ShowSearchPanelMode = ShowSearchPanelMode.Never;
			}


            gridControl.Columns.Clear();
			if (tbl.HasCode)
			{
				// The Code column is fitted to its content and then fixed, leaving the remaining
				// width to Name under AutoWidth.
				var gc = new GridColumn { Header = "Code", FieldName = "Code" };
				gridControl.Columns.Add(gc);
				(gridControl.View as TableView).BestFitColumn(gc);
				gc.FixedWidth = true;
			}
			gridControl.View.ShowColumnHeaders = tbl.HasCode;
			gridControl.Columns.Add(new GridColumn { Header = nameHeader, FieldName = "Name" });

            

			if (tbl.AllowNewValues)
			{
				// Row 1 of the popup grid holds the new-item entry: 30 pixels shows it, and 0
				// hides it for tables that don't allow new values.
				grid.RowDefinitions[1].Height = new  GridLength(30, GridUnitType.Pixel);
			}
			else
			{

				grid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
			}

            TextEdit textEdit;
			textEdit = LayoutHelper.FindElement(((PopupBase)this.Popup).PopupContent as FrameworkElement, (FrameworkElement x) => x is TextEdit && x.Name == "textNewItem") as TextEdit;

			if (textEdit != null)
            {
				textEdit.Width = textEdit.Width / 2;
				textEdit.EditValue = String.Empty;
			}

			(gridControl.View as TableView).ShowIndicator = false;
			if (!gridControl.View.ShowColumnHeaders)
            {
				(gridControl.View as TableView).ShowVerticalLines = false;
			}
			(gridControl.View as TableView).AutoWidth = true;

			textEdit = LayoutHelper.FindElement(((PopupBase)this.Popup).PopupContent as FrameworkElement, (FrameworkElement x) => x is TextEdit && x.Name == "textNewItem") as TextEdit;
            if (textEdit != null)
            {
				textEdit.GotKeyboardFocus += TextEditGotFocus;
				textEdit.LostKeyboardFocus += TextEditLostFocus;
			}



			
			base.OnPopupOpened();
		}

        private void TextEditLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
			
			// Focus moving to a LookupTableItemEdit keeps the flag, so a close or Escape that
			// follows still submits.
			if (e.NewFocus?.GetType() != typeof(LookupTableItemEdit)) adding = false;
		}

        private void TextEditGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
			
			adding = true;
        }

        private async void AddNewItem()
        {
			
			

			object textValue;
			TextEdit textEdit=null;
			if (this.Popup != null)
			{
				textEdit = LayoutHelper.FindElement(((PopupBase)this.Popup).PopupContent as FrameworkElement, (FrameworkElement x) => x is TextEdit && x.Name == "textNewItem") as TextEdit;
			}
			else 
			{
				textEdit = this.textEdit;
			}
			
			if (textEdit != null && !string.IsNullOrWhiteSpace(textEdit.EditValue as string))
			{




				textValue = textEdit.EditValue;

				// A cached item in the same table whose Name matches by Eq is reused: typing an
				// existing name selects that item's Id and creates nothing.
				var exists = Sydevan.Data.Cache.CacheFactory.Get<Sydevan.Asms2.LookupTableItem>().FirstOrDefault(x => (x.LookupTableId == m_LookupTableId) && x.Name.Eq((string)textValue));
				if (exists == null)
                {
					this.ClosePopup();

					// Create returns the new item's Id. The cached table is then invalidated, and
					// that item is awaited into the cache before EditValue points at it.
					var id = LookupTableItem.Create(m_LookupTableId, (string)textValue);
					ClientServiceManager.InvalidateCachedTable(Sydevan.Data.Dynamic.TypeExtensions.GetTableName(typeof(LookupTableItem)));

					await CacheFactory.GetCache<LookupTableItem>().GetItemAsync(id);

					this.EditValue = id;
				}
                else
                {
					this.EditValue = exists.Id;
					this.ClosePopup();
				}
				
			}

		}



        
    }

}
