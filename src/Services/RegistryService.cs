/*
 * Stores per-user app settings as values under one current-user registry key, and also manages the
 * per-user startup entry and a browser emulation value. Flags are stored as DWORD 0 or 1 and read
 * as true only when the value equals 1; strings fall back to fixed defaults. Every read and write
 * reopens the settings key through two private helpers.
 */
using Draberia.Interfaces;
using Microsoft.Win32;
using System;
using System.Diagnostics;

namespace Draberia.Services
{
    public class RegistryService : IRegistryService
    {
        /// <summary>
        /// Values under this key are run at user logon; the app's entry is keyed by the application
        /// name below.
        /// </summary>
        private const string _currentUserRunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string _currentUserSettingsKey = @"Software\Draberia\Privacy";
        /// <summary>
        /// Per-executable browser emulation values for the WebBrowser control live here, keyed by
        /// file name.
        /// </summary>
        private const string _browserEmulationKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

        private const string _applicationName = "Draberia Privacy";
        private const string _showWelcome = "ShowWelcome";
        private const string _showWelcomeTutorial = "ShowWelcomeTutorial";
        private const string _showSettingsTutorial = "ShowSettingsTutorial";
        private const string _hideIp = "HideIp";
        private const string _lastLocation = "LastLocation";
        private const string _language = "Language";
        private const string _darkMode = "DarkMode";
        private const string _lastNotification = "LastNotification";
        private const string _lastReminder = "LastReminder";
        private const string _lastLicenseCheckTime = "LastLicCheckTime";
        private const string _updatePaymentMethodLastShownDate = "UpdatePaymentMethodLastShownDate";
        /// <summary>
        /// The startup entry is built from this path in quotes plus a nowin argument, and
        /// GetAutoLaunch compares against exactly that string.
        /// </summary>
        private string _applicationLocation = Process.GetCurrentProcess().MainModule.FileName; // full path to JalvaVex.exe

        public bool GetHideIp()
        {
            try
            {
                // A missing value defaults to 0 (off); a stored value that cannot convert to int,
                // such as non-numeric text, is caught and read as false.
                return Convert.ToInt32(GetValue(_hideIp, 0)) == 1;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void SetHideIp(bool value)
        {
            SetValue(_hideIp, value ? 1 : 0, RegistryValueKind.DWord);
        }

        public bool GetShowWelcome()
        {
            try
            {
                // Defaults to 1, so the welcome shows until it is turned off, but a conversion
                // error gives false rather than the default.
                return Convert.ToInt32(GetValue(_showWelcome, 1)) == 1;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void SetShowWelcome(bool value)
        {
            SetValue(_showWelcome, value ? 1 : 0, RegistryValueKind.DWord);
        }

        public bool GetShowWelcomeTutorial()
        {
            try
            {
                return Convert.ToInt32(GetValue(_showWelcomeTutorial, 1)) == 1;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void SetShowWelcomeTutorial(bool value)
        {
            SetValue(_showWelcomeTutorial, value ? 1 : 0, RegistryValueKind.DWord);
        }

        public bool GetShowSettingsTutorial()
        {
            try
            {
                return Convert.ToInt32(GetValue(_showSettingsTutorial, 1)) == 1;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void SetShowSettingsTutorial(bool value)
        {
            SetValue(_showSettingsTutorial, value ? 1 : 0, RegistryValueKind.DWord);
        }

        public bool GetAutoLaunch()
        {
            using (var runOnStartupKey = Registry.CurrentUser.OpenSubKey(_currentUserRunKey, true))
            {
                // Matches only the exact quoted path plus nowin, ignoring case; an entry for
                // another install path, a missing entry or a missing Run key all read as false.
                if (runOnStartupKey?.GetValue(_applicationName, string.Empty).ToString().Equals($"\"{_applicationLocation}\" nowin", StringComparison.OrdinalIgnoreCase) == true)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetAutoLaunch(bool value)
        {
            // CreateSubKey opens the Run key and creates it if needed.
            using (var runOnStartupKey = Registry.CurrentUser.CreateSubKey(_currentUserRunKey, true))
            {
                if (value)
                {
                    runOnStartupKey?.SetValue(_applicationName, $"\"{_applicationLocation}\" nowin", RegistryValueKind.String);
                }
                else
                {
                    // Passing false suppresses the exception when no entry exists, so disabling
                    // twice does no harm.
                    runOnStartupKey?.DeleteValue(_applicationName, false);
                }
            }
        }

        public string GetLastLocation()
        {
            // This location code is used until one is saved.
            return GetValue(_lastLocation, "us_nyc").ToString();
        }

        public void SetLastLocation(string value)
        {
            SetValue(_lastLocation, value, RegistryValueKind.String);
        }

        public string GetUpdatePaymentMethodLastShownDate()
        {
            return GetValue(_updatePaymentMethodLastShownDate, "").ToString();
        }

        public void SetUpdatePaymentMethodLastShownDate(string value)
        {
            SetValue(_updatePaymentMethodLastShownDate, value, RegistryValueKind.String);
        }

        public string GetLanguage()
        {
            return GetValue(_language, "en-US").ToString();
        }

        public void SetLanguage(string value)
        {
            SetValue(_language, value, RegistryValueKind.String);
        }

        public bool GetDarkMode()
        {
            // Unlike the flags above there is no catch, so a non-numeric stored value throws to
            // the caller.
            return Convert.ToInt32(GetValue(_darkMode, 0)) == 1;
        }

        public void SetDarkMode(bool value)
        {
            SetValue(_darkMode, value ? 1 : 0, RegistryValueKind.DWord);
        }

        public int GetLastNotification()
        {
            // Also not caught; a missing value gives 0.
            return Convert.ToInt32(GetValue(_lastNotification, 0));
        }

        public void SetLastNotification(int value)
        {
            SetValue(_lastNotification, value, RegistryValueKind.DWord);
        }

        public int GetLastReminder()
        {
            return Convert.ToInt32(GetValue(_lastReminder, 0));
        }

        public void SetLastReminder(int value)
        {
            SetValue(_lastReminder, value, RegistryValueKind.DWord);
        }

        public void SetBrowserEmulation(string fileName)
        {
            using (var browserEmulationKey = Registry.CurrentUser.CreateSubKey(_browserEmulationKey, true))
            {
                // Stored under the given executable file name; each call uses CreateSubKey, which
                // creates the key path if needed.
                browserEmulationKey?.SetValue(fileName, "11000", RegistryValueKind.DWord);
            }
        }

        private object GetValue(string propertyName, object defaultValue)
        {
            // CreateSubKey rather than OpenSubKey, so even a read creates the settings key when it
            // is missing.
            using (var keyPath = Registry.CurrentUser.CreateSubKey(_currentUserSettingsKey, true))
            {
                // Each getter passes its own boxed default, which is returned when the value is
                // absent.
                return keyPath?.GetValue(propertyName, defaultValue) ?? defaultValue;
            }
        }

        private void SetValue(string propertyName, object value, RegistryValueKind valueKind)
        {
            using (var keyPath = Registry.CurrentUser.CreateSubKey(_currentUserSettingsKey, true))
            {
                // Each setter writes at once and reopens the key; nothing is cached or batched.
                keyPath?.SetValue(propertyName, value, valueKind);
            }
        }
    }
}
