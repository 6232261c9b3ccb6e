/*
 * Exposes a PasswordBox's secure password through an attached property so it can be bound. The
 * first time the property value changes on a box, a marshaller is created and stored in a private
 * attached property on that box. The marshaller subscribes to PasswordChanged and writes a fresh
 * copy of the box's SecurePassword into the bound property after every edit. Data flows only from
 * box to binding, because assigning the property never changes the box's text.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace Draberia.Helpers
{
    public static class PasswordBoxHelper
    {
        /// <summary>
        /// The metadata default is one SecureString instance shared by every box. A binding must
        /// push a different value before the change callback runs, and until then no marshaller
        /// exists and typing is not tracked.
        /// </summary>
        public static readonly DependencyProperty SecurePasswordBindingProperty = DependencyProperty.RegisterAttached(
            "SecurePassword", typeof(SecureString), typeof(PasswordBoxHelper),
            new FrameworkPropertyMetadata(new SecureString(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, AttachedPropertyValueChanged));
        private static readonly DependencyProperty _passwordBindingMarshallerProperty = DependencyProperty.RegisterAttached(
            "PasswordBindingMarshaller", typeof(PasswordBindingMarshaller), typeof(PasswordBoxHelper),
            new PropertyMetadata());

        public static SecureString GetSecurePassword(PasswordBox element)
        {
            return element.GetValue(SecurePasswordBindingProperty) as SecureString;
        }

        public static void SetSecurePassword(PasswordBox element, SecureString secureString)
        {
            element.SetValue(SecurePasswordBindingProperty, secureString);
        }

        private static void AttachedPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = (PasswordBox)d;
            // Runs on every value change, including the ones the marshaller itself writes, so the
            // null check keeps each box to a single marshaller and a single PasswordChanged
            // subscription.
            var marshaller = passwordBox.GetValue(_passwordBindingMarshallerProperty) as PasswordBindingMarshaller;
            if (marshaller == null)
            {
                marshaller = new PasswordBindingMarshaller(passwordBox);
                passwordBox.SetValue(_passwordBindingMarshallerProperty, marshaller);
            }
        }

        private class PasswordBindingMarshaller
        {
            private readonly PasswordBox _passwordBox;

            public PasswordBindingMarshaller(PasswordBox passwordBox)
            {
                _passwordBox = passwordBox;
                _passwordBox.PasswordChanged += PasswordBoxPasswordChanged;
            }

            private void PasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
            {
                // Copy hands the binding a separate snapshot, so later edits in the box do not
                // change a value the source already holds.
                SetSecurePassword(_passwordBox, _passwordBox.SecurePassword.Copy());
            }
        }
    }
}
