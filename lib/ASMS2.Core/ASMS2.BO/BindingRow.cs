using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using ASMS2.ClientSVC;
using ASMS2.Common;

namespace ASMS2.BO
{
    /// <summary>
    /// An editable data row: column name (case-insensitive) to value. Setting a value raises
    /// PropertyChanged with the column name; CancelEdit brings back the values of BeginEdit.
    /// As a dictionary it holds the row's values; reading a column it lacks gives null. It is dirty
    /// while its values differ from the initial ones (as loaded, or as last saved).
    /// </summary>
    public class BindingRow : INotifyPropertyChanged, IEditableObject, IDictionary<string, object>
    {
        private Dictionary<string, object> mValues;
        /// <summary>
        /// Null except between BeginEdit and EndEdit or CancelEdit; it then holds the values as
        /// they were at BeginEdit.
        /// </summary>
        private Dictionary<string, object> mBackup;

        public BindingRow() : this(new Dictionary<string, object>())
        {
        }

        public BindingRow(IDictionary<string, object> values)
        {
            // The values are copied, so later changes to the caller's dictionary do not reach the
            // row. Two keys that differ only in case throw ArgumentException here.
            mValues = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
            // A new row starts with its given values as the initial ones, so it is not dirty.
            AcceptChanges();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The properties of the row's property set, when known.</summary>
        public List<Property> Properties { get; set; }

        public bool IsEditing => mBackup != null;

        /// <summary>The values as loaded or as last saved.</summary>
        public Dictionary<string, object> InitialDictionary { get; private set; }

        /// <summary>
        /// Goes by ChangedKeys, so a removed column does not make the row dirty, and neither does
        /// an added null one.
        /// </summary>
        public bool IsDirty => ChangedKeys.Any();

        /// <summary>The columns whose value differs from the initial one (a column the row lacked counts as null).</summary>
        internal IEnumerable<string> ChangedKeys =>
            mValues.Where(x => !Equals(x.Value, InitialDictionary.TryGetValue(x.Key, out object initial) ? initial : null)).Select(x => x.Key);

        public IEnumerable<string> Keys => mValues.Keys;

        /// <summary>The value of a column; null for a column the row does not hold.</summary>
        public object this[string key]
        {
            get
            {
                return mValues.TryGetValue(key, out object value) ? value : null;
            }
            set
            {
                // Setting an equal value changes nothing and raises no event. Equality is
                // object.Equals, so a boxed 1 and 1L count as different.
                if (mValues.TryGetValue(key, out object old) && Equals(old, value))
                {
                    return;
                }
                mValues[key] = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(key));
            }
        }

        public bool ContainsKey(string key)
        {
            return mValues.ContainsKey(key);
        }

        public bool TryGetValue(string key, out object value)
        {
            return mValues.TryGetValue(key, out value);
        }

        public int Count => mValues.Count;

        ICollection<string> IDictionary<string, object>.Keys => mValues.Keys;

        ICollection<object> IDictionary<string, object>.Values => mValues.Values;

        bool ICollection<KeyValuePair<string, object>>.IsReadOnly => false;

        void IDictionary<string, object>.Add(string key, object value)
        {
            // A column the row already holds throws, as Dictionary.Add does. The value goes
            // through the indexer, so PropertyChanged is raised.
            if (mValues.ContainsKey(key))
            {
                throw new ArgumentException("The row already holds " + key, nameof(key));
            }
            this[key] = value;
        }

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item)
        {
            ((IDictionary<string, object>)this).Add(item.Key, item.Value);
        }

        /// <summary>
        /// Removing or clearing columns raises no PropertyChanged.
        /// </summary>
        bool IDictionary<string, object>.Remove(string key)
        {
            return mValues.Remove(key);
        }

        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item)
        {
            return ((ICollection<KeyValuePair<string, object>>)mValues).Remove(item);
        }

        void ICollection<KeyValuePair<string, object>>.Clear()
        {
            mValues.Clear();
        }

        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item)
        {
            return ((ICollection<KeyValuePair<string, object>>)mValues).Contains(item);
        }

        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, object>>)mValues).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return mValues.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>The value as text; null for a column the row lacks or holds empty.</summary>
        public string GetString(string key)
        {
            object value = this[key];
            // Invariant culture: a double 1.5 gives "1.5" whatever the user's culture.
            return value == null || value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public string GetStringOrEmpty(string key)
        {
            return GetString(key) ?? string.Empty;
        }

        public int GetIntOrZero(string key)
        {
            object value = this[key];
            if (value == null || value is DBNull)
            {
                return 0;
            }
            if (value is string text)
            {
                // Text that is not a whole number in invariant culture, e.g. "12.0" or "abc",
                // gives 0.
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) ? number : 0;
            }
            // A double 2.5 gives 2 (rounded to even). A value outside the int range, or of a type
            // with no conversion, throws.
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Whether the value is an int, a number that converts to one, or the text of one.</summary>
        public bool CanGetInt(string key)
        {
            return TryGetInt(key, out _);
        }

        public int GetInt(string key)
        {
            if (!TryGetInt(key, out int number))
            {
                // Thrown for null, DBNull, text that is not a whole number, and values that do not
                // fit an int.
                throw new InvalidCastException($"The value of {key} is not an int");
            }
            return number;
        }

        /// <summary>The metadata of the row as a row of the given property set.</summary>
        public PropertySet GetMetaDataFromData(int typeId)
        {
            return ClientServiceManager.GetMetaDataFromData(this, typeId);
        }

        /// <summary>The metadata of the row as a row of the property set its TypeId names.</summary>
        public PropertySet GetMetaDataFromData()
        {
            // A row without TypeId reads as type 0, which gives the metadata built from its own
            // values.
            return GetMetaDataFromData(GetIntOrZero("TypeId"));
        }

        public void BeginEdit()
        {
            // A nested BeginEdit keeps the first snapshot, so CancelEdit goes back to the state of
            // the outermost BeginEdit.
            if (mBackup == null)
            {
                mBackup = new Dictionary<string, object>(mValues, StringComparer.OrdinalIgnoreCase);
            }
        }

        public void EndEdit()
        {
            // Only drops the snapshot. The initial values stay, so an edited row stays dirty until
            // AcceptChanges.
            mBackup = null;
        }

        public void CancelEdit()
        {
            if (mBackup == null)
            {
                return;
            }
            // The values are swapped back before any event is raised, so handlers already read the
            // restored values.
            Dictionary<string, object> edited = mValues;
            mValues = mBackup;
            mBackup = null;
            // The union covers columns added during the edit (now gone, so reading them gives
            // null) as well as restored ones.
            foreach (string key in edited.Keys.Union(mValues.Keys, StringComparer.OrdinalIgnoreCase).ToList())
            {
                // An event is raised for each column whose value changed or which exists on only
                // one side.
                if (!edited.TryGetValue(key, out object value) || !mValues.TryGetValue(key, out object restored) || !Equals(value, restored))
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(key));
                }
            }
        }

        /// <summary>
        /// Brings each property's value to the property's type; with addMissing, adds the properties
        /// the row lacks, empty. Then sets each formula property the row holds to its formula's result.
        /// False when a value does not fit its property's type or a formula fails.
        /// </summary>
        public bool Validate(bool addMissing = false)
        {
            bool valid = true;
            foreach (Property property in Properties ?? new List<Property>())
            {
                // A column is added only with addMissing, and it is written straight to the
                // values, so no PropertyChanged is raised.
                if (!mValues.TryGetValue(property.DBColumnName, out object value))
                {
                    if (addMissing)
                    {
                        mValues[property.DBColumnName] = null;
                    }
                    continue;
                }
                // A nullable property converts to its underlying type: an int? property turns "12"
                // into 12.
                Type type = Nullable.GetUnderlyingType(property.NetType) ?? property.NetType;
                if (value == null || value is DBNull || type.IsInstanceOfType(value))
                {
                    continue;
                }
                try
                {
                    // When the conversion fails, the old value stays in place and the error is
                    // logged.
                    mValues[property.DBColumnName] = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    Logger.Error(ex);
                    valid = false;
                }
            }
            // Formulas run after the conversions, in the order of Properties. A formula that reads
            // another formula column sees that column's new result only if that column is listed
            // earlier.
            foreach (Property property in (Properties ?? new List<Property>()).Where(x => x.IsFormula && mValues.ContainsKey(x.DBColumnName)))
            {
                try
                {
                    // Goes through the indexer, so PropertyChanged is raised when the result
                    // differs.
                    this[property.DBColumnName] = Generic.ExtendedDataSet.Evaluator(property.Formula, this);
                }
                catch (Exception ex) when (ex is EvaluateException || ex is SyntaxErrorException || ex is InvalidCastException || ex is FormatException)
                {
                    Logger.Error(ex);
                    valid = false;
                }
            }
            return valid;
        }

        private bool TryGetInt(string key, out int number)
        {
            number = 0;
            switch (this[key])
            {
                case null:
                case DBNull _:
                    return false;
                case string text:
                    return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
                // Non-text convertible values go here; e.g. true gives 1.
                case IConvertible value:
                    try
                    {
                        number = value.ToInt32(CultureInfo.InvariantCulture);
                        return true;
                    }
                    catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                    {
                        return false;
                    }
                default:
                    return false;
            }
        }

        /// <summary>Takes the present values as the initial ones: the row is no longer dirty.</summary>
        internal void AcceptChanges()
        {
            // A copy, so later edits do not reach the initial values.
            InitialDictionary = new Dictionary<string, object>(mValues, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>A new row with this one's values and properties, which are its initial values.</summary>
        public BindingRow CloneAndAccept()
        {
            // The values are copied into a new dictionary, but the Properties list is the same
            // instance. The new row is not dirty.
            return new BindingRow(mValues) { Properties = Properties };
        }

        /// <summary>Takes the other row's values (as stored: the initial ones) over its own.</summary>
        public void ImportRow(BindingRow row)
        {
            // Takes the other row's initial values, not its unsaved edits. Columns that only this
            // row holds keep their values, and PropertyChanged is raised for each value that
            // changes.
            foreach (KeyValuePair<string, object> value in row.InitialDictionary)
            {
                this[value.Key] = value.Value;
            }
            // After the import this row is not dirty.
            AcceptChanges();
        }

        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>(mValues, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Adds the row to a table, filling the table's columns that the row holds.</summary>
        public void AddToTable(DataTable table)
        {
            DataRow row = table.NewRow();
            foreach (DataColumn column in table.Columns)
            {
                // Columns the row lacks keep the table's default value; a null value is stored as
                // DBNull.
                if (mValues.TryGetValue(column.ColumnName, out object value))
                {
                    row[column] = value ?? DBNull.Value;
                }
            }
            table.Rows.Add(row);
        }
    }
}
