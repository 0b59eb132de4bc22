/*
 * Extends the WPF DatePicker so that opening the calendar with no date selected selects the
 * current date and time. It also adds a helper that clears the text box's watermark through
 * reflection. It implements INotifyPropertyChanged with a string-based raise method, separate from
 * the dependency-property change override.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Reflection;
using System.ComponentModel;
using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.App
{
    public class EvratraDatePicker : DatePicker, INotifyPropertyChanged
    {
        private bool regTextChanged = false;

        public EvratraDatePicker()
            :
            base()
        {
            this.CalendarOpened += new RoutedEventHandler(EvratraDatePicker_CalendarOpened);
        }

        void EvratraDatePicker_CalendarOpened(object sender, RoutedEventArgs e)
        {
            // The selected value carries the time of day from DateTime.Now, not midnight.
            if (this.SelectedDate.HasValue == false)
                this.SelectedDate = DateTime.Now;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        protected void SetWatermark()
        {
            try
            {
                // _textBox and Watermark are non-public members of the WPF controls found by name;
                // if the field lookup returns null the method does nothing, and any failure, such
                // as a null text box, is caught and logged.
                FieldInfo fi = typeof(DatePicker).GetField("_textBox", BindingFlags.Instance | BindingFlags.NonPublic);
                if (fi != null)
                {
                    System.Windows.Controls.Primitives.DatePickerTextBox dpt =
                        (System.Windows.Controls.Primitives.DatePickerTextBox)fi.GetValue(this);

                    if (regTextChanged == false)
                    {
                        regTextChanged = true;
                    }

                    PropertyInfo pi = typeof(System.Windows.Controls.Primitives.DatePickerTextBox).GetProperty("Watermark",
                        BindingFlags.Instance | BindingFlags.NonPublic);

                    // Only writes when the current watermark is non-empty, so repeat calls leave
                    // the property untouched.
                    if (pi != null && pi.GetValue(dpt, null).ToString().Equals("") == false)
                    {
                        pi.SetValue(dpt, "", null);
                    }
                }
            }
            catch (Exception e)
            {
                LLog.ErrorException(e.Message, e);
            }
        }

        #region PropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
