/*
 * Base control for the app's panes. Child content written in XAML is sent into an inner
 * ContentControl, and the pane exposes a focus object. It also offers helpers that attach
 * event-driven animations and that run delegates on a UI dispatcher, either queued or waiting.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Child content written in XAML goes to InnerContent, which forwards it to the content field.
    /// </summary>
    [ContentProperty("InnerContent")]
    public class BasePane : UserControl
    {
        #region ADelegate
        protected delegate void ADelegate();
        #endregion

        #region Constructors

        public BasePane()
        {
        }
        #endregion

        #region Methods

        #region AddVisualEffects
        /// <summary>
        /// Adds a trigger that animates the named double property of this control to toValue over
        /// the given milliseconds each time rEvent is raised. For example, MouseEnter, 1.0, 200,
        /// "Opacity" fades the pane in over 200 ms. No From value is set, so each run starts at the
        /// current value, and every call adds a further trigger.
        /// </summary>
        protected void AddVisualEffect(RoutedEvent rEvent, double toValue, int milliseconds, string property)
        {
            EventTrigger trigger = new EventTrigger(rEvent);

            Storyboard sb = new Storyboard();

            DoubleAnimation anim = new DoubleAnimation(toValue, new Duration(new TimeSpan(0, 0, 0, 0, milliseconds)));

            sb.Children.Add(anim);

            Storyboard.SetTargetProperty(anim, new PropertyPath(property));

            BeginStoryboard begin = new BeginStoryboard();

            begin.Storyboard = sb;

            trigger.Actions.Add(begin);

            this.Triggers.Add(trigger);

        }
        #endregion AddVisualEffects


        #region Run
        /// <summary>
        /// Queues d on this control's dispatcher and returns at once, even on the UI thread, so d
        /// runs after the current work.
        /// </summary>
        protected void Run(ADelegate d, DispatcherPriority priority)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(priority, d);
            }
            else
            {
                // USE THE DISPATCHER THREAD
                this.Dispatcher.BeginInvoke(priority, d);
            }
        }

        /// <summary>
        /// Runs d on the application's dispatcher and blocks the caller until d has finished.
        /// </summary>
        protected void RunImmd(ADelegate d, DispatcherPriority priority)
        {
            Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                dispatcher.Invoke(priority, d);
            }
            else
            {
                dispatcher.Invoke(priority, d);
            }
        }

        #endregion Run

        #endregion Methods

        #region Properties
        /// <summary>
        /// The constructor assigns none of these fields. InnerContent needs content to be set
        /// before XAML content arrives, or it throws a NullReferenceException.
        /// </summary>
        protected Grid layout;
        protected ContentControl content;

        protected PaneFocus panefocus;
        #endregion Properties

        #region FocusProperty
        public object InnerContent
        {
            get { return content.Content; }
            set { content.Content = value; }
        }

        public PaneFocus PaneFocus
        {
            get
            {
                return panefocus;
            }
        }
    
        #endregion FocusProperty
    }
}
