/*
 * Hosts a WebView2 browser that loads a locations page from the local REST services port and
 * passes location selection both ways between that page and WPF. Page-to-host calls arrive through
 * a COM-visible object that script can reach as "asms2", which raises SelectedLocationChanged on
 * the dispatcher thread. Host-to-page calls run script functions defined by the page.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Windows.Controls;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

using ASMS2.BL;
using ASMS2.Common;

namespace ASMS2.UI.Panels
{
    public class WarehouseDiagram: UserControl
    {
        [ComVisible(true)]
        public class Asms2Module
        {
            internal WarehouseDiagram Diagram { get; set; }

            public async Task<bool> SelectLocation(int locationId)
            {
                // Returning to script first, then awaiting BeginInvoke, runs the event on the
                // control's UI thread; the task completes only after that handler has run.
                await Task.Yield();

                Action act = () => {
                    Diagram.OnSelectedLocationChanged(locationId);
                };

                await Diagram.Dispatcher.BeginInvoke(act);

                return true;
            }
        }

        private readonly WebView2 browser;

        public bool IsToLocation { get; internal set; }

        public event EventHandler<int> SelectedLocationChanged;
        internal void OnSelectedLocationChanged(int locationId) {
            SelectedLocationChanged?.Invoke(this, locationId);
        }

        public WarehouseDiagram()
        {
            browser = new WebView2();
            // The host object can only be added once CoreWebView2 exists, so it is registered in
            // this completion handler instead of in the constructor body.
            browser.CoreWebView2InitializationCompleted += (s, e) =>
            {
                browser.CoreWebView2.AddHostObjectToScript("asms2", new Asms2Module {
                    Diagram = this
                });
			};
			browser.Source = new Uri($"http://localhost:{ConfigManager.RestServicesPort}/html/Locations.html");

			Content = browser;
        }


        public void SetSelectedLocationId(int locationId)
        {
            // The script call is not awaited, so this returns before the page has applied the
            // selection.
            browser.ExecuteScriptAsync($"selectLocationId({locationId})");
        }

        public void Refresh()
        {
            browser.ExecuteScriptAsync($"refreshLocations()");
        }
    }
}
