/*
 * Converts between a DataTable and file text for four profile formats, picking a reader or writer
 * by FileFormat. CSV and TXT share the tokenizer SplitRecords, whose records ReadDelimited turns
 * into a header and rows. WriteDelimited and Quote emit text that this tokenizer reads back.
 * Columns read from CSV, TXT and XML are all typed as string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace Sydevan.Asms2.ImportExport
{
    /// <summary>
    /// Reads and writes the files of the profiles: CSV (comma) and TXT (tab) with a header line and
    /// fields quoted as in RFC 4180, JSON (an array of objects) and XML (a root of row elements whose
    /// children are the columns). An empty field or a missing element is a null value.
    /// </summary>
    internal static class ImportExportFile
    {
        public static DataTable Read(string path, FileFormat format)
        {
            string text = File.ReadAllText(path);
            switch (format)
            {
                case FileFormat.Csv:
                    return ReadDelimited(text, ',');
                case FileFormat.Txt:
                    return ReadDelimited(text, '\t');
                case FileFormat.Json:
                    return JsonConvert.DeserializeObject<DataTable>(text);
                case FileFormat.Xml:
                    return ReadXml(XDocument.Parse(text));
                default:
                    // FileFormat.None also lands here, so callers check for a file format first,
                    // as Preview does through HasSourceFile.
                    throw new NotSupportedException($"No file format: {format}");
            }
        }

        public static void Write(DataTable table, string path, FileFormat format)
        {
            switch (format)
            {
                case FileFormat.Csv:
                    File.WriteAllText(path, WriteDelimited(table, ','));
                    break;
                case FileFormat.Txt:
                    File.WriteAllText(path, WriteDelimited(table, '\t'));
                    break;
                case FileFormat.Json:
                    File.WriteAllText(path, JsonConvert.SerializeObject(table, Newtonsoft.Json.Formatting.Indented));
                    break;
                case FileFormat.Xml:
                    // Null cells are left out rather than written empty, so ReadXml reads them
                    // back as null. EncodeName makes names XML-safe, e.g. "Serial No" becomes
                    // "Serial_x0020_No"; DecodeName reverses it.
                    new XElement("Rows", table.Rows.Cast<DataRow>().Select(row => new XElement("Row",
                        table.Columns.Cast<DataColumn>().Where(c => row[c] != DBNull.Value)
                            .Select(c => new XElement(XmlConvert.EncodeName(c.ColumnName), row[c]))))).Save(path);
                    break;
                default:
                    throw new NotSupportedException($"No file format: {format}");
            }
        }

        private static DataTable ReadXml(XDocument document)
        {
            var table = new DataTable();
            // Each child of the root is a row and its children are fields. Columns are added as
            // they are first met, so a row that lacks an element, or that was read before that
            // column appeared, holds DBNull there.
            foreach (XElement element in document.Root.Elements())
            {
                DataRow row = table.NewRow();
                foreach (XElement field in element.Elements())
                {
                    string name = XmlConvert.DecodeName(field.Name.LocalName);
                    if (!table.Columns.Contains(name))
                    {
                        table.Columns.Add(name);
                    }
                    row[name] = field.Value;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        private static DataTable ReadDelimited(string text, char separator)
        {
            var table = new DataTable();
            List<List<string>> records = SplitRecords(text, separator);
            // The first record names the columns; empty text gives a table with no columns.
            foreach (string name in records.FirstOrDefault() ?? new List<string>())
            {
                table.Columns.Add(name);
            }
            // A blank line splits into one empty field and is skipped.
            foreach (List<string> record in records.Skip(1).Where(r => r.Count > 1 || r[0].Length > 0))
            {
                // Empty fields become DBNull. A record shorter than the header leaves the
                // remaining cells null, while a longer one makes Rows.Add throw.
                table.Rows.Add(record.Select(f => f.Length == 0 ? DBNull.Value : (object)f).ToArray());
            }
            return table;
        }

        /// <summary>
        /// Inside quotes, a doubled quote is a literal quote, separators and line breaks are kept,
        /// and a lone quote ends quoting. E.g. a,"b ""x"", c" then CRLF then 1,2 gives the records
        /// [a | b "x", c] and [1 | 2].
        /// </summary>
        private static List<List<string>> SplitRecords(string text, char separator)
        {
            var records = new List<List<string>>();
            var record = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"')
                    {
                        field.Append(c);
                    }
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append(c);
                        i++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else if (c == '"')
                {
                    // Quoting can open mid-field, so ab"c,d"e reads as the single field abc,de.
                    quoted = true;
                }
                else if (c == separator)
                {
                    record.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    // A CRLF, a lone CR or a lone LF each ends one record.
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    record.Add(field.ToString());
                    field.Clear();
                    records.Add(record);
                    record = new List<string>();
                }
                else
                {
                    field.Append(c);
                }
            }
            // Keeps a last record that has no closing line break; a trailing break adds no empty
            // record.
            if (field.Length > 0 || record.Count > 0)
            {
                record.Add(field.ToString());
                records.Add(record);
            }
            return records;
        }

        private static string WriteDelimited(DataTable table, char separator)
        {
            var text = new StringBuilder();
            text.AppendLine(string.Join(separator, table.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName, separator))));
            foreach (DataRow row in table.Rows)
            {
                // A DBNull cell is written as an empty field, which ReadDelimited reads back as
                // null; numbers and dates use invariant culture.
                text.AppendLine(string.Join(separator, row.ItemArray.Select(v => Quote(Convert.ToString(v, CultureInfo.InvariantCulture), separator))));
            }
            return text.ToString();
        }

        private static string Quote(string field, char separator)
        {
            // Only fields holding the separator, a quote or a line break are quoted, with inner
            // quotes doubled: say "hi" becomes "say ""hi""".
            return field.IndexOfAny(new[] { separator, '"', '\r', '\n' }) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }
}
