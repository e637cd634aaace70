using System.Collections.ObjectModel;

namespace ASMS2.BO
{
    /// <summary>The rows a screen shows and edits.</summary>
    public class BindingList : ObservableCollection<BindingRow>
    {
    }
}
