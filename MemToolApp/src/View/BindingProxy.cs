using System.Windows;

namespace MemToolApp.View
{
    /// <summary>
    /// Deriving from Freezable lets an instance placed in resources pick up the inherited
    /// DataContext, so bindings can reach data from elements outside the visual tree.
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable requires this override to create fresh instances when the object is cloned.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        // Using a DependencyProperty as the backing store for Data.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata());
    }
}
