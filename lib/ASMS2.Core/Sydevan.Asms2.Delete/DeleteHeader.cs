using Sydevan.Asms2.ImportExport;

namespace Sydevan.Asms2.Delete
{
    /// <summary>The first step of a delete profile's wizard: its settings; the next step is the filter of the rows it deletes.</summary>
    public class DeleteHeader : ProfileHeader
    {
        public DeleteHeader() : base("D")
        {
        }
    }
}
