using System.ComponentModel;

namespace Sydevan.Asms2.DataModelling
{
    /// <summary>The place (SeqNb) of a product group (ChildId) among the children of its parent (Id), edited on its own.</summary>
    public class ProductGroupSequence
    {
        [Browsable(false)]
        public int Id { get; set; }

        [Browsable(false)]
        public int ChildId { get; set; }

        public int SeqNb { get; set; }

        public void Save()
        {
            ProductGroupTreeTable row = Asms2DbContext.GetThreadContext().Set<ProductGroupTreeTable>().Find(Id, ChildId);
            row.SeqNb = SeqNb;
            row.Save();
        }
    }
}
