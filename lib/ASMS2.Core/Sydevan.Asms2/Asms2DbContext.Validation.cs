/*
 * Adds the validation rule and translation tables to the context as entity sets.
 */
using System.Data.Entity;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext
    {
        public DbSet<ValidationRule> ValidationRules { get; set; }
        public DbSet<Translation> Translations { get; set; }
    }
}
