using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ASMS2.BO
{
    /// <summary>The change state of a data row, the outcome of a table's last save, and JSON for reading.</summary>
    public static class DataUtils
    {
        /// <summary>The key of a table's extended property that holds the rows its last save inserted, updated and deleted.</summary>
        public const string SavedRowsKey = "SavedRows";

        /// <summary>A kept row with a value other than its original one.</summary>
        public static bool IsDirty(this DataRow row)
        {
            return row.RowState == DataRowState.Modified && row.Table.Columns.Cast<DataColumn>()
                .Any(x => !Equals(row[x, DataRowVersion.Original], row[x, DataRowVersion.Current]));
        }

        public static bool IsNew(this DataRow row)
        {
            return row.RowState == DataRowState.Added;
        }

        public static bool IsDeleted(this DataRow row)
        {
            return row.RowState == DataRowState.Deleted;
        }

        /// <summary>The row's Id (its original one for a deleted row); 0 for a row without one.</summary>
        public static int GetId(this DataRow row)
        {
            object id = row.RowState == DataRowState.Deleted ? row["Id", DataRowVersion.Original] : row["Id"];
            return id is DBNull ? 0 : Convert.ToInt32(id);
        }

        /// <summary>What the table's last save did, then each row left with an error and its error.</summary>
        public static string GetSummary(this DataTable table)
        {
            var lines = new List<string>();
            if (table.ExtendedProperties[SavedRowsKey] is int[] saved)
            {
                lines.Add($"Inserted: {saved[0]}, updated: {saved[1]}, deleted: {saved[2]}");
            }
            lines.AddRange(table.Rows.Cast<DataRow>().Where(x => x.HasErrors).Select(x => $"Id {x.GetId()}: {x.RowError}"));
            return string.Join("\r\n", lines);
        }

        /// <summary>The JSON indented, its values written as they are; text that is not JSON stays as it is.</summary>
        public static string FormatJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return json;
            }
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
                {
                    return JToken.ReadFrom(reader).ToString(Formatting.Indented);
                }
            }
            catch (JsonReaderException)
            {
                return json;
            }
        }
    }
}
