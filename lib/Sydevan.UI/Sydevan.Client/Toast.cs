/*
 * Shows a notification card in a popup at the bottom right of the main window, with the caption
 * coloured by severity. Each new card sits above the cards still open, using a running offset that
 * the class keeps between calls. A DispatcherTimer closes each card after the duration. When the
 * last open card closes, the offset returns to zero, so the next card starts at the bottom again.
 * All of this runs inside Dispatcher.Invoke, so the list and the offset are only changed on the UI
 * thread, and the timer ticks there too.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace Sydevan.Client
{
    /// <summary>
    /// Small notifications at the bottom right of the main window, stacked upwards, that close themselves after a few seconds.
    /// </summary>
    public class Toast
    {
        private const double Margin = 12;
        private static readonly TimeSpan mDuration = TimeSpan.FromSeconds(5);

        private readonly List<Popup> mOpen = new List<Popup>();
        private double mNextOffset;

        public static Toast Default { get; } = new Toast();

        public void Error(string message, string caption)
        {
            Show(message, caption, Brushes.Firebrick);
        }

        public void Info(string message, string caption)
        {
            Show(message, caption, Brushes.SeaGreen);
        }

        public void Warning(string message, string caption)
        {
            Show(message, caption, Brushes.DarkOrange);
        }

        private void Show(string message, string caption, Brush accent)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The offset is captured now, so this card's placement callback keeps using it
                // even after mNextOffset moves on for later cards.
                double above = mNextOffset;
                StackPanel text = new StackPanel();
                text.Children.Add(new TextBlock { Text = caption, FontWeight = FontWeights.Bold, Foreground = accent });
                text.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) });
                Border card = new Border
                {
                    Child = text,
                    Width = 320,
                    Padding = new Thickness(10),
                    Background = Brushes.White,
                    BorderBrush = accent,
                    BorderThickness = new Thickness(4, 1, 1, 1)
                };
                Popup popup = new Popup
                {
                    Child = card,
                    PlacementTarget = Application.Current.MainWindow,
                    Placement = PlacementMode.Custom,
                    AllowsTransparency = true,
                    PopupAnimation = PopupAnimation.Fade,
                    CustomPopupPlacementCallback = (popupSize, targetSize, offset) => new[]
                    {
                        new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width - Margin, targetSize.Height - popupSize.Height - Margin - above), PopupPrimaryAxis.None)
                    }
                };
                DispatcherTimer timer = new DispatcherTimer { Interval = mDuration };
                timer.Tick += (sender, e) =>
                {
                    // Stopping the timer at once makes each card close exactly once.
                    timer.Stop();
                    popup.IsOpen = false;
                    mOpen.Remove(popup);
                    // Gaps left by cards that closed early are not reclaimed while others stay
                    // open; the offset only resets once every card has gone.
                    if (mOpen.Count == 0)
                    {
                        mNextOffset = 0;
                    }
                };
                mOpen.Add(popup);
                popup.IsOpen = true;
                // The next card starts this card's height plus half a margin higher; an 80-high
                // card at offset 0 gives 86.
                mNextOffset = above + card.ActualHeight + Margin / 2;
                timer.Start();
            });
        }
    }
}
