/*
 * Wraps the control's existing content in a two-row grid built at initialization, with a
 * "Loading..." text in row 0 and the original content in row 1. Setting IsBusy gives the star
 * height to one row and zero height to the other, then pumps the dispatcher so the swap is drawn
 * before the calling code goes on. Exceptions from setup and pumping go to
 * ApplicationManager.ManageException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Sydevan.UI;

namespace ASMS2.UI.Controls
{
    public class BusyIndicator:UserControl
    {
        TextBlock waitMessage;
        Grid contentGrid;
        bool isbusy = false;
        public bool IsBusy
        {
            get
            {
                return isbusy;
            }
            set
            {
                isbusy = value;
                // Before OnInitialized builds the grid, only the flag is stored, and the grid it
                // builds starts with the message row at zero height.
                if (contentGrid != null)
                {

                    if (isbusy)
                    {
                        contentGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                        contentGrid.RowDefinitions[1].Height = new GridLength(0);
                        DoEvents();
                    }
                    else
                    {
                        contentGrid.RowDefinitions[0].Height = new GridLength(0);
                        contentGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                        DoEvents();
                    }
                }
            }
        }

        public static void DoEvents()
        {
            try
            {
                if (Application.Current != null && Application.Current.Dispatcher != null)
                {
                    // Invoking an empty action at Background priority waits until queued work of
                    // higher priority, such as layout and rendering, has run, so the new row
                    // heights show.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            try
            {
                base.OnInitialized(e);

                contentGrid = new Grid();
                RowDefinition rowdef = new RowDefinition();
                rowdef.Height = new GridLength(0);
                contentGrid.RowDefinitions.Add(rowdef);

                rowdef = new RowDefinition();
                rowdef.Height = new GridLength(1, GridUnitType.Star);
                contentGrid.RowDefinitions.Add(rowdef);
                waitMessage = new TextBlock();
                waitMessage.Margin = new Thickness(10);
                waitMessage.Text = "Loading...";
                contentGrid.Children.Add(waitMessage);
                Grid.SetRow(waitMessage, 0);

                ContentPresenter contentPresenter = new ContentPresenter();
                // The content set before initialization moves into the presenter first, because
                // Content is replaced by the grid two steps later.
                contentPresenter.Content = Content;
                contentGrid.Children.Add(contentPresenter);
                Grid.SetRow(contentPresenter, 1);
                Content = contentGrid;
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }
    }
}
