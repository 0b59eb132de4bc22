using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Evratra.Secretary.Search;
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Hint for ticking and unticking search criteria; shown only while triggered and the pane is
    /// focused, and placed just below the last list item.
    /// </summary>
    class TickUntickTip : FunctionTip
    {
        /// <summary>
        /// Set by RunTriggerActions and cleared by RunCloseActions; while false, focus and size
        /// changes leave the view untouched.
        /// </summary>
        private bool toShow = false;

        PaneFocus focus;
        ListBox listBox;
        Canvas tipsCanvas;
        
        public TickUntickTip(Canvas tipsCanvas, ListBox panel, PaneFocus focus)
        {
            Name = "TickUntick";

            IsLearnt = FunctionTipState.IsLearnt(Name);

            listBox = panel;
            Priority = 9;

            FunctionTipView view = new FunctionTipView();

            tipsCanvas.Children.Add(view);
            this.tipsCanvas = tipsCanvas;
                       
            panel.SizeChanged += new SizeChangedEventHandler(panel_SizeChanged);
            this.View = view;
            this.focus = focus;

            focus.State.PropertyChanged += new PropertyChangedEventHandler(State_PropertyChanged);
            FunctionTipTriggered += new FunctionTipTriggered(TickUntickTip_FunctionTipTriggered);
        }

        void TickUntickTip_FunctionTipTriggered()
        {
            // Another tip of higher priority has become current, so this one withdraws.
            if (CurrentPriority > Priority)
            {
                RunCloseActions();
            }
        }
        

        void State_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetToState();
            SetViewPos();
        }

        private void SetToState()
        {
            if (toShow)
            {
                if (focus.State.IsFocused)
                {
                    View.Appear();
                }
                else
                {
                    View.Disappear();
                }
            }
        }

        void panel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetViewPos();
        }
        
        private void SetViewPos()
        {
            if (toShow)
            {
                double top = 0;
                // Each list item is taken as 25 units tall, so 4 items put the hint at top 100.
                double newtop = 25 * listBox.Items.Count;
                double bottom = listBox.ActualHeight - 40;
                // The hint is hidden when it would fall within 40 units of the list's bottom edge
                // or the pane loses focus.
                if (newtop < bottom && focus.State.IsFocused)
                {
                    top = newtop;
                    View.SetValue(Canvas.TopProperty, top);
                    // The highlight is offset back up by top - 25, so it covers the last item's
                    // row.
                    View.SetHighlight(6, 0 - top + 25, 19, top - 25);
                    View.Appear();
                }
                else
                {
                    View.Disappear();
                }
            }
        }


        public override void RunTriggerActions()
        {
            // A tip of higher priority is already showing; this one stays hidden.
            if (CurrentPriority > Priority)
            {
                return;
            }      

            toShow = true;
            // The tip is made current before positioning, so the priority checks elsewhere see it.
            SetCurrent(this, Priority);
            SetToState();
            SetViewPos();            
            View.SetText("\nTick/Untick to refine results of Matches.\nRight click -> Remove to remove criteria");
        }

        public override void RunCloseActions()
        {            
            toShow = false;
            UnSetCurrent(this);
            View.Disappear();            
        }
    }
}
