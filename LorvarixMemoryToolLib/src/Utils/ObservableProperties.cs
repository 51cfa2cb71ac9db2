/*
 * Base class for objects that report property changes: the Set helpers store a new value only when
 * it differs or when ForcePropertyChange is set, raising PropertyChanging before the assignment
 * and PropertyChanged after it, so handlers see the old value first and then the new one. Date
 * values earlier than MinYear are clamped on both set and get.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lorvarix.MemoryToolLib.Utils
{
    public class ObservableProperties : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public const int MinYear = 1901;
        protected bool ForcePropertyChange { get; set; } = false;

        protected bool SetValue<t>(ref t currentvalue, t newvalue, [CallerMemberName] string name = null)
        {
            bool ret = false;
            // A null current value always counts as a change, even when the new value is also
            // null; for value types the null test is never true.
            if(currentvalue == null || !currentvalue.Equals(newvalue) || ForcePropertyChange)
            {
                OnPropertyChanging(name);
                currentvalue = newvalue;
                OnPropertyChanged(name);
                ret = true;
            }
            return ret;
        }

        protected bool SetDateTimeValue(ref DateTime currentvalue, DateTime newvalue, [CallerMemberName] string name = null)
        {
            // Example: DateTime.MinValue (year 1) is stored as 1 January 1901, and the comparison
            // below uses that clamped value.
            if(newvalue.Year < MinYear)
            {
                newvalue = new DateTime(MinYear, 1, 1);
            }

            bool ret = false;
            if (!currentvalue.Equals(newvalue) || ForcePropertyChange)
            {
                OnPropertyChanging(name);
                currentvalue = newvalue;
                OnPropertyChanged(name);
                ret = true;
            }
            return ret;
        }

        protected DateTime GetDateTimeValue(DateTime currentvalue)
        {
            if (currentvalue.Year < MinYear)
            {
                currentvalue = new DateTime(MinYear, 1, 1);
            }
            return currentvalue;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName]string name = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        public event PropertyChangingEventHandler PropertyChanging;
        protected void OnPropertyChanging([CallerMemberName]string name = null)
        {
            this.PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(name));
        }
    }
}
