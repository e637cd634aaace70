using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using ASMS2.BO.Validation;

namespace ASMS2.BO
{
    public partial class Property
    {
        private static readonly Dictionary<string, Type> mTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            ["string"] = typeof(string),
            ["int"] = typeof(int),
            ["long"] = typeof(long),
            ["decimal"] = typeof(decimal),
            ["double"] = typeof(double),
            ["bool"] = typeof(bool),
            ["DateTime"] = typeof(DateTime)
        };

        public Property()
        {
        }

        /// <summary>A new property of the set.</summary>
        public Property(PropertySet propertySet)
        {
            PropertySetId = propertySet.Id;
        }

        /// <summary>Folder and filter of the file chooser of a file name property.</summary>
        public string DefaultFolder { get; set; }

        public string FileFilter { get; set; }

        /// <summary>Names of the groups of properties whose values are unique together, comma separated.</summary>
        public string UniqueGroups { get; set; }

        public int Decimals { get; set; }

        /// <summary>The value's type by its short name (string, int, long, decimal, double, bool, DateTime).</summary>
        [NotMapped]
        public string Type
        {
            get => mTypes.FirstOrDefault(x => x.Value == NetType).Key ?? NetType.Name;
            set => TypeName = (mTypes.TryGetValue(value ?? "", out Type type) ? type : typeof(string)).FullName;
        }

        [NotMapped]
        public List<BaseValidator> Validators { get; set; } = new List<BaseValidator>();
    }
}
