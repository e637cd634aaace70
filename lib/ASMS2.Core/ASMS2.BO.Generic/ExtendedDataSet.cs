using System;
using System.Data;
using System.Linq;

namespace ASMS2.BO.Generic
{
    /// <summary>
    /// The data set of bound tables: beside each bound table, one table per foreign key column
    /// holding the row it references (Id, Name).
    /// </summary>
    public class ExtendedDataSet : DataSet
    {
        /// <summary>
        /// Evaluates a DataColumn expression (e.g. "Quantity * 2", "Code + '-' + Name") over the row's values.
        /// </summary>
        public static object Evaluator(string expression, BindingRow row)
        {
            var table = new DataTable();
            ExtendedDataTable.AddColumns(table, row);
            row.AddToTable(table);
            DataColumn result = table.Columns.Add("=", typeof(object), expression);
            object value = table.Rows[0][result];
            return value is DBNull ? null : value;
        }

        /// <summary>
        /// Gives each bound row the name its type's formula makes, when there is one, and rebuilds the
        /// referenced rows from the bound row's key and "{key}Name" values. A name set on a referenced
        /// row is carried to the bound row's "{key}Name".
        /// </summary>
        public void RefreshReferences(string nameFormula = null)
        {
            foreach (ExtendedDataTable table in Tables.OfType<ExtendedDataTable>().Where(x => x.BoundRow != null).ToList())
            {
                DataRow row = table.Rows[0];
                if (!string.IsNullOrWhiteSpace(nameFormula) && table.Columns.Contains("Name"))
                {
                    row["Name"] = Evaluator(nameFormula, table.BoundRow) ?? DBNull.Value;
                }
                foreach (ForeignKeyColumn fk in table.GetForeignKeyColumns())
                {
                    if (Tables.Contains(fk.Name))
                    {
                        Tables.Remove(fk.Name);
                    }
                    var referenced = new ExtendedDataTable(fk.Name, this);
                    referenced.Columns.Add(new ExtendedDataColumn("Id", typeof(int)));
                    referenced.Columns.Add(new ExtendedDataColumn("Name", typeof(string)));
                    string nameColumn = fk.Name + "Name";
                    if (!row.IsNull(fk.Column))
                    {
                        referenced.Rows.Add(row[fk.Column], table.BoundRow[nameColumn]?.ToString() ?? "");
                    }
                    referenced.AcceptChanges();
                    referenced.ColumnChanged += (sender, e) =>
                    {
                        if (((ExtendedDataColumn)e.Column).IsNameColumn && table.Columns.Contains(nameColumn))
                        {
                            row[nameColumn] = e.Row[e.Column];
                        }
                    };
                }
            }
        }
    }
}
