using System.Collections.Generic;
using System.Linq;
using ASMS2.BL;
using ASMS2.BO;
using Sydevan.Asms2;

namespace ASMS2.DAL
{
    /// <summary>
    /// Reads the labels of product and location types.
    /// </summary>
    public static class DAL_LabelsReports
    {
        /// <summary>
        /// The type's labels by position; when inherited, a type without labels of its own has those
        /// of its nearest base type that has some.
        /// </summary>
        public static List<LabelSetting> GetLabelSettings(int typeId, bool inherited)
        {
            Asms2DbContext context = Asms2DbContext.GetThreadContext();
            for (PropertySet type = PropertySets.Get(typeId); type != null; type = inherited ? type.ParentPropertySet : null)
            {
                int id = type.Id;
                List<LabelSetting> labels = context.LabelSettings.Where(x => x.ProductTypeId == id).OrderBy(x => x.Position).ThenBy(x => x.Id).ToList();
                if (labels.Count > 0)
                {
                    return labels;
                }
            }
            return new List<LabelSetting>();
        }
    }
}
