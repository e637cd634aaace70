using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using ASMS2.Common;
using Newtonsoft.Json;

namespace Sydevan.Reports.DataSource
{
    /// <summary>The application a report is made for.</summary>
    public enum ClientApp
    {
        ASMS2
    }

    /// <summary>What is done with a report: previewed, designed or sent to the printer only.</summary>
    public enum ReportAction
    {
        PREVIEW,
        DESIGN,
        PRINTONLY
    }

    /// <summary>How a report is found, named and printed.</summary>
    public class ReportParameters
    {
        /// <summary>The key of the report's stored layout.</summary>
        public string UniqueLayoutId { get; set; }
        public ReportAction Action { get; set; }
        public string PrinterName { get; set; }
        public string ApplicationName { get; set; }
        public string TableName { get; set; }
        public string ReportingPackageName { get; set; }
        public string BarcodeModuleName { get; set; }
        public string SqlConnectionString { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>A field of the report, filled from the row items named SourceColumn (its own name when empty).</summary>
    public class ReportField
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public string SourceColumn { get; set; }
    }

    /// <summary>One data row of a report: its values as invariant strings.</summary>
    public class Row
    {
        public List<RowItem> RowItems { get; set; } = new List<RowItem>();
    }

    public class RowItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The data a report is made of, in a form that travels as JSON to a printer: the parameters,
    /// the fields and the rows. GenerateDataTable turns it into the table the report shows.
    /// </summary>
    public class ReportDataSource
    {
        public ReportParameters Parameters { get; set; } = new ReportParameters();
        public ClientApp Client { get; set; }
        public LicenseInfo AlxInfo { get; set; }
        public List<ReportField> Fields { get; set; } = new List<ReportField>();
        public List<Row> Rows { get; set; } = new List<Row>();

        /// <summary>The table made by the last GenerateDataTable.</summary>
        [JsonIgnore]
        public DataTable Table { get; private set; }

        /// <summary>The indexes of the rows GenerateDataTable left out: a value did not fit its field's type.</summary>
        [JsonIgnore]
        public List<int> RowsSkipped { get; private set; } = new List<int>();

        public void AddField(string name)
        {
            AddField(name, typeof(string), name);
        }

        /// <summary>Adds a field; a name already present keeps its first definition.</summary>
        public void AddField(string name, Type type, string sourceColumn)
        {
            if (Fields.Any(x => x.Name == name))
            {
                return;
            }
            Fields.Add(new ReportField { Name = name, Type = type, SourceColumn = sourceColumn });
        }

        public DataTable GenerateDataTable()
        {
            var table = new DataTable(Parameters.TableName);
            foreach (ReportField field in Fields)
            {
                table.Columns.Add(field.Name, Nullable.GetUnderlyingType(field.Type) ?? field.Type);
            }
            RowsSkipped = new List<int>();
            for (int i = 0; i < Rows.Count; i++)
            {
                DataRow dataRow = table.NewRow();
                try
                {
                    foreach (ReportField field in Fields)
                    {
                        string source = string.IsNullOrEmpty(field.SourceColumn) ? field.Name : field.SourceColumn;
                        string value = Rows[i].RowItems.FirstOrDefault(x => x.Name == source)?.Value;
                        Type type = table.Columns[field.Name].DataType;
                        dataRow[field.Name] = value == null
                            ? DBNull.Value
                            : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
                    }
                    table.Rows.Add(dataRow);
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is NotSupportedException)
                {
                    Logger.Error(ex);
                    RowsSkipped.Add(i);
                }
            }
            Table = table;
            return table;
        }

        public static string ToJSON(ReportDataSource dataSource)
        {
            return JsonConvert.SerializeObject(dataSource);
        }

        public static ReportDataSource FromJSON(string json)
        {
            return JsonConvert.DeserializeObject<ReportDataSource>(json);
        }
    }
}
