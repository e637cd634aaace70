using System.Collections.Generic;
using System.Linq;
using ASMS2.BO;
using Sydevan.Asms2;

namespace ASMS2.DAL
{
    /// <summary>Reads the labels of the product types.</summary>
    public static class DAL_LabelsReports
    {
        /// <summary>The labels of a product type, with those of its base types when asked, by position.</summary>
        public static List<LabelSetting> GetLabelSettings(int productTypeId, bool withBaseTypes)
        {
            var typeIds = new List<int>();
            for (PropertySet type = PropertySets.Get(productTypeId); type != null; type = withBaseTypes ? type.ParentPropertySet : null)
            {
                typeIds.Add(type.Id);
            }
            return Asms2DbContext.GetThreadContext().LabelSettings.Where(x => typeIds.Contains(x.ProductTypeId))
                .OrderBy(x => x.Position).ThenBy(x => x.Id).ToList();
        }
    }
}
