// Stand-in for DevExpress (DevExpress.Xpf.Grid): a grid on WPF's own DataGrid, whose rows are known by their index
// in the grid's view (the row handle); its columns, bound to a field, shown with a combo box when their edit settings
// say so (with the editor registered for their settings' type while edited), with a filter box under the header (the
// auto filter row) and a layout of order, width, visibility and sort saved as XML; columns generated only for browsable
// fields that no column shows; its filter criteria; its table view with the items of the grid's menu, its commands and
// row editing; and the edit settings (a button editor's raising its click), format conditions and summary items that
// grid and view hold.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid.LookUp")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors.Settings")]

namespace DevExpress.Xpf.Grid
{
    public enum AutoGenerateColumnsMode
    {
        None,
        AddNew
    }

    public enum MultiSelectMode
    {
        None,
        Row,
        MultipleRow
    }

    public enum WaitIndicatorType
    {
        None,
        Default
    }

    public enum ShowFilterPanelMode
    {
        Default,
        ShowAlways,
        Never
    }

    public enum ShowSearchPanelMode
    {
        Default,
        Always,
        Never
    }

    public class CurrentItemChangedEventArgs : RoutedEventArgs
    {
        public new GridControl Source { get; set; }
    }

    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);

    public class SelectedItemChangedEventArgs : CurrentItemChangedEventArgs
    {
        public object OldItem { get; set; }

        public object NewItem { get; set; }
    }

    public class AutoGeneratingColumnEventArgs : EventArgs
    {
        public AutoGeneratingColumnEventArgs(GridColumn column)
        {
            Column = column;
        }

        public GridColumn Column { get; }
    }

    public class CurrentColumnChangedEventArgs : EventArgs
    {
    }

    public class GridMenuEventArgs : EventArgs
    {
        public GridMenuEventArgs(GridMenuInfo menuInfo)
        {
            MenuInfo = menuInfo;
        }

        public GridMenuInfo MenuInfo { get; }
    }

    /// <summary>The column whose header or cell the grid's menu was opened on; null when it was opened elsewhere.</summary>
    public class GridMenuInfo
    {
        internal GridMenuInfo(ColumnBase column)
        {
            Column = column;
        }

        public ColumnBase Column { get; }
    }

    public class GridColumnDataEventArgs : EventArgs
    {
        private readonly object mRow;

        public GridColumnDataEventArgs(GridColumn column, object row)
        {
            Column = column;
            mRow = row;
        }

        public GridColumn Column { get; }

        public bool IsGetData => true;

        public object Value { get; set; }

        public object GetListSourceFieldValue(string fieldName)
        {
            return GridControl.GetRowValue(mRow, fieldName);
        }
    }

    public partial class GridControl : DataGrid
    {
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            nameof(View), typeof(TableView), typeof(GridControl),
            new PropertyMetadata((d, e) => ((TableView)e.NewValue)?.Attach((GridControl)d)));

        private static readonly DataGridLengthConverter mLengthConverter = new DataGridLengthConverter();
        private readonly ContextMenu mMenu = new ContextMenu();
        private AutoGenerateColumnsMode mAutoGenerateColumns = AutoGenerateColumnsMode.AddNew;
        private MultiSelectMode mSelectionMode;
        private IEnumerable mColumnsSource;
        private CriteriaOperator mFilterCriteria;
        private Predicate<object> mRowFilter;

        public GridControl()
        {
            Columns = new GridColumnCollection(base.Columns);
            base.Columns.CollectionChanged += (sender, e) =>
            {
                foreach (GridColumn column in Columns)
                {
                    column.Owner = this;
                }
                foreach (GridColumn column in e.NewItems?.OfType<GridColumn>().Where(x => x.SortIndex >= 0).OrderBy(x => x.SortIndex) ?? Enumerable.Empty<GridColumn>())
                {
                    column.SortDirection = ListSortDirection.Ascending;
                    Items.SortDescriptions.Add(new SortDescription(column.SortMemberPath, ListSortDirection.Ascending));
                }
            };
            ContextMenu = mMenu;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
            LoadingRow += (sender, e) => e.Row.Visibility = Passes(e.Row.Item) ? Visibility.Visible : Visibility.Collapsed;
        }

        public new event RoutedEventHandler AutoGeneratedColumns;

        /// <summary>Raised with a grid column of the field for each column the grid makes; the grid shows that column.</summary>
        public new event EventHandler<AutoGeneratingColumnEventArgs> AutoGeneratingColumn;

        public event EventHandler<CurrentItemChangedEventArgs> CurrentItemChanged;

        public event SelectedItemChangedEventHandler SelectedItemChanged;

        public event EventHandler<CurrentColumnChangedEventArgs> CurrentColumnChanged;

        /// <summary>Raised when the rows shown change with the filter or the filter row.</summary>
        public event RoutedEventHandler FilterChanged;

        public event EventHandler<GridColumnDataEventArgs> CustomUnboundColumnData;

        public TableView View
        {
            get => (TableView)GetValue(ViewProperty);
            set => SetValue(ViewProperty, value);
        }

        public new GridColumnCollection Columns { get; }

        /// <summary>Replaces the columns with the given ones.</summary>
        public IEnumerable ColumnsSource
        {
            get => mColumnsSource;
            set
            {
                mColumnsSource = value;
                base.Columns.Clear();
                foreach (GridColumn column in value ?? Enumerable.Empty<GridColumn>())
                {
                    base.Columns.Add(column);
                }
            }
        }

        public new AutoGenerateColumnsMode AutoGenerateColumns
        {
            get => mAutoGenerateColumns;
            set
            {
                mAutoGenerateColumns = value;
                base.AutoGenerateColumns = value != AutoGenerateColumnsMode.None;
            }
        }

        public new MultiSelectMode SelectionMode
        {
            get => mSelectionMode;
            set
            {
                mSelectionMode = value;
                base.SelectionMode = value == MultiSelectMode.None ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended;
            }
        }

        /// <summary>The column of the current cell; while the grid has rows and no cell is current, its first visible column.</summary>
        public new GridColumn CurrentColumn
        {
            get => base.CurrentColumn as GridColumn ?? (HasItems ? Columns.Where(x => x.Visible).OrderBy(x => x.VisibleIndex).FirstOrDefault() : null);
            set => base.CurrentColumn = value;
        }

        public bool AutoExpandAllGroups { get; set; }

        /// <summary>Shows the wait cursor over the grid while its rows load.</summary>
        public bool ShowLoadingPanel
        {
            get => Cursor == Cursors.Wait;
            set => Cursor = value ? Cursors.Wait : null;
        }

        public bool ShowBorder
        {
            get => BorderThickness != new Thickness(0);
            set => BorderThickness = new Thickness(value ? 1 : 0);
        }

        public GridSummaryItemCollection TotalSummary { get; } = new GridSummaryItemCollection();

        /// <summary>Shows only the rows for which it is true; "XP.Row.{property}" reads a property of the data row behind a grid row.</summary>
        public CriteriaOperator FilterCriteria
        {
            get => mFilterCriteria;
            set
            {
                mFilterCriteria = value;
                ApplyAutoFilter();
            }
        }

        /// <summary>The number of rows shown.</summary>
        public int VisibleRowCount => ShownRows().Count();

        /// <summary>The handle of the row of the item at that index of the items source; -1 when it is not shown.</summary>
        public int GetRowHandleByListIndex(int listIndex)
        {
            object item = ItemsSource?.Cast<object>().ElementAtOrDefault(listIndex);
            return item == null ? -1 : Items.IndexOf(item);
        }

        public object GetFocusedRow()
        {
            return CurrentItem;
        }

        /// <summary>The value of the current row in the current column.</summary>
        public object CurrentCellValue => CurrentColumn == null ? null : GetRowValue(CurrentItem, CurrentColumn.FieldName);

        public GridDataController DataController => new GridDataController(this);

        /// <summary>The row of the handle; null when there is none.</summary>
        public object GetRow(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < Items.Count ? Items[rowHandle] : null;
        }

        public object GetFocusedRowCellValue(string fieldName)
        {
            return GetRowValue(CurrentItem, fieldName);
        }

        public object GetCellValue(int rowHandle, string fieldName)
        {
            return rowHandle >= 0 && rowHandle < Items.Count ? GetRowValue(Items[rowHandle], fieldName) : null;
        }

        /// <summary>The grid shows no group rows.</summary>
        public bool IsGroupRowHandle(int rowHandle)
        {
            return false;
        }

        /// <summary>The handle of the shown row at that index; -1 when there is none.</summary>
        public int GetRowHandleByVisibleIndex(int visibleIndex)
        {
            object row = ShownRows().ElementAtOrDefault(visibleIndex);
            return row == null ? -1 : Items.IndexOf(row);
        }

        /// <summary>The index of the row among the shown rows; -1 when it is not shown.</summary>
        public int GetRowVisibleIndexByHandle(int rowHandle)
        {
            return ShownRows().ToList().IndexOf(GetRow(rowHandle));
        }

        /// <summary>The selected rows; setting it selects those rows only.</summary>
        public new IList SelectedItems
        {
            get => base.SelectedItems;
            set
            {
                UnselectAll();
                foreach (object row in value)
                {
                    base.SelectedItems.Add(row);
                }
            }
        }

        public int[] GetSelectedRowHandles()
        {
            return SelectedItems.Cast<object>().Select(Items.IndexOf).ToArray();
        }

        /// <summary>The handle of the first row whose field holds the value; -1 when none does.</summary>
        public int FindRowByValue(string fieldName, object value)
        {
            for (int handle = 0; handle < Items.Count; handle++)
            {
                if (Equals(GetRowValue(Items[handle], fieldName), value))
                {
                    return handle;
                }
            }
            return -1;
        }

        public void ClearSorting()
        {
            Items.SortDescriptions.Clear();
            foreach (DataGridColumn column in base.Columns)
            {
                column.SortDirection = null;
            }
        }

        /// <summary>
        /// Writes the columns' order, width, visibility and sort, by column name (a grid column's Name, else its sort
        /// member), and whether the view shows its filter row and search panel.
        /// </summary>
        public void SaveLayoutToStream(Stream stream)
        {
            new XElement("Layout",
                new XAttribute("ShowAutoFilterRow", View?.ShowAutoFilterRow ?? false),
                new XAttribute("ShowSearchPanel", View?.IsSearchPanelShown ?? false),
                base.Columns.Select(c => new XElement("Column",
                    new XAttribute("Name", LayoutName(c)),
                    new XAttribute("VisibleIndex", c.DisplayIndex),
                    new XAttribute("Width", mLengthConverter.ConvertToInvariantString(c.Width)),
                    new XAttribute("Visible", c.Visibility == Visibility.Visible),
                    new XAttribute("Sort", c.SortDirection?.ToString() ?? "")))).Save(stream);
        }

        /// <summary>Gives the columns saved by name their saved state; other columns keep theirs.</summary>
        public void RestoreLayoutFromStream(Stream stream)
        {
            XElement layout = XElement.Load(stream);
            if (View != null)
            {
                View.ShowAutoFilterRow = (bool?)layout.Attribute("ShowAutoFilterRow") ?? false;
                View.IsSearchPanelShown = (bool?)layout.Attribute("ShowSearchPanel") ?? false;
            }
            ClearSorting();
            foreach (XElement saved in layout.Elements("Column").OrderBy(x => (int)x.Attribute("VisibleIndex")))
            {
                DataGridColumn column = base.Columns.FirstOrDefault(c => LayoutName(c) == (string)saved.Attribute("Name"));
                if (column == null)
                {
                    continue;
                }
                column.DisplayIndex = Math.Min((int)saved.Attribute("VisibleIndex"), base.Columns.Count - 1);
                column.Width = (DataGridLength)mLengthConverter.ConvertFromInvariantString((string)saved.Attribute("Width"));
                column.Visibility = (bool)saved.Attribute("Visible") ? Visibility.Visible : Visibility.Collapsed;
                if (Enum.TryParse((string)saved.Attribute("Sort"), out ListSortDirection sort))
                {
                    column.SortDirection = sort;
                    Items.SortDescriptions.Add(new SortDescription(column.SortMemberPath, sort));
                }
            }
        }

        /// <summary>The value of a field of a data row, a dictionary row or an object; null when it has none.</summary>
        internal static object GetRowValue(object row, string fieldName)
        {
            switch (row)
            {
                case null:
                    return null;
                case DataRowView view:
                    return GetDataRowValue(view.Row, fieldName);
                case IDictionary<string, object> values:
                    return values.TryGetValue(fieldName, out object value) ? value : null;
                default:
                    return TypeDescriptor.GetProperties(row).Find(fieldName, true)?.GetValue(row);
            }
        }

        /// <summary>The value of a field of the data row; a deleted row's original value; null when it has none.</summary>
        private static object GetDataRowValue(DataRow row, string fieldName)
        {
            DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default;
            DataColumn column = row.Table.Columns[fieldName];
            return column != null && row.HasVersion(version) && !row.IsNull(column, version) ? row[column, version] : null;
        }

        /// <summary>
        /// Shows the rows that meet the filter criteria and whose text in each column with a filter value starts with it, while the
        /// view shows its filter row. A view that cannot filter (a data view's) keeps its rows and collapses those left out.
        /// </summary>
        internal void ApplyAutoFilter()
        {
            List<GridColumn> filtered = View?.ShowAutoFilterRow == true
                ? Columns.Where(x => !string.IsNullOrEmpty(x.AutoFilterValue)).ToList()
                : new List<GridColumn>();
            CommitEdit(DataGridEditingUnit.Row, true);
            CriteriaOperator criteria = mFilterCriteria;
            Predicate<object> filter = filtered.Count == 0 && criteria is null ? null : row =>
                (criteria is null || true.Equals(criteria.Evaluate(path => GetPathValue(row, path)))) &&
                filtered.All(x => x.GetDisplayText(row).StartsWith(x.AutoFilterValue, StringComparison.CurrentCultureIgnoreCase));
            if (Items.CanFilter)
            {
                Items.Filter = filter;
            }
            else if (mRowFilter != null || filter != null)
            {
                mRowFilter = filter;
                Items.Refresh();
            }
            FilterChanged?.Invoke(this, new RoutedEventArgs());
        }

        private static object GetPathValue(object row, string path)
        {
            const string dataRow = "XP.Row.";
            if (!path.StartsWith(dataRow, StringComparison.Ordinal))
            {
                return GetRowValue(row, path);
            }
            object source = row is DataRowView view ? view.Row : row;
            return source?.GetType().GetProperty(path.Substring(dataRow.Length))?.GetValue(source);
        }

        private IEnumerable<object> ShownRows()
        {
            return Items.Cast<object>().Where(x => x != CollectionView.NewItemPlaceholder && Passes(x));
        }

        private bool Passes(object row)
        {
            return mRowFilter == null || row == CollectionView.NewItemPlaceholder || mRowFilter(row);
        }

        internal void RaiseCustomUnboundColumnData(GridColumnDataEventArgs e)
        {
            CustomUnboundColumnData?.Invoke(this, e);
        }

        /// <summary>A row that leaves the items stops being the current one.</summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (CurrentItem != null && !Items.Contains(CurrentItem))
            {
                CurrentItem = null;
            }
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ApplyAutoFilter();
        }

        /// <summary>Generates a column only for a browsable field that no column shows yet; the AutoGeneratingColumn handlers may replace it.</summary>
        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            base.OnAutoGeneratingColumn(e);
            e.Cancel |= Columns.Any(x => x.FieldName == e.PropertyName) || (e.PropertyDescriptor as PropertyDescriptor)?.IsBrowsable == false;
            if (!e.Cancel && AutoGeneratingColumn != null)
            {
                var args = new AutoGeneratingColumnEventArgs(new GridColumn { FieldName = e.PropertyName, Header = e.Column.Header });
                AutoGeneratingColumn(this, args);
                e.Column = args.Column;
            }
        }

        protected override void OnAutoGeneratedColumns(EventArgs e)
        {
            base.OnAutoGeneratedColumns(e);
            AutoGeneratedColumns?.Invoke(this, new RoutedEventArgs());
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == CurrentItemProperty)
            {
                CurrentItemChanged?.Invoke(this, new CurrentItemChangedEventArgs { Source = this });
            }
            else if (e.Property == CurrentColumnProperty)
            {
                CurrentColumnChanged?.Invoke(this, new CurrentColumnChangedEventArgs());
            }
        }

        /// <summary>In single selection the selected row is the current one; tells SelectedItemChanged.</summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (mSelectionMode == MultiSelectMode.None && SelectedItem != null && SelectedItem != CurrentItem)
            {
                CurrentItem = SelectedItem;
            }
            if (e.OriginalSource == this)
            {
                SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs
                {
                    Source = this,
                    OldItem = e.RemovedItems.Cast<object>().FirstOrDefault(),
                    NewItem = SelectedItem
                });
            }
        }

        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            base.OnBeginningEdit(e);
            View?.RaiseShowingEditor();
        }

        /// <summary>Fills the grid's own menu with the view's row cell menu items on a row that has them, else its column menu items; there is no menu when there are none.</summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            if (e.Handled || ContextMenu != mMenu)
            {
                return;
            }
            mMenu.Items.Clear();
            bool onRow = ContainerFromElement(this, e.OriginalSource as DependencyObject) is DataGridRow;
            IList<BarButtonItem> items = onRow && View?.RowCellMenuCustomizations.Count > 0
                ? View.RowCellMenuCustomizations
                : View?.ColumnMenuCustomizations;
            if (items == null || items.Count == 0)
            {
                e.Handled = true;
                return;
            }
            View.RaiseShowGridMenu(ColumnAt(e.OriginalSource as DependencyObject));
            foreach (BarButtonItem item in items)
            {
                var menuItem = new MenuItem { Header = item.Content };
                menuItem.Click += (sender, args) => item.PerformClick();
                mMenu.Items.Add(menuItem);
            }
        }

        /// <summary>The column of the header or cell that holds the element; null when there is none.</summary>
        private static GridColumn ColumnAt(DependencyObject element)
        {
            for (; element is Visual; element = VisualTreeHelper.GetParent(element))
            {
                switch (element)
                {
                    case DataGridColumnHeader header:
                        return header.Column as GridColumn;
                    case DataGridCell cell:
                        return cell.Column as GridColumn;
                }
            }
            return null;
        }

        private static string LayoutName(DataGridColumn column)
        {
            return (column as GridColumn)?.Name ?? column.SortMemberPath ?? "";
        }
    }

    /// <summary>The data of a grid: its selection.</summary>
    public class GridDataController
    {
        internal GridDataController(GridControl grid)
        {
            Selection = new SelectionController(grid);
        }

        public SelectionController Selection { get; }
    }

    public class SelectionController
    {
        private readonly GridControl mGrid;

        internal SelectionController(GridControl grid)
        {
            mGrid = grid;
        }

        /// <summary>The handles of the selected rows.</summary>
        public int[] GetSelectedRows()
        {
            return mGrid.GetSelectedRowHandles();
        }
    }

    /// <summary>The grid's columns that are grid columns; XAML adds to it as to a list.</summary>
    public class GridColumnCollection : IEnumerable<GridColumn>, IList
    {
        private readonly ObservableCollection<DataGridColumn> mColumns;

        internal GridColumnCollection(ObservableCollection<DataGridColumn> columns)
        {
            mColumns = columns;
        }

        public void Add(GridColumn column)
        {
            mColumns.Add(column);
        }

        public void Clear()
        {
            mColumns.Clear();
        }

        public IEnumerator<GridColumn> GetEnumerator()
        {
            return mColumns.OfType<GridColumn>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        bool IList.IsFixedSize => false;

        bool IList.IsReadOnly => false;

        int ICollection.Count => this.Count();

        bool ICollection.IsSynchronized => false;

        object ICollection.SyncRoot => mColumns;

        object IList.this[int index]
        {
            get => this.ElementAt(index);
            set => mColumns[mColumns.IndexOf(this.ElementAt(index))] = (GridColumn)value;
        }

        int IList.Add(object value)
        {
            Add((GridColumn)value);
            return this.Count() - 1;
        }

        bool IList.Contains(object value)
        {
            return this.Contains(value as GridColumn);
        }

        int IList.IndexOf(object value)
        {
            return this.ToList().IndexOf(value as GridColumn);
        }

        void IList.Insert(int index, object value)
        {
            mColumns.Insert(index < this.Count() ? mColumns.IndexOf(this.ElementAt(index)) : mColumns.Count, (GridColumn)value);
        }

        void IList.Remove(object value)
        {
            mColumns.Remove(value as GridColumn);
        }

        void IList.RemoveAt(int index)
        {
            mColumns.Remove(this.ElementAt(index));
        }

        void ICollection.CopyTo(Array array, int index)
        {
            this.ToArray().CopyTo(array, index);
        }
    }

    public abstract class ColumnBase : DataGridBoundColumn
    {
    }

    /// <summary>
    /// A column of a field: a text cell, or a combo box of the edit settings' items; a column with neither field nor
    /// binding is unbound and shows the value that the grid's CustomUnboundColumnData gives.
    /// </summary>
    public class GridColumn : ColumnBase
    {
        public static readonly DependencyProperty AutoFilterValueProperty = DependencyProperty.Register(
            nameof(AutoFilterValue), typeof(string), typeof(GridColumn),
            new PropertyMetadata((d, e) => ((GridColumn)d).Owner?.ApplyAutoFilter()));

        private string mFieldName;
        private bool mReadOnly;
        private DefaultBoolean mAllowEditing = DefaultBoolean.Default;

        public GridColumn()
        {
            HeaderTemplate = CreateHeaderTemplate();
        }

        public string Name { get; set; }

        /// <summary>The column's place among the sorted ones when the grid sorts by it on being added; -1 for none.</summary>
        public int SortIndex { get; set; } = -1;

        /// <summary>A fixed width column cannot be resized.</summary>
        public bool FixedWidth
        {
            get => !CanUserResize;
            set => CanUserResize = !value;
        }

        public int VisibleIndex => DisplayIndex;

        public string FieldName
        {
            get => mFieldName;
            set
            {
                mFieldName = value;
                if (Binding == null)
                {
                    Binding = new Binding(value);
                }
            }
        }

        public bool Visible
        {
            get => Visibility == Visibility.Visible;
            set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool ReadOnly
        {
            get => mReadOnly;
            set
            {
                mReadOnly = value;
                IsReadOnly = mReadOnly || mAllowEditing == DefaultBoolean.False;
            }
        }

        public DefaultBoolean AllowEditing
        {
            get => mAllowEditing;
            set
            {
                mAllowEditing = value;
                IsReadOnly = mReadOnly || mAllowEditing == DefaultBoolean.False;
            }
        }

        public BaseEditSettings EditSettings { get; set; }

        public object HeaderToolTip { get; set; }

        public DefaultBoolean ShowValidationAttributeErrors { get; set; }

        public object Tag { get; set; }

        /// <summary>Shows each cell as this template over the row, instead of the field's text; a click in it makes the row the current one.</summary>
        public DataTemplate CellTemplate { get; set; }

        /// <summary>The text typed in the column's box of the auto filter row.</summary>
        public string AutoFilterValue
        {
            get => (string)GetValue(AutoFilterValueProperty);
            set => SetValue(AutoFilterValueProperty, value);
        }

        internal GridControl Owner { get; set; }

        /// <summary>The text the column shows for a row: for a combo box, the display member of the item of the row's value.</summary>
        internal string GetDisplayText(object row)
        {
            object value = GridControl.GetRowValue(row, FieldName);
            if (EditSettings is ComboBoxEditSettings settings && settings.ItemsSource is IEnumerable items)
            {
                value = items.Cast<object>()
                    .Where(x => Equals(GridControl.GetRowValue(x, settings.ValueMember), value))
                    .Select(x => GridControl.GetRowValue(x, settings.DisplayMember))
                    .FirstOrDefault() ?? value;
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return CreateEditor(dataItem, false);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return CreateEditor(dataItem, true);
        }

        private FrameworkElement CreateEditor(object dataItem, bool editing)
        {
            if (CellTemplate != null)
            {
                var cell = new ContentPresenter { Content = dataItem, ContentTemplate = CellTemplate };
                cell.PreviewMouseLeftButtonDown += (sender, e) => Owner.CurrentItem = dataItem;
                return cell;
            }
            if (editing && EditSettings != null && EditorSettingsProvider.Default.CreateEditor(EditSettings) is BaseEdit edit)
            {
                BindingOperations.SetBinding(edit, BaseEdit.EditValueProperty, Binding);
                return edit;
            }
            if (Binding == null)
            {
                var args = new GridColumnDataEventArgs(this, dataItem);
                Owner?.RaiseCustomUnboundColumnData(args);
                return new TextBlock { Text = Convert.ToString(args.Value, CultureInfo.CurrentCulture) };
            }
            if (EditSettings is ComboBoxEditSettings settings)
            {
                var box = new ComboBox
                {
                    ItemsSource = settings.ItemsSource as IEnumerable,
                    DisplayMemberPath = settings.DisplayMember,
                    SelectedValuePath = settings.ValueMember
                };
                if (!editing)
                {
                    box.SetResourceReference(FrameworkElement.StyleProperty, DataGridComboBoxColumn.TextBlockComboBoxStyleKey);
                }
                BindingOperations.SetBinding(box, Selector.SelectedValueProperty, Binding);
                return box;
            }
            FrameworkElement text = editing ? new TextBox() : new TextBlock();
            BindingOperations.SetBinding(text, editing ? TextBox.TextProperty : TextBlock.TextProperty, Binding);
            return text;
        }

        private DataTemplate CreateHeaderTemplate()
        {
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetBinding(ContentPresenter.ContentProperty, new Binding());
            var filter = new FrameworkElementFactory(typeof(TextBox));
            filter.SetBinding(TextBox.TextProperty, new Binding(nameof(AutoFilterValue))
            {
                Source = this,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            filter.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(GridControl.View) + "." + nameof(TableView.ShowAutoFilterRow))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(GridControl), 1),
                Converter = new BooleanToVisibilityConverter()
            });
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetBinding(FrameworkElement.ToolTipProperty, new Binding(nameof(HeaderToolTip)) { Source = this });
            panel.AppendChild(header);
            panel.AppendChild(filter);
            return new DataTemplate { VisualTree = panel };
        }
    }

    public partial class TableView : FrameworkContentElement
    {
        public static readonly DependencyProperty ShowAutoFilterRowProperty = DependencyProperty.Register(
            nameof(ShowAutoFilterRow), typeof(bool), typeof(TableView),
            new PropertyMetadata((d, e) => ((TableView)d).Grid?.ApplyAutoFilter()));

        private bool mAllowEditing = true;
        private bool mAutoWidth;
        private bool mShowColumnHeaders = true;
        private bool mShowIndicator = true;
        private bool mShowVerticalLines = true;

        public TableView()
        {
            Commands = new TableViewCommands(this);
        }

        public event EventHandler<GridMenuEventArgs> ShowGridMenu;

        public event EventHandler ShowingEditor;

        /// <summary>The items of the grid's menu.</summary>
        public ObservableCollection<BarButtonItem> ColumnMenuCustomizations { get; } = new ObservableCollection<BarButtonItem>();

        /// <summary>The items of the menu of a row's cells.</summary>
        public BarManagerActionCollection RowCellMenuCustomizations { get; } = new BarManagerActionCollection();

        public ObservableCollection<FormatCondition> FormatConditions { get; } = new ObservableCollection<FormatCondition>();

        public bool ShowAutoFilterRow
        {
            get => (bool)GetValue(ShowAutoFilterRowProperty);
            set => SetValue(ShowAutoFilterRowProperty, value);
        }

        public bool AllowEditing
        {
            get => mAllowEditing;
            set
            {
                mAllowEditing = value;
                Apply();
            }
        }

        /// <summary>Whether the columns share the grid's width.</summary>
        public bool AutoWidth
        {
            get => mAutoWidth;
            set
            {
                mAutoWidth = value;
                Apply();
            }
        }

        public bool ShowGroupPanel { get; set; }

        public WaitIndicatorType WaitIndicatorType { get; set; }

        public TableViewCommands Commands { get; }

        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }

        public ShowSearchPanelMode ShowSearchPanelMode { get; set; }

        public bool ShowColumnHeaders
        {
            get => mShowColumnHeaders;
            set
            {
                mShowColumnHeaders = value;
                Apply();
            }
        }

        /// <summary>Whether the rows show their headers.</summary>
        public bool ShowIndicator
        {
            get => mShowIndicator;
            set
            {
                mShowIndicator = value;
                Apply();
            }
        }

        public bool ShowVerticalLines
        {
            get => mShowVerticalLines;
            set
            {
                mShowVerticalLines = value;
                Apply();
            }
        }

        public bool ShowTotalSummary { get; set; }

        public bool ShowSearchPanelFindButton { get; set; }

        public string SearchPanelNullText { get; set; }

        public string SearchString { get; set; }

        /// <summary>The row handle of the grid's current row; -1 for none. Setting it makes that row current and selected.</summary>
        public int FocusedRowHandle
        {
            get => Grid?.CurrentItem == null ? -1 : Grid.Items.IndexOf(Grid.CurrentItem);
            set
            {
                object row = value >= 0 && value < Grid.Items.Count ? Grid.Items[value] : null;
                Grid.CurrentItem = row;
                Grid.SelectedItem = row;
                if (row != null && Grid.IsLoaded)
                {
                    Grid.ScrollIntoView(row);
                }
            }
        }

        internal bool IsSearchPanelShown { get; set; }

        internal GridControl Grid { get; private set; }

        public void ShowSearchPanel(bool focus)
        {
            IsSearchPanelShown = true;
        }

        public void HideSearchPanel()
        {
            IsSearchPanelShown = false;
        }

        /// <summary>Sizes the column to its cells.</summary>
        public void BestFitColumn(GridColumn column)
        {
            column.Width = DataGridLength.SizeToCells;
        }

        internal void Attach(GridControl grid)
        {
            Grid = grid;
            Apply();
        }

        internal void RaiseShowGridMenu(GridColumn column)
        {
            ShowGridMenu?.Invoke(this, new GridMenuEventArgs(new GridMenuInfo(column)));
        }

        internal void RaiseShowingEditor()
        {
            ShowingEditor?.Invoke(this, EventArgs.Empty);
        }

        private void Apply()
        {
            if (Grid != null)
            {
                Grid.IsReadOnly = !mAllowEditing;
                Grid.ColumnWidth = mAutoWidth ? new DataGridLength(1, DataGridLengthUnitType.Star) : DataGridLength.SizeToHeader;
                Grid.HeadersVisibility = (mShowColumnHeaders ? DataGridHeadersVisibility.Column : DataGridHeadersVisibility.None) |
                    (mShowIndicator ? DataGridHeadersVisibility.Row : DataGridHeadersVisibility.None);
                Grid.GridLinesVisibility = mShowVerticalLines ? DataGridGridLinesVisibility.All : DataGridGridLinesVisibility.Horizontal;
            }
        }
    }

    /// <summary>A table view whose rows are known by a key field and hold their parent's key in the parent field.</summary>
    public class TreeListView : TableView
    {
        public string KeyFieldName { get; set; }

        public string ParentFieldName { get; set; }
    }

    /// <summary>The commands of a table view.</summary>
    public class TableViewCommands
    {
        internal TableViewCommands(TableView view)
        {
            DeleteFocusedRow = new DeleteRowCommand(view);
        }

        /// <summary>Removes the grid's current row from its items.</summary>
        public ICommand DeleteFocusedRow { get; }

        private sealed class DeleteRowCommand : ICommand
        {
            private readonly TableView mView;

            public DeleteRowCommand(TableView view)
            {
                mView = view;
            }

            public event EventHandler CanExecuteChanged
            {
                add => CommandManager.RequerySuggested += value;
                remove => CommandManager.RequerySuggested -= value;
            }

            public bool CanExecute(object parameter)
            {
                object row = mView.Grid?.CurrentItem;
                return row != null && row != CollectionView.NewItemPlaceholder && ((IEditableCollectionView)mView.Grid.Items).CanRemove;
            }

            public void Execute(object parameter)
            {
                mView.CommitEditing();
                if (CanExecute(parameter))
                {
                    ((IEditableCollectionView)mView.Grid.Items).Remove(mView.Grid.CurrentItem);
                }
            }
        }
    }

    public class FormatCondition
    {
        public bool ApplyToRow { get; set; }

        public string FieldName { get; set; }

        /// <summary>The criteria of the rows the format applies to.</summary>
        public string Expression { get; set; }

        public Format Format { get; set; }
    }

    public class GridSummaryItem
    {
        public SummaryItemType SummaryType { get; set; }

        public string FieldName { get; set; }
    }

    public class GridSummaryItemCollection : ObservableCollection<GridSummaryItem>
    {
        public void Add(SummaryItemType summaryType, string fieldName)
        {
            Add(new GridSummaryItem { SummaryType = summaryType, FieldName = fieldName });
        }
    }
}

namespace DevExpress.Xpf.Editors.Settings
{
    /// <summary>What an editor made for a grid column takes from the column's settings.</summary>
    public abstract class BaseEditSettings : DependencyObject
    {
        internal void AssignToEdit(IBaseEdit edit)
        {
            AssignToEditCore(edit);
        }

        protected virtual void AssignToEditCore(IBaseEdit edit)
        {
        }

        /// <summary>Runs the setter when the property has a value set on these settings.</summary>
        protected void SetValueFromSettings(DependencyProperty property, Action setter)
        {
            if (ReadLocalValue(property) != DependencyProperty.UnsetValue)
            {
                setter();
            }
        }
    }

    public class ComboBoxEditSettings : BaseEditSettings
    {
        public object ItemsSource { get; set; }

        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        public bool IsTextEditable { get; set; } = true;

        public string DisplayMember { get; set; }

        public string ValueMember { get; set; }
    }

    /// <summary>Settings of a button editor: a click on its button raises DefaultButtonClick.</summary>
    public class ButtonEditSettings : BaseEditSettings
    {
        public event RoutedEventHandler DefaultButtonClick;

        protected override void AssignToEditCore(IBaseEdit edit)
        {
            ((ButtonEdit)edit).DefaultButtonClick += (sender, e) => DefaultButtonClick?.Invoke(sender, e);
        }
    }

    /// <summary>Makes the editor registered for a type of edit settings (a button editor for button edit settings).</summary>
    public class EditorSettingsProvider
    {
        private readonly Dictionary<Type, Func<IBaseEdit>> mEditors = new Dictionary<Type, Func<IBaseEdit>>
        {
            [typeof(ButtonEditSettings)] = () => new ButtonEdit()
        };

        public static EditorSettingsProvider Default { get; } = new EditorSettingsProvider();

        public void RegisterUserEditor(Type editorType, Type editSettingsType, Func<IBaseEdit> createEditor, Func<BaseEditSettings> createEditSettings)
        {
            mEditors[editSettingsType] = createEditor;
        }

        /// <summary>A new editor of the type registered for the settings' type, given the settings; null when none is registered.</summary>
        internal IBaseEdit CreateEditor(BaseEditSettings settings)
        {
            if (!mEditors.TryGetValue(settings.GetType(), out Func<IBaseEdit> create))
            {
                return null;
            }
            IBaseEdit editor = create();
            settings.AssignToEdit(editor);
            return editor;
        }
    }
}

namespace DevExpress.Xpf.Core.ConditionalFormatting
{
    public class Format
    {
        public Brush Foreground { get; set; }

        public Brush Background { get; set; }

        public FontWeight? FontWeight { get; set; }

        public FontStyle? FontStyle { get; set; }

        public TextDecorationCollection TextDecorations { get; set; }
    }
}

namespace DevExpress.Data
{
    public enum SummaryItemType
    {
        Sum
    }
}

namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        True,
        False,
        Default
    }
}
