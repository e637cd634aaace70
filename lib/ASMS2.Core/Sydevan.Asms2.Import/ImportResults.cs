using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ASMS2.Common;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Import
{
    /// <summary>
    /// One previewed row of an import: its entity, or why it cannot be imported; once saved, its id.
    /// </summary>
    public class ImportRow
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public int Id { get; set; }
        public BusinessEntity Entity { get; set; }
    }

    /// <summary>
    /// The previewed rows of an import; Save() stores each row without error, one by one.
    /// </summary>
    public class ImportResults
    {
        public ImportResults(List<ImportRow> rows)
        {
            Rows = rows;
        }

        public List<ImportRow> Rows { get; }

        public IEnumerable<BusinessEntity> Preview => Rows.Select(x => x.Entity);

        public void Save()
        {
            foreach (ImportRow row in Rows.Where(x => x.ErrorMessage == null && !x.Success))
            {
                try
                {
                    row.Entity.Save();
                    row.Id = row.Entity.Id;
                    row.Success = true;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    row.Entity.DbContext.Entry(row.Entity).State = EntityState.Detached;
                    row.ErrorMessage = ex.GetBaseException().Message;
                }
            }
        }
    }
}
