using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;

namespace ASMS2.BO.Generic
{
    /// <summary>
    /// The data set of bound tables: beside each bound table, one table per foreign key column
    /// holding the row it references (Id, Name).
    /// </summary>
    public class ExtendedDataSet : DataSet
    {
        private const string Quoted = @"'(?:[^']|'')*'";
        private const string Parenthesized = @"\((?>" + Quoted + @"|[^()']+|\((?<depth>)|\)(?<-depth>))*(?(depth)(?!))\)";

        private static readonly Regex mCall = new Regex(Quoted + @"|\[[^\]]*\]|\b([A-Za-z_]\w*)\s*(" + Parenthesized + ")");
        private static readonly Regex mOperand = new Regex("(?:" + Quoted + "|" + Parenthesized + "|[^,()'])+");

        /// <summary>The value of the expression over the values, as over a row of them.</summary>
        public static object Evaluator(string expression, IDictionary<string, object> values)
        {
            return Evaluator(expression, new BindingRow(values));
        }

        /// <summary>
        /// Evaluates a DataColumn expression (e.g. "Quantity * 2", "Code + '-' + Name") over the row's values. A call of a
        /// function registered with CriteriaOperator (e.g. "LookupTableLabel(ColorId)") is evaluated first, its operands
        /// each an expression over the row, and its value takes its place.
        /// </summary>
        public static object Evaluator(string expression, BindingRow row)
        {
            expression = CallFunctions(expression ?? "", row);
            var table = new DataTable();
            ExtendedDataTable.AddColumns(table, row);
            row.AddToTable(table);
            DataColumn result = table.Columns.Add("=", typeof(object), expression);
            object value = table.Rows[0][result];
            return value is DBNull ? null : value;
        }

        private static string CallFunctions(string expression, BindingRow row)
        {
            return mCall.Replace(expression, call =>
            {
                if (!call.Groups[1].Success)
                {
                    return call.Value;
                }
                string operands = call.Groups[2].Value.Substring(1, call.Groups[2].Length - 2);
                ICustomFunctionOperator function = CriteriaOperator.GetCustomFunctions()
                    .FirstOrDefault(x => x.Name.Equals(call.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                if (function == null)
                {
                    return call.Groups[1].Value + "(" + CallFunctions(operands, row) + ")";
                }
                return Literal(function.Evaluate(mOperand.Matches(operands).Select(x => Evaluator(x.Value, row)).ToArray()));
            });
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case null:
                    return "Null";
                case string text:
                    return "'" + text.Replace("'", "''") + "'";
                case DateTime date:
                    return "#" + date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "#";
                case bool flag:
                    return flag ? "True" : "False";
                default:
                    return "(" + Convert.ToString(value, CultureInfo.InvariantCulture) + ")";
            }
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
