using System.Windows;

namespace ASMS2.UI
{
    public partial class App : Application
    {
    }
}
