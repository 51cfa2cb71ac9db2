/*
 * Gives WPF user controls the same change-notification helpers as ObservableProperties. SetValue
 * and SetDateTimeValue raise PropertyChanging, write the backing field, raise PropertyChanged and
 * return true, but only when the value differs or ForcePropertyChange is set. SetDateTimeValue and
 * GetDateTimeValue clamp years below MinYear to 1 January 1901. No expression-based SetValue
 * overload exists here.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows.Controls;

namespace Fenrivel.Mvvm
{
    /// <summary>
    /// Only INotifyPropertyChanged is in the interface list, so PropertyChanging is reachable
    /// through this class type, not through INotifyPropertyChanging.
    /// </summary>
    public class ObservableUserControl : UserControl, INotifyPropertyChanged
    {
        public const int MinYear = 1901;

        protected bool ForcePropertyChange
        {
            get;
            set;
        }

        protected bool SetValue<t>(ref t currentvalue, t newvalue, [CallerMemberName] string name = null)
        {
            bool result = false;
            // A null old value counts as changed, so reference-type properties going from null to
            // null still notify.
            if ((currentvalue == null) || !currentvalue.Equals(newvalue) || ForcePropertyChange)
            {
                OnPropertyChanging(name);
                currentvalue = newvalue;
                OnPropertyChanged(name);
                result = true;
            }
 
            return (result);
        }

        protected bool SetDateTimeValue(ref DateTime currentvalue, DateTime newvalue, [CallerMemberName] string name = null)
        {
            if (newvalue.Year < MinYear) newvalue = new DateTime(MinYear, 1, 1);

            bool result = false;
            // The clamp runs first, so any pre-1901 input equals an already stored 1901-01-01 and
            // raises no events.
            if (!currentvalue.Equals(newvalue) || ForcePropertyChange)
            {
                OnPropertyChanging(name);
                currentvalue = newvalue;
                OnPropertyChanged(name);
                result = true;
            }
 
            return (result);
        }

        protected DateTime GetDateTimeValue(DateTime currentvalue)
        {
            if (currentvalue.Year < MinYear) currentvalue = new DateTime(MinYear, 1, 1);
            return (currentvalue);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        protected void OnPropertyChanging([CallerMemberName] string name = null)
        {
            if (PropertyChanging != null) PropertyChanging(this, new PropertyChangingEventArgs(name));
        }

        #endregion

    }
}
