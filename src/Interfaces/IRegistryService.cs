/*
 * Declares paired getters and setters for application settings and remembered state, typed as
 * booleans for flags, strings for text values and integers for the last notification and reminder.
 */
namespace Draberia.Interfaces
{
	public interface IRegistryService
	{
		bool GetHideIp();
		void SetHideIp(bool value);

		bool GetShowWelcome();
		void SetShowWelcome(bool value);

		bool GetShowWelcomeTutorial();
		void SetShowWelcomeTutorial(bool value);

		bool GetShowSettingsTutorial();
		void SetShowSettingsTutorial(bool value);

		bool GetAutoLaunch();
		void SetAutoLaunch(bool value);

		string GetLastLocation();
		void SetLastLocation(string value);

		/// <summary>
		/// The date travels as a string, so implementations decide its format and parsing.
		/// </summary>
		string GetUpdatePaymentMethodLastShownDate();
		void SetUpdatePaymentMethodLastShownDate(string value);

		string GetLanguage();
		void SetLanguage(string value);

		bool GetDarkMode();
		void SetDarkMode(bool value);

		int GetLastNotification();
		void SetLastNotification(int value);

		int GetLastReminder();
		void SetLastReminder(int value);

		/// <summary>
		/// Write-only: it takes a file name and has no matching getter.
		/// </summary>
		void SetBrowserEmulation(string fileName);
	}
}
