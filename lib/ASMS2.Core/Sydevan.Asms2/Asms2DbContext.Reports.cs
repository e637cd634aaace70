/*
 * Adds a constructor on any connection string and the report, label setting and report layout
 * tables as entity sets.
 */
using System.Data.Entity;
using ASMS2.BO;
using Sydevan.Asms2.Reports;
using Sydevan.Reports.DataAccess;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext
    {
        /// <summary>A context on another database, e.g. the reports' own connection.</summary>
        public Asms2DbContext(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Being DbSet properties, these three are among the types that EntitySets lists.
        /// </summary>
        public DbSet<Report> Reports { get; set; }
        public DbSet<LabelSetting> LabelSettings { get; set; }
        public DbSet<ReportLayout> ReportLayouts { get; set; }
    }
}
