/*
 * Holds undoable actions as a stack and raises PropertyChanged for CanDo after each push, pop or
 * clear done through its own wrapper methods, so bound controls can enable or disable themselves.
 * The inherited Push, Pop and Clear raise no notification. ActionText raises its own change event
 * when set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Evratra.Secretary.App
{
    class ActionStack : Stack<IAction>, INotifyPropertyChanged
    {
        public String actionText;
        
        public ActionStack() : base()
        {
        }

        public void PushAction(IAction action)
        {
            base.Push(action);
            SetCanDo();
        }

        public IAction PopAction()
        {
            // Stack.Pop throws InvalidOperationException on an empty stack before any notification
            // is raised, so read CanDo first.
            IAction t = base.Pop();
            SetCanDo();
            return t;
        }

        public void ClearActions()
        {
            base.Clear();
            SetCanDo();
        }

        private void SetCanDo()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("CanDo"));
        }

        public bool CanDo
        {
            get
            {
                // False for an empty stack and true with one or more stored actions.
                return this.Count > 0;
            }
        }

        public String ActionText
        {
            get { return actionText; }
            set { actionText = value; 

                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ActionText"));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
