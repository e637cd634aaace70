using System.Collections.Generic;
using System.Linq;
using ASMS2.BO;
using ASMS2.DAL;
using Sydevan.Asms2;

namespace ASMS2.BL
{
    public static class ReportsLogic
    {
        /// <summary>The type's labels, as DAL_LabelsReports.GetLabelSettings gives them.</summary>
        public static List<LabelSetting> GetLabelSettings(int typeId, bool inherited)
        {
            return DAL_LabelsReports.GetLabelSettings(typeId, inherited);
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
