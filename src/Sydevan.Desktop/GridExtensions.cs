/*
 * Extension methods that bind an ExtendedDataTable to a DevExpress GridControl and keep editing
 * rights tied to the focused cell. SetItemsSource rebuilds the grid's columns from the table,
 * attaches combo-box editors, adds row-state formatting, binds a DataView and focuses a requested
 * row through GridControlBehaviors. The accessors read the table, current row, current column and
 * Id back out of that DataView. RefreshCurrentGridCell, run whenever the focused row or column
 * changes, turns editing on the current column on or off using the column's CanEdit for the
 * current row.
 */
using ASMS2.BO.Generic;
using ASMS2.ClientSVC;
using Sydevan.Desktop.Extensions;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Media;

namespace Sydevan.Desktop
{
    public static class GridExtensions
    {
        public static GridControl SetItemsSource(this GridControl grid, ExtendedDataTable table, int? selectedId = null)
        {
            // These columns are removed from the table itself, not just hidden, before the grid
            // columns are built.
            table.RemoveColumns("RowIdentity", "EditId");
            table.DataSet.RefreshReferences();
            

            // The grid's view must be a TableView; any other view type makes this null and the
            // next line throws.
            var view = grid.View as TableView;
            view.ShowGroupPanel = false;
            view.ShowTotalSummary = false;
            
            //highlight names of rows that have a custom name
            var hasCustomName = table.GetColumn("HasCustomName");
            if (hasCustomName != null)
            {
                view.FormatConditions.Add(new FormatCondition
                    {
                        ApplyToRow = false,
                        FieldName = "Name",
                        Expression = hasCustomName.Name + " = True",
                        Format = new Format { Foreground = Brushes.Blue }
                    });
            }


            grid.Columns.Clear();
            grid.AutoGenerateColumns = AutoGenerateColumnsMode.None;

            // Ordering by DataColumn ordinal keeps the table's column order regardless of how
            // VisibleColumns is enumerated.
            foreach (var col in table.VisibleColumns.OrderBy(x => x.Column.Ordinal))
            {
                var newColumn = new GridColumn
                {
                    Header = col.Caption,
                    Name = col.Name,
                    FieldName = col.Name,
                    ReadOnly = col.IsReadOnly
                };

                // Id and HasCustomName columns are still created, so their values stay bound, but
                // they are not shown.
                if (col.Column.ColumnName.ToLower().In("id", "hascustomname"))
                {
                    newColumn.Visible = false;
                }

                if (col.IsForeignKey && col.ReferencedTable.HasNameColumn)
                {
                    newColumn.EditSettings = new ComboBoxEditSettings
                    {
                        ItemsSource = col.CreateReferencedView(),
                        ValueMember = "Id",
                        DisplayMember = "Name"
                    };
                }

                // The match is unanchored and case-insensitive, so any name containing P followed
                // by digits matches. For example, "P17" resolves property 17, and an editor set
                // for a lookup property replaces any foreign-key editor set above.
                var match = Regex.Match(col.Name, @"P(?<value>\d+)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    var prop = ClientServiceManager.GetPropertyById(int.Parse(match.Groups["value"].Value));

                    if (prop.IsLookup)
                    {
                        // Assumes LookupTableId has a value whenever IsLookup is true.
                        var items = Sydevan.Data.Cache.CacheFactory.Get<Sydevan.Asms2.LookupTableItem>().Where(x => x.LookupTableId == prop.LookupTableId.Value);
                        newColumn.EditSettings = new ComboBoxEditSettings { ItemsSource = items, DisplayMember = "Name", ValueMember = "Id" };
                    }

                    newColumn.Header = prop.GetDisplayName();
                }
                grid.Columns.Add(newColumn);
            }



            // Row styles are driven by the row's state flags: dirty rows in bold, new rows in
            // italic on a tinted background, deleted rows struck through.
            view.FormatConditions.Add(new FormatCondition
            {
                ApplyToRow = true,
                Format = new Format { FontWeight = System.Windows.FontWeights.Bold },
                Expression = "XP.Row.IsDirty"
            });

            view.FormatConditions.Add(new FormatCondition
            {
                ApplyToRow = true,
                Format = new Format { FontStyle = System.Windows.FontStyles.Italic, Background = Brushes.AntiqueWhite, Foreground=Brushes.Black },
                Expression = "XP.Row.IsNew"
            });

            view.FormatConditions.Add(new FormatCondition
            {
                ApplyToRow = true,
                Format = new Format { TextDecorations= System.Windows.TextDecorations.Strikethrough, Foreground=Brushes.DarkGray},
                Expression = "XP.Row.IsDeleted"
            });

            // Deleted rows are kept in the view so they stay visible with the strikethrough style
            // instead of disappearing; modified rows show their current values.
            grid.ItemsSource = new DataView(table) { RowStateFilter = 
                DataViewRowState.Unchanged | 
                DataViewRowState.Added | 
                DataViewRowState.Deleted | 
                DataViewRowState.ModifiedCurrent
            };


            // Tag marks that the handlers are already attached, so calling SetItemsSource again on
            // the same grid does not add duplicate handlers.
            if (grid.Tag == null)
            {
                grid.CurrentColumnChanged += (s, e) => RefreshCurrentGridCell(grid);
                grid.CurrentItemChanged += (s, e) => RefreshCurrentGridCell(grid);
                view.ShowingEditor += (s, evt)=>{
                    grid.ClearSorting();
                };
                grid.Tag = true;
                grid.RefreshCurrentGridCell();
            }

            // Setting the attached property runs its change callback, which focuses the row with
            // this Id when it differs from the current row's Id.
            grid.SetValue(GridControlBehaviors.CurrentItemIdProperty, selectedId);

            return grid;
        }

        public static ExtendedDataTable GetDataTable(this GridControl grid)
        {
            if(grid != null && grid.ItemsSource is DataView)
            {
                return (grid.ItemsSource as DataView).Table as ExtendedDataTable;
            }
            return null;
        }

        public static object GetCurrentItemId(this GridControl grid)
        {
            // Returns the focused row's Id cell as an untyped value; GridControlBehaviors stores
            // it as the CurrentItemId.
            return grid.GetFocusedRowCellValue("Id");
        }

        public static ExtendedDataColumn GetCurrentColumn(this GridControl grid)
        {
            if (grid != null && grid.CurrentColumn != null)
            {
                var dataTable = grid.GetDataTable();
                if (dataTable != null)
                {
                    return dataTable.GetColumn(grid.CurrentColumn.FieldName);
                }
            }
            return null;
        }
        public static ExtendedDataRow GetCurrentRow(this GridControl grid)
        {
            if (grid != null && grid.CurrentItem is DataRowView)
            {
                return (grid.CurrentItem as DataRowView).Row as ExtendedDataRow;
            }
            return null;
        }

        private static bool AllNotNull(params object[] values) => values.All(x => x != null);

        public static void RefreshCurrentGridCell(this GridControl grid)
        {

            if (grid != null)
            {
                var currentColumn = grid.GetCurrentColumn();
                var currentrow = grid.GetCurrentRow();

                if (AllNotNull(grid, currentrow, currentColumn))
                {
                
                    // AllowEditing applies to the whole column, so it is recomputed for each newly
                    // focused row and column to reflect CanEdit for that specific cell.
                    grid.CurrentColumn.AllowEditing = currentColumn.CanEdit(currentrow) ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
                }
            }
        }
    }
}
