using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using ASMS2.Common;

namespace ASMS2.BO.Generic
{
    /// <summary>
    /// A one-row table bound to a BindingRow: a change on either side is carried to the other.
    /// It lives in an ExtendedDataSet that also holds the rows it references.
    /// </summary>
    public class ExtendedDataTable : DataTable
    {
        private BindingRow mBoundRow;

        public ExtendedDataTable() : this("", new ExtendedDataSet())
        {
        }

        internal ExtendedDataTable(string tableName, ExtendedDataSet dataSet) : base(tableName)
        {
            dataSet.Tables.Add(this);
            ColumnChanged += NameSource_ColumnChanged;
        }

        public new ExtendedDataSet DataSet => (ExtendedDataSet)base.DataSet;

        internal BindingRow BoundRow => mBoundRow;

        /// <summary>
        /// The expression over a row's values that gives its Name each time another of its values changes;
        /// a row whose HasCustomName is true keeps its name.
        /// </summary>
        public string DefaultNameExpression { get; set; }

        /// <summary>What DoDefaultAction runs for a row of the table.</summary>
        public Action<ExtendedDataRow> DefaultAction { get; set; }

        public void SetBoundRow(BindingRow row)
        {
            if (mBoundRow != null)
            {
                mBoundRow.PropertyChanged -= BoundRow_PropertyChanged;
                ColumnChanged -= Table_ColumnChanged;
            }
            Clear();
            Columns.Clear();
            mBoundRow = row;
            if (row == null)
            {
                return;
            }
            AddColumns(this, row);
            row.AddToTable(this);
            AcceptChanges();
            row.PropertyChanged += BoundRow_PropertyChanged;
            ColumnChanged += Table_ColumnChanged;
        }

        /// <summary>The columns not hidden (ColumnMapping Hidden).</summary>
        public IEnumerable<ExtendedDataColumn> VisibleColumns => Columns.OfType<ExtendedDataColumn>().Where(x => x.ColumnMapping != MappingType.Hidden);

        public bool HasNameColumn => Columns.Contains("Name");

        /// <summary>The column of that name; null when there is none.</summary>
        public ExtendedDataColumn GetColumn(string name)
        {
            return Columns.Contains(name) ? Columns[name] as ExtendedDataColumn : null;
        }

        /// <summary>Removes the columns of those names that the table has.</summary>
        public void RemoveColumns(params string[] names)
        {
            foreach (string name in names.Where(Columns.Contains))
            {
                Columns.Remove(name);
            }
        }

        public bool IsBoundRow(BindingRow row)
        {
            return row != null && ReferenceEquals(row, mBoundRow);
        }

        /// <summary>The columns of the bound row's properties that reference another property set.</summary>
        public IEnumerable<ForeignKeyColumn> GetForeignKeyColumns()
        {
            return (mBoundRow?.Properties ?? new List<Property>())
                .Where(x => x.IsPropertySet && Columns.Contains(x.DBColumnName))
                .Select(x => new ForeignKeyColumn(Columns[x.DBColumnName], DataSet.Tables[x.DBColumnName] as ExtendedDataTable))
                .ToList();
        }

        public ExtendedDataRow GetRow(int id)
        {
            return Rows.Cast<ExtendedDataRow>().FirstOrDefault(x => x.Id == id);
        }

        /// <summary>Adds a column for each property of the row, of the property's type, and for each other value.</summary>
        internal static void AddColumns(DataTable table, BindingRow row)
        {
            var types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            foreach (Property property in row.Properties ?? new List<Property>())
            {
                types[property.DBColumnName] = property.NetType;
            }
            foreach (string key in row.Keys.Where(x => !types.ContainsKey(x)))
            {
                object value = row[key];
                types[key] = value == null || value is DBNull ? typeof(object) : value.GetType();
            }
            foreach (KeyValuePair<string, Type> column in types)
            {
                table.Columns.Add(new ExtendedDataColumn(column.Key, Nullable.GetUnderlyingType(column.Value) ?? column.Value));
            }
        }

        protected override Type GetRowType()
        {
            return typeof(ExtendedDataRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new ExtendedDataRow(builder);
        }

        private void NameSource_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(DefaultNameExpression) || !Columns.Contains("Name") || e.Column.ColumnName == "Name" ||
                (Columns.Contains("HasCustomName") && true.Equals(e.Row["HasCustomName"])))
            {
                return;
            }
            try
            {
                var values = Columns.Cast<DataColumn>().ToDictionary(x => x.ColumnName, x => e.Row.IsNull(x) ? null : e.Row[x]);
                e.Row["Name"] = ExtendedDataSet.Evaluator(DefaultNameExpression, new BindingRow(values)) ?? DBNull.Value;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void Table_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            object value = e.Row[e.Column];
            mBoundRow[e.Column.ColumnName] = value is DBNull ? null : value;
        }

        private void BoundRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Columns.Contains(e.PropertyName))
            {
                return;
            }
            object value = mBoundRow[e.PropertyName] ?? DBNull.Value;
            if (!Equals(Rows[0][e.PropertyName], value))
            {
                Rows[0][e.PropertyName] = value;
            }
        }
    }
}
