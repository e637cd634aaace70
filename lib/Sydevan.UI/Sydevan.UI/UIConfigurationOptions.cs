using DevExpress.Xpf.Docking;

namespace Sydevan.UI
{
    /// <summary>
    /// Applies the saved layout options to the screens' controls.
    /// </summary>
    public static class UIConfigurationOptions
    {
        /// <summary>
        /// Applies the saved layout options to a screen's dock manager: the DevExpress stand-in's dock manager
        /// keeps no layout and has no options, so there is nothing to restore or set yet.
        /// </summary>
        public static void InitializeLayoutManager(this DockLayoutManager manager)
        {
        }
    }
}
