using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace ASMS2.BO.Generic
{
    /// <summary>
    /// A column of a bound table that holds the id of a row of another property set.
    /// </summary>
    public class ForeignKeyColumn
    {
        public ForeignKeyColumn(DataColumn column, ExtendedDataTable referencedTable)
        {
            Column = column;
            ReferencedTable = referencedTable;
        }

        public DataColumn Column { get; }

        public string Name => Column.ColumnName;

        /// <summary>The referenced rows, once the data set's references are refreshed; else null.</summary>
        public ExtendedDataTable ReferencedTable { get; }

        /// <summary>
        /// The columns of the bound table that show a column of the referenced row: column
        /// "{key}{referenced column}", e.g. ProductName beside Product.
        /// </summary>
        public IEnumerable<ReferenceSibling> ReferenceSiblings
        {
            get
            {
                if (ReferencedTable == null)
                {
                    return Enumerable.Empty<ReferenceSibling>();
                }
                DataColumnCollection columns = Column.Table.Columns;
                return ReferencedTable.Columns
                    .Cast<ExtendedDataColumn>()
                    .Where(x => columns.Contains(Name + x.ColumnName))
                    .Select(x => new ReferenceSibling(columns[Name + x.ColumnName], x))
                    .ToList();
            }
        }

        public T Get<T>(DataRow row)
        {
            object value = row[Column];
            if (value is DBNull)
            {
                return default(T);
            }
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class ReferenceSibling
    {
        public ReferenceSibling(DataColumn column, ExtendedDataColumn referencedColumn)
        {
            Column = column;
            ReferencedColumn = referencedColumn;
        }

        public DataColumn Column { get; }

        public ExtendedDataColumn ReferencedColumn { get; }
    }
}
