using System;
using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace ASMS2
{
    /// <summary>
    /// A scanned barcode as recorded in the BC table.
    /// </summary>
    [Table("BC")]
    public class ScannedBarcode : BusinessEntity
    {
        [Column("P6_Barcode")]
        public string Barcode { get; set; }

        public string ScannerId { get; set; }
        public string UserName { get; set; }
        public DateTime ScanTime { get; set; }
    }
}
