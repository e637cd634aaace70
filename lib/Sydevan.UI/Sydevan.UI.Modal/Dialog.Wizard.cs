using System.Windows;

namespace Sydevan.UI.Modal
{
    public static partial class Dialog
    {
        /// <summary>Shows the wizard's steps; true once its last step has finished.</summary>
        public static bool ShowWizardDialog(Wizard wizard)
        {
            var window = new WizardWindow(wizard) { Owner = Application.Current?.MainWindow };
            return window.ShowDialog() == true;
        }
    }
}
