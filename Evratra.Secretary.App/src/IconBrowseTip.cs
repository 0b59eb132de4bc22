using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Tip for the Browse list: a click on a folder's icon opens the folder. It frames the icons of
    /// the rows HighlightStart to HighlightEnd (end excluded) and shows only while Browse is focused.
    /// </summary>
    class IconBrowseTip : FunctionTip
    {
        private const double RowHeight = 18;

        private bool toShow = false;
        private PaneFocus focus;
        private ResultsView list;
        private Canvas tipsCanvas;

        public int HighlightStart { get; set; }
        public int HighlightEnd { get; set; }

        public IconBrowseTip(Canvas tipsCanvas, ResultsView list, PaneFocus focus)
        {
            Name = "IconBrowse";
            IsLearnt = FunctionTipState.IsLearnt(Name);
            Priority = 7;

            FunctionTipView view = new FunctionTipView();
            tipsCanvas.Children.Add(view);
            this.tipsCanvas = tipsCanvas;
            View = view;
            this.focus = focus;
            this.list = list;

            list.SizeChanged += new SizeChangedEventHandler(list_SizeChanged);
            focus.State.PropertyChanged += new PropertyChangedEventHandler(State_PropertyChanged);
            FunctionTipTriggered += new FunctionTipTriggered(IconBrowseTip_FunctionTipTriggered);
        }

        void IconBrowseTip_FunctionTipTriggered()
        {
            if (CurrentPriority > Priority) RunCloseActions();
        }

        void list_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetViewPos();
        }

        void State_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetViewPos();
        }

        private void SetViewPos()
        {
            if (!toShow) return;

            int rows = HighlightEnd - HighlightStart;
            // The tip sits below the framed rows, at the icon column of the list.
            double top = RowHeight * HighlightEnd + 4;
            if (rows <= 0 || !focus.State.IsFocused || !list.IsVisible || top > list.ActualHeight - 30)
            {
                View.Disappear();
                return;
            }

            Point origin = list.TranslatePoint(new Point(0, 0), tipsCanvas);
            double left = origin.X + DataVMColumns.GetDataVMColumns().ColumnAIconLeft - 3;
            View.SetValue(Canvas.LeftProperty, left);
            View.SetValue(Canvas.TopProperty, origin.Y + top);
            View.SetHighlight(0, -4 - RowHeight * rows, 22, RowHeight * rows);
            View.Appear();
        }

        public override void RunTriggerActions()
        {
            if (CurrentPriority > Priority) return;

            toShow = true;
            SetCurrent(this, Priority);
            View.SetText("Click a folder's icon to open it");
            SetViewPos();
        }

        public override void RunCloseActions()
        {
            toShow = false;
            UnSetCurrent(this);
            View.Disappear();
        }
    }
}
