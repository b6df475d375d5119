using Act.Framework;
using act.web.api.models.Database;
using act.web.api.models.Utilities;
using System.Collections.Generic;

namespace act.web.api.Services
{
    /// <summary>
    /// Interface that defines the System contract.
    /// </summary>
    public interface ISystemService
    {
        /// <summary>
        /// Gets the version information about the deployment, database, and datasets.
        /// </summary>
        /// <returns><see cref="SystemInfo"/>.</returns>
        SystemInfo GetVersionInfo();

        /// <summary>
        /// Gets the serial number info.
        /// </summary>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <returns><see cref="LicenseInfo"/>.</returns>
        LicenseInfo GetSerialNumber(ActFramework framework);
        
        /// <summary>
		/// Gets the currency information.
		/// </summary>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns><see cref="Currency"/>.</returns>
        Currency GetMultilanguageCurrency(ActFramework framework);

		/// <summary>
		/// Gets all currency information.
		/// </summary>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns><see cref="IEnumerable{Currency}"/>.</returns>
		IEnumerable<Currency> GetMultilanguageCurrencies(ActFramework framework);
	}
}
