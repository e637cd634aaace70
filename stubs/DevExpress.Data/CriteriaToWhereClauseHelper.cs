// Stand-in for DevExpress's data/filter part (DevExpress.Data.Filtering): a criteria as a T-SQL WHERE condition.
using System;
using System.Globalization;
using System.Linq;

namespace DevExpress.Data.Filtering
{
    public static class CriteriaToWhereClauseHelper
    {
        public static string GetMsSqlWhere(CriteriaOperator criteria)
        {
            switch (criteria)
            {
                case PropertyCriteria property:
                    return "[" + property.Name.Replace(".", "].[") + "]";
                case ValueCriteria value:
                    return value.Value switch
                    {
                        null => "NULL",
                        string text => "N'" + text.Replace("'", "''") + "'",
                        DateTime date => "'" + date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "'",
                        bool boolean => boolean ? "1" : "0",
                        _ => Convert.ToString(value.Value, CultureInfo.InvariantCulture)
                    };
                case BinaryCriteria binary:
                    return GetMsSqlWhere(binary.Left) + " " + BinaryCriteria.Symbols[(int)binary.Type].ToUpperInvariant() + " " + GetMsSqlWhere(binary.Right);
                case GroupCriteria group:
                    return "(" + string.Join(group.IsAnd ? " AND " : " OR ", group.Operands.Select(GetMsSqlWhere)) + ")";
                case NotCriteria not:
                    return "NOT (" + GetMsSqlWhere(not.Operand) + ")";
                case InCriteria list:
                    return GetMsSqlWhere(list.Operand) + " IN (" + string.Join(", ", list.Values.Select(GetMsSqlWhere)) + ")";
                case IsNullCriteria isNull:
                    return GetMsSqlWhere(isNull.Operand) + " IS NULL";
            }
            // A function call has no T-SQL in this stub and throws, whereas DevExpress writes its
            // built-in functions in SQL.
            throw new NotSupportedException($"No T-SQL for {criteria}");
        }
    }
}
