/*
 * Lets a WPF PasswordBox's Password take part in data binding through two attached properties.
 * Setting BindPassword to true subscribes to the box's PasswordChanged, and each change then
 * copies Password into BoundPassword. A change to BoundPassword that comes from the binding source
 * is written into Password. A private per-box UpdatingPassword flag is raised while the box itself
 * pushes its value, so that push is not written straight back into Password.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolbeTo.Internal
{
    /// <summary>
    /// PasswordBox ではデータバインドができないので
    /// 下記のサイトから参考にした
    /// </summary>
    /// <remarks>
    /// https://social.technet.microsoft.com/wiki/contents/articles/20220.wpf-passwordbox-binder.aspx
    /// </remarks>
    public static class PasswordBoxAssistant
    {
        /// <summary>
        /// Runs for every BoundPassword change, whether it comes from the binding source or from
        /// HandlePasswordChanged, and acts only on PasswordBox instances with BindPassword set to
        /// true.
        /// </summary>
        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is PasswordBox passwordBox))
            {
                return;
            }
            if (!GetBindPassword(d))
            {
                return;
            }
            // when data change we need to remove the handler to avoind triggering passwordchanged event again
            // and will set flag to indicate we are changing data

            passwordBox.PasswordChanged -= HandlePasswordChanged;

            string newPassword = (string)e.NewValue;

            // UpdatingPassword is true when the new value came from the box itself, so the
            // matching text is not assigned back to Password.
            if (!GetUpdatingPassword(passwordBox))
            {
                passwordBox.Password = newPassword;
            }

            passwordBox.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            // when the bindpassword attached property is set then add an event handler

            if (!(dp is PasswordBox passwordBox))
            {
                return;
            }

            // Detaching on the old value before attaching on the new one keeps at most one handler
            // on the box when BindPassword is set repeatedly.
            bool oldBind = (bool)e.OldValue;
            bool newBind = (bool)e.NewValue;

            if (oldBind)
            {
                passwordBox.PasswordChanged -= HandlePasswordChanged;
            }

            if (newBind)
            {
                passwordBox.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            // change the value of the boundpassword
            // while we are setting the property we set a flag so we don't trigger other events

            var passwordBox = sender as PasswordBox;

            // SetValue runs OnBoundPasswordChanged synchronously, so the flag must be raised
            // before the write and lowered after it for that callback to see it.
            SetUpdatingPassword(passwordBox, true);
            SetBoundPassword(passwordBox, passwordBox.Password);
            SetUpdatingPassword(passwordBox, false);
        }

        /// <summary>
        /// In XAML, BindPassword="True" is set together with a binding on BoundPassword; that
        /// binding needs Mode=TwoWay, because the metadata does not make it bind both ways by
        /// default.
        /// </summary>
        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        /// <summary>
        /// A private per-box flag that defaults to false; only HandlePasswordChanged raises it.
        /// </summary>
        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }

        // BoundPassword
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof (string),
                typeof (PasswordBoxAssistant), new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        // BindPassword
        public static readonly DependencyProperty BindPassword =
            DependencyProperty.RegisterAttached("BindPassword", typeof (bool),
                typeof (PasswordBoxAssistant), new PropertyMetadata(false, OnBindPasswordChanged));

        // UpdatingPassword
        private static readonly DependencyProperty UpdatingPassword =
            DependencyProperty.RegisterAttached("UpdatingPassword", typeof (bool),
                typeof (PasswordBoxAssistant), new PropertyMetadata(false));        
    }
}
