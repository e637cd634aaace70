using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using Sydevan.Data.Business;
using Sydevan.Data.Dynamic;

namespace Sydevan.Asms2
{
    /// <summary>
    /// An entity stored in a table of its own, that deletes itself; with RulesEnabled, setting its key loads what is stored.
    /// </summary>
    public abstract class Asms2PersistentEntity : BusinessEntity
    {
        [NotMapped]
        public bool RulesEnabled { get; set; }

        public virtual void Delete()
        {
            DynamicDbContext context = DbContext ?? DynamicDbContext.GetCurrent();
            context.Entry(this).State = EntityState.Deleted;
            context.SaveChanges();
        }
    }
}
