/*
 * Edit form for a product group's name, which must be given.
 */
using System.ComponentModel.DataAnnotations;

namespace Sydevan.Asms2.DataModelling
{
    /// <summary>Edits a product group's name.</summary>
    public class ProductGroupEdit : EntityEdit<ProductGroupTable>
    {
        [Required]
        public string Name { get; set; }

        public static ProductGroupEdit Get(int id)
        {
            // Get sets only Id and RulesEnabled; Name is left unset here.
            return new ProductGroupEdit { RulesEnabled = true, Id = id };
        }
    }
}
