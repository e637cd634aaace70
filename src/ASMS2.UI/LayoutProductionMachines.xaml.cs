/*
 * Code-behind for a XAML-defined view whose constructor only loads its markup.
 */
namespace ASMS2.UI
{
    public partial class LayoutProductionMachines
    {
        public LayoutProductionMachines()
        {
            // Builds the XAML element tree; named elements stay null until it runs.
            this.InitializeComponent();
        }
    }
}
