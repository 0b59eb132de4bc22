/*
 * Tip that tells the user to type to find words in a document, tied to one pane and its focus
 * state. Once triggered it is drawn on the shared tips canvas and shown only while the focus state
 * is activated and the pane is wider than 300 pixels. That check reruns whenever the pane resizes
 * or the focus state changes. Closing clears the show flag, so later changes leave the tip hidden.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Evratra.Secretary.App
{
    class FindTextTip : FunctionTip
    {   
        private bool toShow;
        private PaneFocus focus;
        private Canvas tipsCanvas;
        private Pane pane;

        /// <summary>
        /// Learnt status is looked up by tip name, so Name is set first; the view joins the tips
        /// canvas here, before the tip is ever triggered.
        /// </summary>
        public FindTextTip(Canvas tipsCanvas, PaneFocus focus,Pane pane)
        {
            Name = "FindText";
            IsLearnt   = FunctionTipState.IsLearnt(Name);
            Priority   = 8;

            FunctionTipView view = new FunctionTipView();
            tipsCanvas.Children.Add(view);
            this.tipsCanvas = tipsCanvas;
            View       = view;
            this.focus = focus;
            this.pane  = pane;
            pane.SizeChanged += new SizeChangedEventHandler(pane_SizeChanged);
            focus.State.PropertyChanged += new PropertyChangedEventHandler(State_PropertyChanged);
            FunctionTipTriggered += new FunctionTipTriggered(FindTextTip_FunctionTipTriggered);
        }

        void FindTextTip_FunctionTipTriggered()
        {      
        }

        void pane_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetToState();
        }

        void State_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {   
            SetToState();
        }

        void SetToState()
        {
            // Before a trigger or after a close, state changes are ignored and the view keeps its
            // last visibility.
            if (toShow)
            {   
                if (focus.State.IsActivated && pane.ActualWidth>300)
                {
                    View.Appear();
                } else
                {
                    View.Disappear();
                }
            }
        }

        public override void RunTriggerActions()
        {
            TriggerHard();
        }

        public void TriggerHard()
        {   
            toShow = true;
            View.SetValue(Canvas.TopProperty, -38D);
            View.SetPoint(0, 38);
            View.SetText("Type to find words within this document");
            SetToState();
        }
        
        public override void RunCloseActions()
        {
            toShow = false;
            View.Disappear();
        }   

        /// <summary>
        /// Same as RunCloseActions but hides through DisappearDelayed instead of Disappear.
        /// </summary>
        public override void RunCloseActionsDelayed()
        {
            toShow = false;
            View.DisappearDelayed();
        }
       }
}
