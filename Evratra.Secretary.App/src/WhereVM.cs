using System.ComponentModel;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// What the pane's Where button shows: the display of the context the pane's document came
    /// from ("" when none).
    /// </summary>
    public class WhereVM : INotifyPropertyChanged
    {
        private object displayStr = "";

        public WhereVM(PaneState state)
        {
            State = state;
        }

        public PaneState State { get; private set; }

        public object DisplayStr
        {
            get { return displayStr; }
            set
            {
                displayStr = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("DisplayStr"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
