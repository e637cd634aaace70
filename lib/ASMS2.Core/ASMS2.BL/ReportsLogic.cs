using System.Collections.Generic;
using System.Linq;
using ASMS2.BO;
using Sydevan.Asms2;

namespace ASMS2.BL
{
    public static class ReportsLogic
    {
        /// <summary>The labels of a product type, with those of its base types when asked, by position.</summary>
        public static List<LabelSetting> GetLabelSettings(int productTypeId, bool withBaseTypes)
        {
            return DAL.DAL_LabelsReports.GetLabelSettings(productTypeId, withBaseTypes);
        }

        /// <summary>
        /// The label of a product: the first label (by position) of its type whose condition the
        /// product meets, else of the type's base types in turn; null when none fits.
        /// </summary>
        public static LabelSetting FindLabel(BindingRow productRow)
        {
            Asms2DbContext context = Asms2DbContext.GetThreadContext();
            for (PropertySet type = PropertySets.Get(productRow.GetIntOrZero("TypeId")); type != null; type = type.ParentPropertySet)
            {
                int typeId = type.Id;
                LabelSetting label = context.LabelSettings
                    .Where(x => x.ProductTypeId == typeId)
                    .OrderBy(x => x.Position)
                    .ThenBy(x => x.Id)
                    .ToList()
                    .FirstOrDefault(x => x.Matches(productRow));
                if (label != null)
                {
                    return label;
                }
            }
            return null;
        }
    }
}
