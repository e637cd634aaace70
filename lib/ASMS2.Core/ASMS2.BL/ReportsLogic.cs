using System.Collections.Generic;
using System.Linq;
using ASMS2.BO;
using Sydevan.Asms2;

namespace ASMS2.BL
{
    public static class ReportsLogic
    {
        /// <summary>
        /// The label of a product: the first label (by position) of its type whose condition the
        /// product meets, else of the type's base types in turn; null when none fits.
        /// </summary>
        public static LabelSetting FindLabel(BindingRow productRow)
        {
            return GetLabelSettings(productRow.GetIntOrZero("TypeId"), true).FirstOrDefault(x => x.Matches(productRow));
        }

        /// <summary>The labels of a property set by position; with inherited, those of its base sets follow in turn.</summary>
        public static List<LabelSetting> GetLabelSettings(int typeId, bool inherited)
        {
            Asms2DbContext context = Asms2DbContext.GetThreadContext();
            var labels = new List<LabelSetting>();
            for (PropertySet type = PropertySets.Get(typeId); type != null; type = inherited ? type.ParentPropertySet : null)
            {
                int id = type.Id;
                labels.AddRange(context.LabelSettings.Where(x => x.ProductTypeId == id).OrderBy(x => x.Position).ThenBy(x => x.Id));
            }
            return labels;
        }
    }
}
