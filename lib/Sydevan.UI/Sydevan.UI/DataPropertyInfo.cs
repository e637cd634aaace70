/*
 * Gives DevExpress an IDataColumnInfo tree: a root with an empty name and type object, plus one
 * child for each dictionary entry. Each child carries its entry's name and type and has no columns
 * of its own. Caption and FieldName repeat Name, and Controller is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data;

namespace Sydevan.UI
{
    /// <summary>The properties, by name and type, that an expression can name, with the expression (UnboundExpression).</summary>
    public class DataPropertyInfo : IDataColumnInfo
    {
        private DataPropertyInfo(string name, Type type, List<IDataColumnInfo> columns)
        {
            Name = name;
            FieldType = type;
            Columns = columns;
        }

        public string Caption => Name;

        public List<IDataColumnInfo> Columns { get; }

        public DataControllerBase Controller => null;

        public string FieldName => Name;

        public Type FieldType { get; }

        public string Name { get; }

        public string UnboundExpression { get; set; }

        public static DataPropertyInfo GetProperties(IDictionary<string, Type> properties)
        {
            // For example, {"Price": decimal} gives a root with one column named "Price" of type
            // decimal. UnboundExpression stays unset until the caller assigns it.
            return new DataPropertyInfo("", typeof(object), properties.Select(x => (IDataColumnInfo)new DataPropertyInfo(x.Key, x.Value, null)).ToList());
        }
    }
}
