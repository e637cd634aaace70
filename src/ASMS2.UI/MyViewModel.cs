/*
 * Holds two DevExpress POCO view models used for notifications, and a static toast helper.
 * ShowToast picks the toast kind from the caption, ignoring case and accepting English or French
 * words, and plays the exclamation sound for errors and warnings. The instance Show overloads
 * route to it, with "OK" as the default caption.
 */
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Media;
using System.Windows.Media;
using DevExpress.Mvvm;
using Sydevan.Client;

namespace ASMS2.UI
{
    [POCOViewModel]
    public class CustomNotificationViewModel
    {
        public virtual string Caption { get; set; }
        public virtual string Content { get; set; }
        public Brush Border { get; set; }
        public Brush Background { get; set; }
        public Brush CaptionBrush { get; set; }
        public Brush ContentBrush { get; set; }
        public SystemSound Sound { get; set; }
    }

    [POCOViewModel]
    public class MyViewModel
    {
        public string MyString { get; set; }
        public void Show(string message)
        {
            Show(message, "OK");
        }
        [ServiceProperty(Key = "ServiceWithCustomNotifications")]
        protected virtual INotificationService CustomNotificationService { get { return null; } }
        public void Show(string message, string caption)
        {
            ShowToast(message, caption);
        }
        public static void ShowToast(string message, string caption)
        {
            // A null or blank caption becomes "Information" and so gives an info toast.
            if (string.IsNullOrWhiteSpace(caption))
            {
                caption = "Information";
            }
            switch (caption.ToUpper())
            {
                case "ERROR":
                case "ERREUR":
                    Toast.Default.Error(message, caption);
                    System.Media.SystemSounds.Exclamation.Play();
                    break;
                case "INFORMATION":
                case "OK":
                case "SUCCES":
                case "SUCCESS":
                    Toast.Default.Info(message, caption);
                    break;
                // Any other caption, such as "Warning", gives a warning toast with sound.
                default:
                    Toast.Default.Warning(message, caption);
                    System.Media.SystemSounds.Exclamation.Play();
                    break;
            }
        }
    }
}
