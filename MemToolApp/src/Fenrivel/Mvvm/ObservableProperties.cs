/*
 * Base for objects that report property changes. A derived setter calls SetValue or
 * SetDateTimeValue, which raises PropertyChanging, writes the caller's backing field, raises
 * PropertyChanged and returns true. If the value is equal, it does nothing and returns false. The
 * name defaults to the calling member via CallerMemberName. ForcePropertyChange makes every
 * assignment raise both events.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Fenrivel.Mvvm
{
    public class ObservableProperties : INotifyPropertyChanged, INotifyPropertyChanging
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
            // A null current value always counts as a change, so setting null over null still
            // raises both events. Otherwise Equals on the old value decides.
            if ((currentvalue == null) || !currentvalue.Equals(newvalue) || ForcePropertyChange)
            {
                OnPropertyChanging(name);
                currentvalue = newvalue;
                OnPropertyChanged(name);
                result = true;
            }
 
            return (result);
        }

        /// <summary>
        /// The same as above, with the property named by an expression such as () => this.Prop.
        /// </summary>
        protected bool SetValue<t>(ref t currentvalue, t newvalue, Expression<Func<t>> property)
        {
            // The expression body must be a plain member access such as this.Prop; any other shape
            // makes the cast throw InvalidCastException.
            return SetValue(ref currentvalue, newvalue, ((MemberExpression)property.Body).Member.Name);
        }

        protected bool SetDateTimeValue(ref DateTime currentvalue, DateTime newvalue, [CallerMemberName] string name = null)
        {
            // Years before MinYear become 1 January 1901, so DateTime.MinValue (year 1) is stored
            // as 1901-01-01.
            if (newvalue.Year < MinYear) newvalue = new DateTime(MinYear, 1, 1);

            bool result = false;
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
            // Clamps only the returned copy; the caller's field keeps whatever was stored.
            if (currentvalue.Year < MinYear) currentvalue = new DateTime(MinYear, 1, 1);
            return (currentvalue);
        }

                #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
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
