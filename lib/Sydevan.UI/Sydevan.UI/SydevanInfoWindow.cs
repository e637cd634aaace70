/*
 * Builds a fixed-size about window from a SydevanInfo: the program's name in bold, its version and
 * build date, and then either the licence date or a no-licence note, all stacked above a close
 * button. Every caption comes from the localized strings.
 */
using System.Windows;
using System.Windows.Controls;
using Sydevan.Asms2.Localization;
using Sydevan.SydevanLibrary.SydevanInfo;

namespace Sydevan.UI
{
    /// <summary>
    /// The about box: the program's name, version and build date, and the state of its licence.
    /// </summary>
    public class SydevanInfoWindow : Window
    {
        public SydevanInfoWindow(SydevanInfo info)
        {
            Title = Languages.GetLocalizedString("licenseInfo");
            // Sizing to the content and forbidding resizing make the window exactly as big as its
            // labels.
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Only a loaded activation has a licence date to show; otherwise the localized
            // no-licence text takes its line.
            string licence = info.Activation.IsLoaded
                ? Languages.GetLocalizedString("licenseDate") + ": " + info.Activation.LicenseDate.ToShortDateString()
                : Languages.GetLocalizedString("noLicenseLoaded");
            // Both Escape and Enter press this button, and as the cancel button it closes a window
            // shown with ShowDialog.
            Button close = new Button { Content = Languages.GetLocalizedString("closeButton"), MinWidth = 80, Margin = new Thickness(4), IsCancel = true, IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right };

            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = info.EntryAssemblyName.Name, FontWeight = FontWeights.Bold, Margin = new Thickness(4) });
            panel.Children.Add(new TextBlock { Text = Languages.GetLocalizedString("version") + ": " + info.EntryAssemblyName.Version, Margin = new Thickness(4) });
            panel.Children.Add(new TextBlock { Text = Languages.GetLocalizedString("buildDate") + ": " + info.CompileDateFromEntryAssembly, Margin = new Thickness(4) });
            panel.Children.Add(new TextBlock { Text = licence, Margin = new Thickness(4) });
            panel.Children.Add(close);
            Content = panel;
        }
    }
}
