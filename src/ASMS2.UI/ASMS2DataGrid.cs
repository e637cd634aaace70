/*
 * A DevExpress grid that shows a filtered view of a BindingList and keeps track of the selected
 * row across refreshes. Initialize, or the four-argument constructor, stores the full list as the
 * DataContext together with the filter column, the allowed int values and the id column.
 * RefreshFilter then builds a new list of the rows that pass the filter and sets it as
 * ItemsSource. While filtering, it records in SelectedRowNewReference the row whose id matches the
 * row that was selected before.
 */
using ASMS2.BO;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;

namespace ASMS2.UI
{
    public class ASMS2DataGrid : GridControl
    {
        public ASMS2DataGrid()
        {
        }
        public string BindingListIdName { get; set; }
        public BindingList BindingList { get; set; }

        public string FilterFieldName { get; set; }

        public List<int> ListFieldValues { get; set; }

        public BindingRow SelectedRowNewReference { get; set; }


        public PropertySet Metadata { get; set; }

        public ASMS2DataGrid(BindingList bindingList, string filterFieldName, List<int> listFieldValues, string bindingListIdName) : this()
        {
            Initialize(bindingList, filterFieldName, listFieldValues, bindingListIdName);
        }

        public void Initialize(BindingList bindingList, string filterFieldName, List<int> listFieldValues, string bindingListIdName)
        {
            this.BindingList = bindingList;
            this.DataContext = bindingList;
            this.FilterFieldName = filterFieldName;
            this.ListFieldValues = listFieldValues;
            this.BindingListIdName = bindingListIdName;
        }

        /// <summary>
        /// Requires Initialize to have run first, because BindingList, FilterFieldName,
        /// ListFieldValues and BindingListIdName are all read here. Example: with ListFieldValues
        /// {1,3} and rows whose filter column holds 1, 2 and 3, only the first and third rows are
        /// shown. DataContext keeps the unfiltered list.
        /// </summary>
        public void RefreshFilter()
        {
            var selectedRow = SelectedItem;
            // Ids are compared as strings, so id columns of any type are matched through ToString.
            string SelectedRowId = "";
            // Cleared up front, so it stays null when nothing was selected or when the selected
            // row no longer passes the filter.
            SelectedRowNewReference = null;
            if (selectedRow != null)
            {
                SelectedRowId = (selectedRow as BindingRow)[BindingListIdName].ToString();
            }

            BindingList tmp = new BindingList();
            foreach (BindingRow br in BindingList)
            {
                // Rows that lack the filter column are left out of the view silently. A present
                // but non-int value throws instead.
                if (br.ContainsKey(FilterFieldName))
                {
                    if (!br.CanGetInt(FilterFieldName)) throw new ArgumentException("Cannot read int column " + FilterFieldName);

                    if (ListFieldValues.Contains(br.GetInt(FilterFieldName)))
                    {
                        tmp.Add(br);
                        if (selectedRow != null && br[BindingListIdName].ToString() == SelectedRowId)
                        {
                            SelectedRowNewReference = br;
                        }
                    }
                }
            }

            // Assigning a new list instance replaces the grid's rows. AddNew adds columns for
            // fields the grid does not yet show.
            ItemsSource = tmp;
            AutoGenerateColumns = AutoGenerateColumnsMode.AddNew;
        }
	}
}
