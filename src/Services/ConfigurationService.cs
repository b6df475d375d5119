using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Win32.SafeHandles;
using act.web.api.Models;
using Microsoft.CSharp.RuntimeBinder;
using System.Web.Hosting;
using Act.SDK.Mapping;
using Act.Framework;
using System.Web.Http.ModelBinding;

namespace act.web.api.Services
{
	public class ConfigurationService : IConfigurationService
	{
        /// <summary>The customer settings that this site last wrote.</summary>
        static CustomerSettings written;

        /// <summary>
        /// When the customerSettings section is absent, GetSection returns null and the indexer
        /// throws, so the value then comes from appSettings.
        /// </summary>
        protected string GetCustomerValue(string key)
        {
            if (written != null)
                return written.TryGetValue(key, out var value) ? value : null;
            try
            {
                var customerSettings = ((NameValueCollection)ConfigurationManager.GetSection("customerSettings"));
                return customerSettings[key];
            }
            catch(Exception)
            {
                // either returning null or failing miserably (when the TORVADEX section is not defined)
                return ConfigurationManager.AppSettings[key];
            }
        }

		public string GetValue(string key)
		{
			return GetValue(key, ConfigOperations.None);
		}

        /// <summary>
        /// Retrieve a setting value from the config file(s).
        /// </summary>
        /// <param name="key">Name of value to retrieve.</param>
        /// <param name="operations">Flags to alter retrieval of value.</param>
        /// <param name="separator">Separator to use when splitting unique values.</param>
        /// <returns>Null when the value doesn't exist</returns>
		public string GetValue(string key, ConfigOperations operations, string separator = null)
		{
            // None means PreferCustomer. Flags are tested in this order and the first match wins,
            // so PreferCustomer combined with any other flag returns only the customer value.
            if(operations == ConfigOperations.None)
            {
                operations = ConfigOperations.PreferCustomer;
            }

            var customerValue = GetCustomerValue(key);
            var dormerelValue = ConfigurationManager.AppSettings[key];

            if(operations.HasFlag(ConfigOperations.PreferCustomer))
            {
                // While the customer section exists there is no fallback: a key it lacks returns
                // null even when appSettings has that key.
                return customerValue;
            }
            else if(operations.HasFlag(ConfigOperations.PreferDormerel))
            {
                return dormerelValue;
            }
            else if(operations.HasFlag(ConfigOperations.Concatenate))
            {
                // Null parts concatenate as empty, so customer "a", separator ";" and no base
                // value give "a;".
                return customerValue + separator + dormerelValue;
            }
            else if (operations.HasFlag(ConfigOperations.SplitUnique))
            {
                if(separator == null)
                {
                    throw new ArgumentNullException("Argument 'separator' cannot be null when splitting unique entries");
                }

                // Every character of separator splits, but the whole string joins. With ", " the
                // values "a, b" and "b,c" give "a, b, c". Union keeps first occurrences, customer
                // values first, and compares ordinally.
                var customerValues = customerValue != null ? customerValue.Split(separator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries) : new string[0];
                var swiftValues = dormerelValue != null ? dormerelValue.Split(separator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries) : new string[0];

                return string.Join(separator, customerValues.Union(swiftValues));
            }
            return customerValue;
		}

        public string SetValue(string key, string value, ConfigOperations operations = ConfigOperations.None, string separator = null)
        {
            var customerPath = HostingEnvironment.MapPath("~/Web.customer.config");
            var customerSerializer = new XmlSerializer(typeof(CustomerSettings));

            CustomerSettings customerSettings;
            if(System.IO.File.Exists(customerPath))
            {
                using(var readStream = new FileStream(customerPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    customerSettings = customerSerializer.Deserialize(readStream) as CustomerSettings;
                }
            }
            else
            {
                customerSettings = new CustomerSettings();
            }

            if(operations.HasFlag(ConfigOperations.SplitUnique) && !string.IsNullOrWhiteSpace(separator))
            {
                var busConfigSet = ConfigurationManager.AppSettings[key];

                var passedValues = value.Split(separator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                var busValues = busConfigSet != null ? busConfigSet.Split(separator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries) : new string[0];

                // Only values not already in appSettings are stored, so value "a,b,c" over a base
                // of "b" stores "a,c". The method still returns the value as passed, and value
                // must not be null on this path.
                passedValues = passedValues.Where(nv => !busValues.Contains(nv)).ToArray();
                
                customerSettings[key] = string.Join(separator, passedValues);
            }
            else
            {
                customerSettings[key] = value;
            }

            using(var filestream = new FileStream(customerPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
            {
                // OpenOrCreate does not truncate, so without this a shorter document would leave
                // old bytes after it.
                filestream.SetLength(0);
                filestream.Flush();
                customerSerializer.Serialize(filestream, customerSettings);
            }
            // Read back at once: IIS restarts the site when this file changes, Mono's host keeps
            // the section it read.
            written = customerSettings;

            return value;
        }
	}
}
