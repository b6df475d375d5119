using System.Configuration;

namespace act.web.api.Internal.Configurations
{
    /// <summary>
    /// Util class to load calendar default settings configurations from appsetting section in web config 
    /// </summary>
    public class CalendarDefaultSettings
    {
        /// <summary>
        /// The configuration 
        /// 
        /// </summary>
        public static CalendarDefaultSettingsSection _Config = ConfigurationManager.GetSection("calendarDefaultSettings") as CalendarDefaultSettingsSection;

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <returns>
        /// Returns the SettingsElementCollection 
        /// </returns>
        public static SettingsElementCollection GetSettings()
        {
            // _Config is null when the calendarDefaultSettings section is missing or of another
            // type, and this call then throws.
            return _Config.Settings;
        }
    }
}
