using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2
{
    /// <summary>
    /// An object of ASMS2 that is stored and deleted as a whole; with RulesEnabled, setting its key loads what is stored.
    /// </summary>
    public abstract class Asms2PersistentEntity : BusinessEntity
    {
        [NotMapped]
        public bool RulesEnabled { get; set; }

        public abstract void Delete();
    }
}
