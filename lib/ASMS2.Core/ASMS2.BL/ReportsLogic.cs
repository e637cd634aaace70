using System.Collections.Generic;
using System.Linq;
using ASMS2.BO;
using ASMS2.DAL;
using ASMS2.Licensing;
using Sydevan.Asms2;
using Sydevan.Asms2.Localization;
using Sydevan.Asms2.Reports;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;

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
            return GetLabelSettings(productRow.GetIntOrZero("TypeId"), true).FirstOrDefault(x => x.Matches(productRow));
        }

        /// <summary>A new label report of the type, placed after its labels; the type's first label is its default.</summary>
        public static void InsertNewLabel(int typeId, string name)
        {
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                AddLabel(context, new Report { Name = name, PropSetId = typeId, IsLabel = true });
            }
            CacheFactory.Invalidate<Report>();
        }

        /// <summary>
        /// Stores the label report as a label of its type (PropSetId), placed after the type's labels, within the
        /// number of labels the licence grants; the type's first label is its default.
        /// </summary>
        internal static void AddLabel(Asms2DbContext context, Report report)
        {
            int typeId = report.PropSetId.Value;
            List<LabelSetting> labels = context.LabelSettings.Where(x => x.ProductTypeId == typeId).ToList();
            if (labels.Count >= ALX_Validator.NofModule("PRD_NOOFPRDLBL"))
            {
                throw new BusinessException(Languages.GetLocalizedString("errorMaxNumberOfLabels"));
            }
            context.Reports.Add(report);
            context.SaveChanges();
            context.LabelSettings.Add(new LabelSetting
            {
                ProductTypeId = typeId,
                LabelId = report.Id,
                Position = labels.Count == 0 ? 1 : labels.Max(x => x.Position) + 1,
                IsDefault = labels.Count == 0 ? 1 : 0
            });
            context.SaveChanges();
        }

        /// <summary>Sets the label's report name and printer (null: the default printer) and its condition.</summary>
        public static bool UpdateLabelSetting(int id, string name, string printer, string condition)
        {
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                LabelSetting label = context.LabelSettings.Single(x => x.Id == id);
                Report report = context.Reports.Single(x => x.Id == label.LabelId);
                report.Name = name;
                report.Printer = printer;
                label.Condition = condition;
                context.SaveChanges();
            }
            CacheFactory.Invalidate<Report>();
            return true;
        }

        public static bool MoveLabelSettingsUp(int id)
        {
            return SwapWithNeighbour(id, -1);
        }

        public static bool MoveLabelSettingsDown(int id)
        {
            return SwapWithNeighbour(id, 1);
        }

        /// <summary>Deletes the type's own labels, so that it prints those of its base type.</summary>
        public static bool ResetLabelSettingsInheritance(int typeId)
        {
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                context.LabelSettings.RemoveRange(context.LabelSettings.Where(x => x.ProductTypeId == typeId));
                context.SaveChanges();
            }
            return true;
        }

        /// <summary>Swaps the label's position with the one before (-1) or after (1) it among its type's labels; false at either end.</summary>
        private static bool SwapWithNeighbour(int id, int direction)
        {
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                LabelSetting label = context.LabelSettings.Single(x => x.Id == id);
                List<LabelSetting> labels = context.LabelSettings.Where(x => x.ProductTypeId == label.ProductTypeId).OrderBy(x => x.Position).ThenBy(x => x.Id).ToList();
                int index = labels.IndexOf(label) + direction;
                if (index < 0 || index >= labels.Count)
                {
                    return false;
                }
                for (int i = 0; i < labels.Count; i++)
                {
                    labels[i].Position = i + 1;
                }
                LabelSetting other = labels[index];
                (label.Position, other.Position) = (other.Position, label.Position);
                context.SaveChanges();
            }
            return true;
        }
    }
}
