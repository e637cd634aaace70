/*
 * A window that collects a licence file path and a product licence, with a browse dialog to fill
 * in the path. Load creates an activation from both fields and the version date given to the
 * constructor, then reads Default, which that call replaces. If the licence is loaded, setting
 * DialogResult closes the window. Otherwise a localized message appears in the status line and the
 * window stays open. Close is the cancel button, so it closes the window without a result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Sydevan.Asms2.Localization;
using Sydevan.SydevanLibrary.SydevanInfo;

namespace Sydevan.UI
{
    /// <summary>
    /// Lets the user pick a licence file (.alx) and a product licence and load them; the window closes
    /// once a licence is loaded and otherwise says it was refused.
    /// </summary>
    public class LicenseSelector : Window
    {
        /// <summary>
        /// The application name passed to the licence loader along with the file.
        /// </summary>
        private const string App = "ASMS2";

        private readonly DateTime mVersionDate;
        private readonly TextBox mAlxPath = new TextBox { Margin = new Thickness(4) };
        private readonly TextBox mProductLicense = new TextBox { Margin = new Thickness(4) };
        private readonly TextBlock mStatus = new TextBlock { Foreground = Brushes.Firebrick, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) };

        public LicenseSelector(DateTime versionDate, string alxPath, string productLicense)
        {
            mVersionDate = versionDate;
            // Null arguments become empty text.
            mAlxPath.Text = alxPath ?? "";
            mProductLicense.Text = productLicense ?? "";
            Title = Languages.GetLocalizedString("licenseInfo");
            Width = 520;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            Button browse = new Button { Content = Languages.GetLocalizedString("browseButton"), Margin = new Thickness(4), MinWidth = 80 };
            // IsDefault makes Enter run Load; IsCancel makes Escape and Close end the dialog
            // without a result.
            Button load = new Button { Content = Languages.GetLocalizedString("loadLicenseButton"), Margin = new Thickness(4), MinWidth = 80, IsDefault = true };
            Button close = new Button { Content = Languages.GetLocalizedString("closeButton"), Margin = new Thickness(4), MinWidth = 80, IsCancel = true };
            browse.Click += (s, e) => Browse();
            load.Click += (s, e) => Load();

            DockPanel file = new DockPanel();
            // Browse is docked right before the path is added, so the path box, as the last child,
            // fills the remaining width.
            DockPanel.SetDock(browse, Dock.Right);
            file.Children.Add(browse);
            file.Children.Add(mAlxPath);

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(load);
            buttons.Children.Add(close);

            StackPanel panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(new TextBlock { Text = Languages.GetLocalizedString("licenseFile"), Margin = new Thickness(4, 4, 4, 0) });
            panel.Children.Add(file);
            panel.Children.Add(new TextBlock { Text = Languages.GetLocalizedString("productLicense"), Margin = new Thickness(4, 4, 4, 0) });
            panel.Children.Add(mProductLicense);
            panel.Children.Add(mStatus);
            panel.Children.Add(buttons);
            Content = panel;
        }

        private void Browse()
        {
            // The dialog starts at the current path; cancelling leaves the path unchanged.
            OpenFileDialog dialog = new OpenFileDialog { Filter = "License (*.alx)|*.alx|All files (*.*)|*.*", FileName = mAlxPath.Text };
            if (dialog.ShowDialog(this) == true)
            {
                mAlxPath.Text = dialog.FileName;
            }
        }

        private void Load()
        {
            // The returned activation is ignored: this call disposes the previous Default and puts
            // the new activation in its place, so Default is the one to check. The product licence
            // text is passed along but nothing activates it here.
            ProductLicenseActivation.CreateProductLicenseActivation(mAlxPath.Text, App, mProductLicense.Text, mVersionDate, true);
            if (ProductLicenseActivation.Default.IsLoaded)
            {
                // Setting DialogResult closes the window; this needs the window to have been
                // opened with ShowDialog, since WPF throws otherwise.
                DialogResult = true;
            }
            else
            {
                mStatus.Text = Languages.GetLocalizedString("licenseRefused");
            }
        }
    }
}
