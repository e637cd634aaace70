using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Sydevan.Asms2;

namespace ASMS2.BO
{
    /// <summary>
    /// The client's view of a property set: its table, its own properties and the set it extends.
    /// </summary>
    public class PropertySet
    {
        private readonly PropertySetTable mTable;

        public PropertySet(PropertySetTable table, IEnumerable<Property> properties, PropertySet parentPropertySet)
        {
            mTable = table;
            Properties = new ObservableCollection<Property>(properties);
            ParentPropertySet = parentPropertySet;
        }

        /// <summary>A set without a table, of the properties added to it.</summary>
        public PropertySet() : this(null, Enumerable.Empty<Property>(), null)
        {
        }

        public int Id => mTable?.Id ?? 0;

        public string Name => mTable?.Name;

        /// <summary>The set's label in the current language.</summary>
        public string Caption => mTable?.Translation;

        public ObservableCollection<Property> Properties { get; }

        /// <summary>The set this one extends, or null for a root set.</summary>
        public PropertySet ParentPropertySet { get; }

        public bool IsProductType => mTable?.Type == PropertySetTable.propertySetType.Product;

        public bool IsLocationType => mTable?.Type == PropertySetTable.propertySetType.Location;

        /// <summary>Whether the set's rows are known by their name.</summary>
        public bool HasName => mTable?.HasName == true;

        /// <summary>Expression over the set's columns that gives a row its name.</summary>
        public string NameFormula => mTable?.NameFormula;

        public bool AllowUsersToDeleteValues => mTable?.AllowUsersToDeleteValues == true;

        /// <summary>Whether a row may hold its own values rather than one of the set's named rows.</summary>
        public bool AllowCustomValues => mTable?.AllowCustomValues == true;

        public bool AllowUsersToEditValues => mTable?.AllowUsersToEditValues == true;

        /// <summary>
        /// The base's properties (merged with its own base) followed by this set's own; an own property
        /// with the name of a base one takes its place.
        /// </summary>
        public PropertySet MergedWithBase
        {
            get
            {
                if (ParentPropertySet == null)
                {
                    return this;
                }
                List<Property> merged = ParentPropertySet.MergedWithBase.Properties.ToList();
                foreach (Property property in Properties)
                {
                    int index = merged.FindIndex(x => string.Equals(x.Name, property.Name, StringComparison.OrdinalIgnoreCase));
                    if (index >= 0)
                    {
                        merged[index] = property;
                    }
                    else
                    {
                        merged.Add(property);
                    }
                }
                return new PropertySet(mTable, merged, null);
            }
        }

        public void AddProperties(IEnumerable<Property> properties)
        {
            foreach (Property property in properties)
            {
                Properties.Add(property);
            }
        }

        /// <summary>Gives a saved property without a column name its column P{Id}_{Name}.</summary>
        public void CheckDbColumnNames()
        {
            foreach (Property property in Properties.Where(x => string.IsNullOrWhiteSpace(x.DBColumnName) && x.Id != 0))
            {
                property.DBColumnName = property.ColumnName;
            }
        }

        /// <summary>Adds a property of that name and type (a .NET type name, or bool, int or string) to the set's properties.</summary>
        public Property AddProperty(string name, string typeName)
        {
            var aliases = new Dictionary<string, Type> { ["bool"] = typeof(bool), ["int"] = typeof(int), ["string"] = typeof(string) };
            var property = new Property
            {
                PropertySetId = Id,
                Name = name,
                TypeName = aliases.TryGetValue(typeName, out Type type) ? type.FullName : typeName
            };
            Properties.Add(property);
            return property;
        }

        /// <summary>Removes the properties with that name or column name.</summary>
        public void RemovePropertyByName(string name)
        {
            foreach (Property property in Properties.Where(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(x.DBColumnName, name, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                Properties.Remove(property);
            }
        }

        public DataTable AsDataTable()
        {
            var table = new DataTable(Name);
            foreach (Property property in Properties)
            {
                table.Columns.Add(property.DBColumnName, Nullable.GetUnderlyingType(property.NetType) ?? property.NetType);
            }
            return table;
        }
    }
}
