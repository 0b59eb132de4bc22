using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
namespace Evratra.Secretary.App
{
    /// <summary>
    /// Tip for the command entry. It shows only while requested, the pane has focus and the pane is
    /// bigger than 320x110.
    /// </summary>
    class CommandEntryTip: FunctionTip
    {
        private bool toShow=false;
        private PaneFocus focus = null;
        private Canvas tipsCanvas=null;
        private Pane pane = null;
        
        public string InstanceText
        {
            get;
            set;
        }

        public CommandEntryTip(Canvas tipsCanvas, PaneFocus focus, Pane pane) 
        {
            this.Name = "CommandEntry";
            this.IsLearnt = FunctionTipState.IsLearnt(this.Name);
            this.Priority = 9;
            FunctionTipView fTip = new FunctionTipView();
            tipsCanvas.Children.Add(fTip);
            this.tipsCanvas = tipsCanvas;
            View = fTip;
            this.focus = focus;
            this.pane = pane;
            pane.SizeChanged += new SizeChangedEventHandler(pane_SizeChanged);
            focus.State.PropertyChanged += new PropertyChangedEventHandler(State_PropertyChanged);
            FunctionTipTriggered += new FunctionTipTriggered(CommandEntryTip_FunctionTipTriggered);
        }

        /// <summary>
        /// Another tip with a higher priority has taken over, so this one closes.
        /// </summary>
        void CommandEntryTip_FunctionTipTriggered()
        {
            if (CurrentPriority > Priority)
            {
                RunCloseActions();
            }
        }

        private void pane_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetToState();
        }

        private void State_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetToState();
        }

        private void SetToState()
        {
            if (toShow)
            {
                if (focus.State.IsFocused && (pane.ActualHeight > 110.0) && (pane.ActualWidth > 320.0))
                {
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
            // A tip with a higher priority is showing, so this one stays hidden.
            if (CurrentPriority > Priority) return;
            toShow = true;
            SetCurrent(this, Priority);
            // Set 38 units above the pane, so the tip sits over the entry line.
            View.SetValue(Canvas.TopProperty, -38.0);
            View.SetPoint(0, 38.0);
            if (InstanceText != null)
            {
                View.SetText(InstanceText);
                // A custom text is used only once; the next trigger falls back to the default
                // text.
                InstanceText = null;
            }
            else
            {
                View.SetText("Enter more phrases to refine results");
            }
            SetToState();    
        }

        public override void RunCloseActions()
        {
            this.toShow = false;
            UnSetCurrent(this);
            View.Disappear();
        }       
    }
}
