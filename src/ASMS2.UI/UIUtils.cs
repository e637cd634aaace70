/*
 * Static helpers for modal prompts and for creating an embedded WebView2 browser.
 */
using Sydevan.UI.Modal;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Windows;


namespace ASMS2.UI
{
    public class Utils
    {
        public static string PromptForString(string title, string message, string defaultValue = null)
        {
            // Dialog.GetString takes the message before the title, the reverse of this method's
            // parameters.
            return Dialog.GetString(message, title, defaultValue, false);
        }

        public static bool PromptForConfirmation(string title, string message)
        {
            bool result = false;
            // Runs the dialog synchronously on the main window's dispatcher, so callers on other
            // threads still receive the answer captured in result.
            ApplicationManager.MainWindow.Dispatcher.Invoke(
                new Action(() => { result = Dialog.GetConfirmation(title, message); })
            );
            return result;
        }


        
        public static FrameworkElement CreateBrowser(string url)
        {         
            // new Uri throws for a null or relative url string.
            return new WebView2()
            {
                Source = new Uri(url)
            };       
        }
    }
}
