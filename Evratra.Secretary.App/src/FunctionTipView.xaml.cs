using System;
using System.Windows.Controls;
using System.Windows.Threading;
using Evratra.Secretary.BlackBox;
using System.Threading;
using System.Windows;

namespace Evratra.Secretary.App
{
    public partial class FunctionTipView : UserControl
    {
        public FunctionTipView()
        {
            this.InitializeComponent();
            Visibility = Visibility.Collapsed;
        }

        public void Appear()
        {
            Visibility = Visibility.Visible;
            SetValue(UIElement.OpacityProperty, 1.0);
        }

        public void Disappear()
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Hides the tip after one second on a fresh thread; a later Appear within that second is
        /// still undone when the timer fires.
        /// </summary>
        public void DisappearDelayed()
        {
            Thread t = new Thread(()=>
                {
                    Thread.Sleep(1000);
                    RunImmd(() =>
                    {
                        try
                        {
                            Visibility = Visibility.Collapsed;
                        }
                        catch (Exception e)
                        {
                            LLog.ErrorException(e.Message, e);
                        }
                    }, DispatcherPriority.Send);
                }
            );
            t.Start();
        }

        public void SetText(string text)
        {
            // The leading spaces leave room on the left of the tip text.
            Tip.Text = "        "+text;
        }

        /// <summary>
        /// Only shows the pointer; x and y are not used.
        /// </summary>
        public void SetPoint(double x, double y)
        {
            Pointer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Draws a box at x,y and links it to the tip at the canvas origin with a horizontal line
        /// to the box's middle height and a vertical line along x=0.
        /// </summary>
        public void SetHighlight(double x, double y, double width, double height)
        {
            Pointer.Visibility = Visibility.Collapsed;
            HighlightRect.SetValue(Canvas.LeftProperty, x);
            HighlightRect.Width = width;
            HighlightRect.SetValue(Canvas.TopProperty, y);
            HighlightRect.Height = height;

            HorizontalLine.SetValue(Canvas.LeftProperty, 0.0);
            HorizontalLine.Width = x;
            HorizontalLine.SetValue(Canvas.TopProperty, y + height / 2);
            HorizontalLine.Height = 2.0;

            // The vertical line grows down when the box is below the origin and up when it is
            // above. Example: y=-50, height=20 gives top -37 and height 37.
            if (y >= 0)
            {
                VerticalLine.SetValue(Canvas.LeftProperty, 0.0);
                VerticalLine.Width = 2.0;
                VerticalLine.SetValue(Canvas.TopProperty, 3.0);
                VerticalLine.Height = y + height / 2 - 3;
            }
            else
            {
                VerticalLine.SetValue(Canvas.LeftProperty, 0.0);
                VerticalLine.Width = 2.0;
                VerticalLine.SetValue(Canvas.TopProperty, y + height / 2 + 3);
                VerticalLine.Height = -y - height / 2 - 3.0;
            }
        }

        public event FunctionTipClosed FunctionTipClosed;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (FunctionTipClosed != null) FunctionTipClosed();
        }

        protected delegate void ADelegate();

        protected void Run(ADelegate d, DispatcherPriority priority)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(priority, d);
            }
            else
            {
                dispatcher.BeginInvoke(priority, d);
            }

        }

        protected void RunImmd(ADelegate d, DispatcherPriority priority)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                dispatcher.Invoke(priority, d);
            }
            else
            {
                dispatcher.Invoke(priority, d);
            }

        }
    }
    
}
