/*
 * Freezable that holds one bool dependency property, false by default, which WPF bindings can set
 * and read.
 */
using System.Windows;

namespace SolbeTo.Internal
{
    public class BindingProxy : Freezable
    {
        public bool ShowProcessedList
        {
            get { return (bool)GetValue(SyncedByProperty); }
            set { SetValue(SyncedByProperty, value); }
        }

        public static readonly DependencyProperty SyncedByProperty =
            DependencyProperty.Register("ShowProcessedList", typeof(bool), typeof(BindingProxy), new UIPropertyMetadata(false));

        /// <summary>
        /// Freezable calls this to make new instances, for example when cloning, so each copy is a
        /// fresh BindingProxy.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }
    }
}
