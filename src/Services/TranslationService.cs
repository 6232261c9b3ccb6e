/*
 * Provides the program's user-interface text as a static table of strings looked up by key. The
 * first GetValue call builds the table from the built-in English entries, then, for any language
 * other than the default, overwrites those entries with values read from an embedded .ini resource
 * for the current language. Setting LanguageCode to a listed code discards the table, changes the
 * calling thread's culture and invalidates the converter-side Translator, so the next lookup
 * rebuilds the table in the new language. All state is static and shared by every caller, and the
 * table is only ever built inside GetValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Draberia.Services
{
    /// <summary>
    /// Holds no instance state; every member is static, so one language and one cached table serve
    /// the whole process.
    /// </summary>
    public class TranslationService
    {
        /// <summary>
        /// The only language whose text comes entirely from AddDefaultItems. GetValue compares
        /// against it with the ordinal, case-sensitive != operator, so only this exact string skips
        /// the resource lookup.
        /// </summary>
        private const string DefaultLanguage = "en-US";
        /// <summary>
        /// Starts at the default language and changes only through the LanguageCode setter. It
        /// keeps whatever casing the caller passed, because the setter checks the whitelist
        /// case-insensitively but stores the value unchanged.
        /// </summary>
        private static string languageCode = DefaultLanguage;
        /// <summary>
        /// The cached key-to-text table. Null means it has not been built yet for the current
        /// language. GetValue fills it and the LanguageCode setter clears it. Its keys come only
        /// from AddDefaultItems, because resource lines can replace values but never add keys.
        /// </summary>
        private static Dictionary<string, string> dictionary;

        /// <summary>
        /// The whitelist of ten culture names that LanguageCode accepts. Each one is also the
        /// suffix GetResourceTranslationFile uses to find the matching embedded "&lt;code&gt;.ini"
        /// resource, and the setter passes it to the CultureInfo constructor.
        /// </summary>
        private static ICollection<string> supportedLanguages = new Collection<string>
        {
            "de-DE", "en-US", "es-ES", "fr-FR", "it-IT", "nl-NL",
            "pl-PL", "pt-BR", "pt-PT", "ru-RU"
        };

        /// <summary>
        /// Gets or sets the active language. A set only takes effect for listed codes; any other
        /// value leaves the current language, table and culture untouched and throws nothing.
        /// </summary>
        public static string LanguageCode
        {
            get => languageCode;
            set
            {
                // Enumerable.Contains with OrdinalIgnoreCase accepts "fr-fr" as well as "fr-FR".
                // The accepted string is stored as given, not replaced by the list's spelling.
                if (supportedLanguages.Contains(value, StringComparer.OrdinalIgnoreCase))
                {
                    // The steps run in order: store the code, drop the cache, set the culture,
                    // then invalidate the Translator. Setting the same language again still clears
                    // and reloads the table.
                    languageCode = value;
                    // Clearing the cache is what makes the language change visible. Without it
                    // GetValue would keep returning the previous language's text, because it only
                    // rebuilds when the table is null.
                    dictionary = null;
                    // Changes only the calling thread's CurrentCulture, which governs
                    // culture-sensitive formatting such as numbers and dates on that thread. Other
                    // threads keep their culture, and CurrentUICulture is not touched here.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(languageCode);
                    // Runs after the cache is cleared, so anything the Translator fetches again
                    // through GetValue already gets the new language.
                    Converters.Translator.Instance.Invalidate();
                }
            }
        }

        /// <summary>
        /// Returns the text for a key in the current language, or null when the key is blank, the
        /// language is blank, or the key is not in the table. Keys use the default case-sensitive
        /// comparer, so GetValue("Ok") returns "OK" while GetValue("ok") returns null. The first
        /// call after a language change pays the cost of building the table and reading the
        /// resource.
        /// </summary>
        public static string GetValue(string key)
        {
            // Blank and whitespace-only keys are rejected before the table is touched, so a blank
            // key never triggers a build. The setter cannot store a blank languageCode, because
            // none is on the whitelist, so the second test only holds the starting value.
            if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(languageCode))
            {
                return null;
            }

            // Lazy build: the table is created on first use and after each language change, never
            // ahead of time.
            if (dictionary == null)
            {
                // The English defaults go in first, so every key has a value even when the
                // language file is missing, incomplete or has blank entries. The file then only
                // overrides.
                AddDefaultItems();

                // For the default language the English table is final, and no resource is searched
                // for.
                if (languageCode != DefaultLanguage)
                {
                    // Returns the whole file as one string, or null when no embedded resource name
                    // ends with "<code>.ini". With a null result the table stays English for that
                    // language.
                    var resourceLines = GetResourceTranslationFile(languageCode);
                    if (resourceLines != null)
                    {
                        // Reads the file line by line, so each entry must sit on one physical
                        // line. A literal "\n" in a file value stays two characters and is not
                        // turned into a line break the way the C# escapes in the defaults are.
                        using (var reader = new StringReader(resourceLines))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Skips blank lines and lines whose very first character is ';'
                                // (comment) or '[' (section header), so sections are ignored and
                                // all keys share one namespace. The test looks at the untrimmed
                                // first character, so an indented ';' line is not treated as a
                                // comment.
                                if (!string.IsNullOrWhiteSpace(line) && line[0] != ';' && line[0] != '[')
                                {
                                    // Splits on every '=', and only lines with exactly two parts
                                    // are used. "Yes = Ja" gives key "Yes" and value "Ja". A value
                                    // containing its own '=' splits into three or more parts and
                                    // is dropped, so the English text remains.
                                    var array = line.Split('=');
                                    if (array.Length == 2)
                                    {
                                        // Spaces around both sides of the '=' are trimmed, so
                                        // "Yes=Ja" and "Yes = Ja" give the same entry.
                                        var itemKey = array[0].Trim();
                                        var itemValue = array[1].Trim();
                                        // Only keys already defined by AddDefaultItems are
                                        // accepted, and an empty value is ignored, so "Yes ="
                                        // keeps "Yes". Unknown keys in the file are silently
                                        // discarded. If a key appears twice, the later line wins.
                                        if (dictionary.ContainsKey(itemKey) && itemValue.Length > 0)
                                        {
                                            // Overwrites the English value in place. A value with
                                            // a placeholder such as "{0} items added" is replaced
                                            // as a whole, so the file's text decides whether the
                                            // {0} survives.
                                            dictionary[itemKey] = itemValue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached for every non-blank key once the table exists, whether it was just built or
            // cached from an earlier call.
            if (!dictionary.ContainsKey(key))
            {
                // Unknown keys give null rather than an exception, so callers must handle a
                // missing entry themselves.
                return null;
            }
            return dictionary[key];
        }

        /// <summary>
        /// Finds the embedded resource whose name ends with "&lt;languageCode&gt;.ini", compared
        /// case-insensitively, and returns its full text, or null when none matches. Matching by
        /// suffix lets the resource live under any namespace-qualified name. When several names
        /// match, the first one returned by GetManifestResourceNames is used.
        /// </summary>
        private static string GetResourceTranslationFile(string languageCode)
        {
            // The assembly containing this class, so the .ini files must be embedded in that
            // assembly to be found.
            var executingAssembly = Assembly.GetExecutingAssembly();
            // For "pt-BR" this matches a name like "Something.pt-BR.ini" but not "pt-PT.ini",
            // because the whole culture code is part of the suffix.
            var resourseName = executingAssembly.GetManifestResourceNames().FirstOrDefault(str => str.EndsWith($"{languageCode}.ini", StringComparison.OrdinalIgnoreCase));
            // No match means no translation file. GetValue then leaves the English defaults in
            // place.
            if (resourseName == null)
            {
                return null;
            }

            // The stream and reader are disposed when the method returns, even if reading throws.
            // The text has already been copied into the returned string.
            using (var stream = executingAssembly.GetManifestResourceStream(resourseName))
            {
                // StreamReader uses UTF-8 by default and detects a byte-order mark, so the files
                // must be in UTF-8 or in a BOM-marked Unicode encoding to read correctly.
                using (var reader = new StreamReader(stream))
                {
                    // Reads the whole resource at once; GetValue then splits it into lines itself.
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Creates a fresh table holding every key the program can look up, each with its English
        /// text. This method alone defines the key set: a translation for a new string only takes
        /// effect once its key is added here, because GetValue discards file lines for unknown
        /// keys. Entries such as "ItemAdded" and "DeviceRemaining" hold {0} composite-format
        /// placeholders, and "KillSwitchConfirmation" embeds "\n\n" line breaks.
        /// </summary>
        private static void AddDefaultItems()
        {
            // Assigns a new instance rather than clearing the old one, which drops any overrides
            // left from a previous language. The collection initializer calls Add for each entry,
            // so a duplicate key here throws ArgumentException as soon as the first lookup builds
            // the table.
            dictionary = new Dictionary<string, string>
            {
                {"Close", "Close"},
                {"Exit", "Exit"},
                {"Open", "Open"},
                {"Settings", "Settings"},
                {"Ok", "OK"},
                {"Cancel", "Cancel"},
                {"Error", "Error"},
                {"Proceed", "Proceed"},
                {"Continue", "Continue"},
                {"Back", "Back"},
                {"Next", "Next"},
                {"NotConfigured", "Not configured"},
                {"Remove", "Remove"},
                {"Yes", "Yes"},
                {"No", "No"},
                {"NotNow", "Not now"},
                {"ManageSettings", "Manage settings"},
                {"Select", "Select"},
                {"Done", "Done"},
                {"ErrorCode", "Error code" },
                {"Or", "or"},
                //Login/Onboarding
                //---------------------------------------

                {"Welcome", "Welcome" },
                {"GetStarted", "Get started" },
                {"YourSubscriptionHasExpired", "Your subscription has expired" },
                {"YourTrialHasExpired", "Your trial has expired" },
                {"YourTrialHasExpiredDesc", "Restore this service and protect your privacy online with our next-gen VPN."},
                {"NoLogging", "No logging" },
                {"NoLoggingDesc", "of web traffic, DNS requests, IP addresses, bandwidth, or network connections."},
                {"ConnectSecurely", "Connect securely" },
                {"ConnectSecurelyDesc", "with 256-bit encryption on public or private, wired or WiFi connections."},
                {"BuyNow", "Buy now" },
                {"CompletedMyPurchase", "I've completed my purchase" },
                {"SignIn", "Sign in" },
                {"SigningIn", "Signing in..." },
                {"SignInToYourAccount", "Sign in to your account" },
                {"EmailAddress", "Email address"},
                {"Password", "Password" },
                {"ForgotPassword", "Forgot password" },
                {"NeedSubscription", "Need a subscription?" },
                {"NeedAccount", "Need a Draberia account?" },
                {"LicenseKey", "License key" },
                {"EnterLicenseKey", "Enter license key" },
                {"HowDoIFindMyLicenseKey", "How do I find my license key?" },
                {"DontHaveLicenseKey", "Don't have a license key?" },
                {"Activate", "Activate" },
                {"Activating", "Activating..." },
                {"SignInFailed", "Sign in failed"},
                {"SignInFailedMessage", "Verify your email and password are correct and try again."},
                {"AccountLocked", "Account locked"},
                {"AccountLockedMessage", "You've reached the maximum number of sign in attempts. To unlock your account, please contact Support."},
                {"AccountPending", "Verify your email"},
                {"AccountPendingMessage", "To sign in, you need to finish verifying your account first. Check your inbox and follow the instructions we just emailed you."},
                {"NoSubscriptionFound", "No subscription found"},
                {"NoSubscriptionFoundMessage", "You have a Draberia account, but you still need to purchase a Draberia Privacy subscription."},
                {"NoAvailableDevices", "No available devices"},
                {"NoAvailableDevicesMessage", "You’ve reached the device limit for your subscription. Sign in to your account to add more devices or purchase another subscription."},
                {"ManageAccount", "Manage account"},
                {"HaveAnMBCode", "Have an MB code?"},
                {"EnterYourMBCode", "Enter your MB code"},
                {"WhatIsAnMBCode", "What is an MB code?"},
                {"IHaveLicenseKeyOrMBCode", "I have a license key or MB Code"},
                {"LicenseKeyOrMBCode", "License key or MB Code"},
                {"ActivateWithACode", "Activate with a code"},
                {"ActivationSuccessful", "Activation successful"},
                {"ThankYou", "Thank you!"},
                {"ThankYouRemember", "Remember to turn Draberia Privacy on when you’re ready to connect privately."},
                {"OkayGreat", "Okay great"},
                {"GotIt", "Got it"},
                {"WhatIsVPNTitle", "What is a VPN?"},
                {"WhatIsVPNDesc", "A VPN makes going online safer by stopping people from seeing who you are, where you are, and what websites you visit."},
                {"OnboardingNoLoggingTitle", "No logging. Ever." },
                {"OnboardingLoggingDesc", "Draberia Privacy is a no-log VPN that never tracks, stores, or shares any of your network data so you can browse with confidence."},
                {"PowerfulEncryptionTitle", "Powerful encryption"},
                {"PowerfulEncryptionDesc", "Connecting to public WiFi can be risky. Draberia Privacy encrypts your personal info, stopping anyone who might be watching."},
                {"PrivacyPlusSpeedTitle", "Privacy plus speed"},
                {"PrivacyPlusSpeedDesc", "Traditional VPNs can slow you down. Draberia Privacy uses the latest WireGuard® protocol for a faster connection and less lag."},
                // Connection
                //---------------------------------------

                {"Connect", "Connect" },
                {"Connecting", "Connecting..." },
                {"AutoConnecting", "Auto connecting..." },
                {"Disconnecting", "Disconnecting..." },
                {"Disconnect", "Disconnect" },
                {"ConnectionPublic", "Your connection is public" },
                {"ConnectionPrivate", "Your connection is private" },
                {"ConnectionKillSwitch", "Kill switch is blocking network connectivity. To go online, turn on Draberia Privacy." },
                {"VpnServerLocation", "VPN server location" },
                {"VpnServerLocations", "VPN server locations" },
                {"Via", "via" },
                {"ChangeLocation", "Change server location" },
                {"DisconnectConfirmation", "Disconnect confirmation" },
                {"DisconnectConfirmationMessage", "Kill switch is enabled. All network connectivity will be blocked when disconnected from Draberia Privacy." },
                {"ChooseFirstServer", "Choose first server" },
                {"ChooseFinalServer", "Choose final server" },
                {"FirstServerAuto", "First server (auto)" },
                {"FirstServer", "First server" },
                {"FinalServer", "Final server" },
                {"WelcomeTutorialPage1Header", "Welcome!"},
                {"WelcomeTutorialPage1Content", "Since this is your first time using Draberia Privacy, let’s take a quick look around."},
                {"WelcomeTutorialPage2Header", "Main toggle"},
                {"WelcomeTutorialPage2Content", "Turn on your VPN and go private here."},
                {"WelcomeTutorialPage3Header", "Change server location"},
                {"WelcomeTutorialPage3Content", "Want your activity to look like it’s coming from somewhere else? Change it here."},
                {"WelcomeTutorialPage4Header", "Settings"},
                {"WelcomeTutorialPage4Content", "The Settings cog is where you can adjust your connection rules and change the look and feel of Draberia Privacy."},
                {"SkipTutorial", "Skip tutorial" },
                {"ShowMe", "Show me" },

                {"ConnectionPausedFor", "Your connection is paused for" },
                {"RefreshTooltipText", "Quickly connect to a different server in the same city." },
                {"RefreshUnavailableForLocation", "Refresh is not currently available for this location." },
                {"IpAddressUpdated", "IP address updated" },
                {"Rerouting", "Rerouting" },

                // Info Page
                //---------------------------------------
                {"ActualIpAddress", "Actual IP address" },
                {"PrivateIpAddress", "Private IP address" },

                // Server Page
                //---------------------------------------
                {"ChooseNewServer", "Choose new server" },
                {"Change", "Change" },

                // Settings
                //---------------------------------------
                {"General", "General"},
                {"Network", "Network"},
                {"About", "About"},

                {"AutoLaunch", "Auto launch"},
                {"AutoLaunchDescription", "Launch app when computer starts up"},
                {"AutoConnect", "Auto connect"},
                {"AutoConnectOnLaunch", "When app is launched"},
                {"AutoConnectUntrustedNetworks", "When connecting to untrusted networks"},
                {"AutoConnectUntrustedNetworksTooltip", "An untrusted network is an unsecure network that anyone can connect to - including hackers. Most free, public networks are considered untrusted."},
                {"DarkMode", "Dark mode"},
                {"DarkModeDescription", "Invert colors to reduce eye strain and energy consumption."},
                {"ChangeLanguage", "Language"},
                {"TrustLocalDevices", "Trust local devices"},
                {"TrustLocalDevicesDescription", "Let devices on your network (e.g.printers) share data directly"},
                {"AlternateDns", "Alternate DNS"},
                {"AlternateDnsDescription", "Change how DNS lookups are handled by the VPN"},
                {"Edit", "Edit"},
                {"Clear", "Clear"},
                {"EditAlternateDns", "Edit alternate DNS"},
                {"EditAlternateDnsDescription", "Enter an alternate IPv4 DNS server below." },
                {"InvalidIPv4", "Please enter a valid IPv4 address" },
                {"ConnectionMode", "Connection mode"},
                {"SingleServer", "Single server (recommended)"},
                {"SingleServerDescription", "Connect with a single server only"},
                {"AutomaticMultihop", "Automatic multihop"},
                {"AutomaticMultihopDescription", "Best first server selected for you"},
                {"ManualMultihop", "Manual multihop"},
                {"ManualMultihopDescription", "Entry and exit server of your choosing"},
                {"ConnectionRules", "Connection rules"},
                {"ConnectionRulesDescription", "Control how individual items interact with the VPN"},
                {"ItemAdded", "{0} item added" },
                {"ItemsAdded", "{0} items added" },
                {"KillSwitch", "Kill switch"},
                { "KillSwitchDescription", "Block all network traffic if the VPN is disconnected"},
                {"SettingConfirmation", "Setting confirmation"},
                {"SettingConflict", "Setting conflict" },
                {"SettingConfirmationMessage", "With this setting turned off and Kill switch enabled, you will not be able to go online without turning on Draberia Privacy first."},
                {"KillSwitchConfirmation", "Activating the Kill switch will also turn on Auto launch and Auto connect.\n\nDo you want to continue?"},
                { "LearnMoreAboutNetworkSettings", "Learn more about Network settings" },
                {"TunnelDriver", "Tunnel driver"},
                {"DraberiaMBtun", "Draberia MBtun"},
                {"Wintun", "Wintun"},

                {"ProductInformation", "Product information"},
                {"Version", "Version"},
                {"LatestVersion", "You have the latest version" },
                {"CheckForUpdates", "Check for updates" },
                {"CheckingForUpdates", "Checking for updates..." },
                {"NewVersionAvailable", "New version available" },
                {"Install", "Install" },
                {"UpdateAvailable", "Update Available" },
                {"AutoUpdate", "Automatically update when a new version is available"},
                {"Subscription", "Subscription" },
                {"Support", "Support" },
                {"ExpiresOn", "Expires on:" },
                {"TrialExpiresOn", "Trial Expires on:" },
                {"RenewsOn", "Renews on:" },
                {"NeverExpires", "Never expires" },
                {"ActivateNewDevice", "Activate a new device" },
                {"LearnMore", "View product information and support" },
                { "EnableDiagnosticMode", "Enable diagnostic mode" },
                { "EnableDiagModeDescription", "Generates a local report for support use only" },
                { "ViewSettingsTutorial", "View Settings tutorial" },
                { "License", "License:" },
                { "ThirdPartyNotices", "Third-party notices" },
                { "EULA", "End User License Agreement (EULA)" },
                { "WhatsNew", "What's new" },
                { "UpdatePaymentMethod", "Update payment method" },

                {"SettingsTutorialPage1Header", "Welcome!"},
                {"SettingsTutorialPage1Content", "Since this is your first time in Settings, let’s take a quick look around."},
                {"SettingsTutorialPage2Header", "Auto connect"},
                {"SettingsTutorialPage2Content", "There might be situations where you always want to use Draberia Privacy, like when you have to connect to public WiFi. You can use these settings to connect to the VPN automatically."},
                {"SettingsTutorialPage3Header", "Trust local devices"},
                {"SettingsTutorialPage3Content", "When Draberia Privacy is turned on, it can affect your ability to use local devices, like printers or external hard drives. This setting allows local devices to work normally, even when you’re connected to the VPN."},
                {"SettingsTutorialPage4Header", "Connection rules"},
                {"SettingsTutorialPage4Content", "If you want to force or exempt certain applications from using the VPN, you can add those applications here."},
                {"SettingsTutorialPage5Header", "Kill switch"},
                {"SettingsTutorialPage5Content", "If you lose your VPN connection, Kill switch will automatically disconnect your device from the Internet."},

                {"RequireVpn", "Require VPN"},
                {"RequireVpnDescription", "When Draberia Privacy is turned off, these items will be blocked from accessing the Internet."},
                {"BypassVpn", "Bypass VPN"},
                {"BypassVpnDescription", "When Draberia Privacy is turned on, these items will be excluded from the VPN."},
                {"NoItemsAdded", "No items added"},
                {"AddItem", "Add item"},
                {"SelectItemType", "Select type"},
                {"Application", "Application"},
                {"IpAddress", "IP Address"},
                {"AddIp", "Add IP"},
                {"EnterIPv4Address", "Enter an IPv4 address"},
                {"SelectApplication", "Select application"},
                {"BrowseForApplication", "Browse for application" },
                {"RunningApplications", "Running applications"},
                {"RuleConflict", "Rule conflict"},
                {"ConfirmMoveToRequireVpn", "The item you are trying to add is already in the Bypass VPN list. Would you like to move it to the Require VPN list instead?"},
                {"ConfirmMoveToBypassVpn", "The item you are trying to add is already in the Require VPN list. Would you like to move it to the Bypass VPN list instead?"},
                {"ItemInRequireVpnList", "Blocking {0} item in Require VPN list"},
                {"ItemsInRequireVpnList", "Blocking {0} items in Require VPN list"},
                {"ItemInBypassVpnList", "{0} item in Bypass VPN list"},
                {"ItemsInBypassVpnList", "{0} items in Bypass VPN list"},
                {"Port", "Port"},
                {"AddPort", "Add port"},
                {"EnterPortNumber", "Enter a port number"},
                {"InvalidPort", "Port number must be between 1 and 65535"},

                {"BypassVpnNotAvailable", "Bypass VPN is not available when using WireGuardNT driver."},
                {"Android", "Android" },
                {"iOS", "iOS" },
                {"Mac", "Mac" },
                {"Windows", "Windows" },

                {"Step1Header", "Step 1: Select OS" },
                {"Step1Message", "Select the operating system of the device you want to activate." },
                {"DeviceRemaining", "You have {0} device remaining"},
                {"DevicesRemaining", "You have {0} devices remaining"},

                {"Step2Header", "Step 2: Download" },
                {"Step2MessageAndroid", "Search \"Draberia Privacy\" in the Google Play Store on your Android device." },
                {"Step2MessageIos", "Search \"Draberia Privacy\" in the Apple App Store on your iOS device." },
                {"Step2MessageMac", "Download Draberia Privacy on your Mac device from this link:" },
                {"Step2MessageWin", "Download Draberia Privacy to your Windows device from this link:" },
                {"Step2DownloadInstructions", "Open the downloaded file and follow the instructions to install Draberia Privacy." },
                {"CopyLink", "Copy link" },
                {"CopyCode", "Copy code" },
                {"CodeExpired", "Code expired" },
                {"Step2ScanAndroid", "You can also download by scanning this QR code with your Android device’s camera:" },
                {"Step2ScanIos", "You can also download by scanning this QR code with your iOS device’s camera:" },

                {"Step3Header", "Step 3: Activate" },
                {"Step3Message", "Click “Have an MB code?” on the sign in screen and enter the code below:" },
                {"Step3Message2", "Each code can only be used once. If activating multiple devices, click Generate new code for each device." },
                {"GenerateNewCode", "Generate new code" },

                // Validation and errors
                //---------------------------------------
                {"InvalidLicenseKeyOrMBCode", "Please enter a valid license key or MB Code" },
                {"InvalidEmail", "Incorrect email format" },
                {"InvalidPassword", "Password must be at least 8 characters" },
                {"KeyBlacklisted", "There's an issue with your license key. Please contact Support." },
                {"KeyRefunded", "This license key has been refunded." },
                {"KeyNotFound", "This license key does not match our records. Please make sure you entered it correctly." },
                {"KeyDisabled", "The current license entitlement has been disabled." },
                {"BadKeyFormat", "Invalid key format. Please make sure you entered your license key correctly." },
                {"KeyExpired", "Your license key has expired." },
                {"KeyAbused", "There's an issue with your license key. Please contact Support." },
                {"EntitlementNotFound", "Entitlement not found for this product." },
                {"InstallationNotFound", "Installation_token not found." },
                {"SslErrorMessage", "There was a problem validating SSL certificates." },
                {"MaxSeatsError", "This license key was already used to activate the maximum seats available." },
                {"BadProxyError", "Bad proxy configuration error." },
                {"ProductMismatch", "This license key does not match the product you are trying to activate." },
                {"NetworkGeneralError", "Unable to contact update server. Please check your Internet connection."},
                {"NetworkConnectionError", "Unable to contact license server. Check your network connection and try again."},
                {"UnknownError", "Unknown error. Please contact Support." },
                {"ConnectionError", "Connection error. Please check your Internet connectivity."},

                {"MBCodeNotFound", "This MB Code does not match our records or has expired. Please generate a new code and try again." },
                {"MBCodeGenerateError", "Sorry, something went wrong. Please try again." },

                {"LicenseKeyInactive", "License key inactive"},
                {"LicenseKeyIssue", "License key issue"},
                {"LicenseKeyExpired", "Expired license key"},
                {"LicenseIssue", "License issue"},
                {"UnableToConnect", "Unable to connect"},
                {"WrongEmailFormat", "Wrong email format" },
                {"UnableToRenew", "Unable to renew" },
                {"NetworkError", "Network error"},
                {"SslError", "SSL validation error"},
                {"MBCodeError", "MB Code error"},
                {"ServiceNotFound", "Could not find MBVpnService. This program can not start."},
                
                {"ConnectionIssue", "Connection issue"},
                {"DisconnectedAnotherVPN", "It looks like you’re already using a VPN. Turn it off and try again." },
                {"DisconnectedError", "Could not connect. Please check your Internet connection and then try again."},
                {"VpnServiceError", "VPN service error"},
                {"VpnServiceErrorBody", "Please try restarting your computer. If the issue persists, contact support."},
                {"VosRegistrationServerError", "Registration server error"},
                {"VosRegistrationServerErrorBody", "We’re having trouble reaching our registration server. Try again later or contact support."},

                {"WintunConfirmation", "Wintun confirmation"},
                {"WintunConfirmationBody", "Using Wintun driver will disable Bypass VPN functionality. \n\nDo you want to continue?"},
                {"WireGuardNTConfirmation", "WireGuardNT confirmation"},
                {"WireGuardNTConfirmationBody", "Using WireGuardNT driver will disable Bypass VPN functionality. \n\nDo you want to continue?"},
                
                // Notifications
                //---------------------------------------
                {"VpnConnected", "VPN connected. Your connection is now private."},
                {"VpnDisconnected", "VPN disconnected. Your connection is now public."},
                {"VpnConnecting", "VPN connecting..."},
                {"VpnConnectingDescPublicNetwork", "Draberia is set to auto connect anytime you join a public network."},
                {"VpnConnectingDescOpenNetwork", "Draberia is set to auto connect anytime you join an open WiFi network."},
                {"VpnReconnectingFromPauseTitle", "VPN reconnects in 15 seconds"},
                {"VpnReconnectingFromPauseDesc", "Your VPN is set to reconnect soon. Snooze to continue using Internet without VPN."},
                {"Snooze15Mins", "Snooze for 15 minutes"},

                {"Notifications", "Notifications"},
                {"ActionRequired", "Action required" },

                {"SubscriptionExpiresNotification", "Subscription expires in"},
                {"SubscriptionExpiresToday", "Your subscription expires today"},
                {"SubscriptionExpiresMessage", "Renew now to keep your Internet activity private."},
                {"TrialExpiresNotification", "Trial expires in"},
                {"TrialExpiresToday", "Your trial expires today"},
                {"TrialExpiresMessage", "Renew now or risk exposing your Internet activity to unauthorized parties."},
                {"Days", "days" },
                {"Update", "Update"},
                {"Upgrade", "Upgrade" },
                {"RenewNow", "Renew now"},
                {"NewVersionNotification", "New version available"},
                {"NewVersionMessage", "Discover what’s new in the latest version of Draberia Privacy."},
                {"SubscriptionExpiredNotification", "Subscription expired"},
                {"SubscriptionExpiredMessage", "Renew now or risk exposing your Internet activity to unauthorized parties."},
                {"TrialExpiredNotification", "Trial expired"},
                {"TrialExpiredMessage", "Upgrade now or risk exposing your Internet activity to unauthorized parties." },
                {"Reminder", "Reminder" },
                {"YouCanActivateMoreDevices", "You can activate {0} more devices" },
                {"YouCanActivateOneMoreDevice", "You can activate 1 more device" },

                // Tray Menu
                {"TrayIconConnected", "Connected"},
                {"Duration", "Duration"},
                {"VpnIp", "VPN IP"},
                {"Pause", "Pause"},
                {"For15Mins", "for 15 mins"},
                {"For30Mins", "for 30 mins"},
                {"For1Hour", "for 1 hour"},
                {"PauseUnavailableKillswitch", "Pause is unavailable when Kill switch is enabled."},
                {"PauseUnavailableDisconnected", "Pause is unavailable when disconnected."}
            };
        }
    }
}
