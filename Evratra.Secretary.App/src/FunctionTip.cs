/*
 * Base for usage tips. Trigger shows a tip only when it is not yet learnt or tips are forced on,
 * and only while it is neither tried nor closed; subclasses supply what showing and closing do.
 * Marking a tip tried or closed records a count in FunctionTipState under its name and closes it,
 * and a close raised by the view goes through the same IsClosed path. Static fields hold a current
 * tip and priority shared by all tips.
 */
using System;
using System.Windows.Controls;

namespace Evratra.Secretary.App
{   
    abstract class FunctionTip
    {
        /// <summary>
        /// Key under which FunctionTipState looks up and stores this tip's counts; subclasses set
        /// it in their constructors.
        /// </summary>
        protected String Name;

        private int priority;
        private bool isLearnt;
        private bool isTried;
        private bool isClosed;
        private FunctionTipView view;

        /// <summary>
        /// Shared by every tip; SetCurrent replaces both, while UnSetCurrent only resets the
        /// priority to 0.
        /// </summary>
        protected static FunctionTip CurrentTip;
        protected static int CurrentPriority = 0;

        private static FunctionTipTriggered functionTipTriggered;

        public static event FunctionTipTriggered FunctionTipTriggered
        {
            add { lock (typeof(FunctionTip)) { functionTipTriggered += value; } }
            remove { lock (typeof(FunctionTip)) { functionTipTriggered -= value; } }
        }

        public abstract void RunTriggerActions();
        public abstract void RunCloseActions();

        /// <summary>
        /// Resets only the in-memory flags; counts already recorded in FunctionTipState are
        /// untouched.
        /// </summary>
        public void ClearFlags()
        {
            isLearnt = isTried = isClosed = false;
        }

        /// <summary>
        /// FunctionTipTriggered subscribers are notified after the subclass actions run, and only
        /// when the tip was actually shown.
        /// </summary>
        public void Trigger()
        {
            if (!isLearnt || FunctionTipState.IsTipsForceOn())
            {
                if (!isTried && !IsClosed)
                {   
                    RunTriggerActions();   
                    if (functionTipTriggered != null) functionTipTriggered();
                }
            }
        }

        public void Close()
        {   
            RunCloseActions();
        }

        public void SetCurrent(FunctionTip tip, Int32 Priority)
        {
            CurrentTip = tip;
            CurrentPriority = Priority;
        }

        /// <summary>
        /// CurrentTip keeps pointing at the tip; only the priority drops to 0, and only when this
        /// tip is the current one.
        /// </summary>
        public void UnSetCurrent(FunctionTip tip)
        {
            if (CurrentTip == tip)
                CurrentPriority = 0;
        }

        /// <summary>
        /// Like the IsTried setter, but closes through RunCloseActionsDelayed and not through
        /// Close.
        /// </summary>
        public void SetIsTriedDelayed(bool value)
        {
            FunctionTipState.IncTriedDayCount(Name);
            isTried = value;
            RunCloseActionsDelayed();
        }

        public virtual void RunCloseActionsDelayed()
        {
        }

        public int Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        public bool IsLearnt
        {
            get { return isLearnt; }
            set { isLearnt = value; }
        }

        public bool IsTried
        {
            get { return isTried; }
            // The tried count is bumped even when the value is false; only true closes the tip.
            set 
            { 
                FunctionTipState.IncTriedDayCount(Name);
                isTried = value;
                if (isTried) Close();
            }
        }

        public bool IsClosed
        {
            get { return isClosed; }
            set 
            {
                // The closed count is bumped on every assignment; only true runs the close
                // actions.
                FunctionTipState.IncClosedCount(Name);
                isClosed = value;
                if (isClosed) Close(); 
            }
        }

        public FunctionTipView View
        {
            get { return view; }
            // Each assignment subscribes to the new view's close event, so a close from the view
            // sets IsClosed, which counts it and runs RunCloseActions.
            set 
            { 
                view = value;
                view.FunctionTipClosed += new FunctionTipClosed(view_FunctionTipClosed);
            }
        }

        private void view_FunctionTipClosed()
        {
            IsClosed = true;
        }
    }

}
