using System.Configuration;

namespace act.web.api.Internal.Configurations
{
    /// <summary>
    /// /// Calendar Default Settings Section
    /// </summary>
    public class CalendarDefaultSettingsSection : ConfigurationSection
    {
        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        [ConfigurationProperty("settings", IsDefaultCollection = true)]
        public SettingsElementCollection Settings
        {
            get
            {
                // IsDefaultCollection lets the setting entries sit directly inside the section
                // element, without a wrapping settings element.
                return ((SettingsElementCollection)(base["settings"]));
            }
        }
    }

    /// <summary>
    /// SettingsElementCollection
    /// </summary>
    [ConfigurationCollection(typeof(SettingsElement))]
    public class SettingsElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Gets or sets the <see cref="SettingsElement"/> at the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="SettingsElement"/>.
        /// </value>
        /// <param name="index">The index.</param>
        /// <returns>
        /// Returns the <see cref="SettingsElement"/>
        /// </returns>
        public SettingsElement this[int index]
        {
            get
            {
                return (SettingsElement)BaseGet(index);
            }
            set
            {
                // Replacing at an index removes the old entry first, so the new one takes its slot
                // and the count stays the same.
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new SettingsElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Entries are keyed by Name, so lookups and removals in the config file match on the
            // name attribute.
            return ((SettingsElement)element).Name;
        }
    }

    /// <summary>
    /// Calendar Default Settings Element
    /// </summary>
    public class SettingsElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [ConfigurationProperty("name", DefaultValue = "", IsKey = true, IsRequired = true)]
        public string Name
        {
            get
            {
                // The attribute is required, so an entry without it fails when the section loads
                // instead of getting the empty default.
                return (string)this["name"];
            }
            set
            {
                this["name"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [ConfigurationProperty("value", DefaultValue = "", IsRequired = true)]
        public string Value
        {
            get
            {
                // As with name, a missing value attribute fails the load.
                return (string)this["value"];
            }
            set
            {
                this["value"] = value;
            }
        }
    }
}
