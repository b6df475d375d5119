using Act.Framework;
using Act.SDK.Mapping;
using act.web.api.models.Preferences;
using System;
using System.Collections.Generic;

namespace act.web.api.Services.Preferences
{
	/// <summary>
	/// Interface defining the <see cref="SalutationPreferenceService"/> contract.
	/// </summary>
	public interface ISalutationPreferenceService
    {
		/// <summary>
		/// Gets the preferences.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns><see cref="SalutationNamePreferences"/>.</returns>
		SalutationNamePreferences GetPreferences(Guid userId, ActFramework framework);

	    /// <summary>
	    /// Updates names preferences.
	    /// </summary>
	    /// <param name="data">Data to be saved.</param>
	    /// <param name="userId">Active user identifier.</param>
	    /// <param name="framework"><see cref="ActFramework" /> object.</param>
	    /// <param name="mappers">Mapper dependencies.</param>
	    /// <returns><see cref="SalutationNamePreferences" />.</returns>
	    SalutationNamePreferences UpdateNamesPreferences(SalutationNamePreferences data, Guid userId, ActFramework framework, IDictionary<Type, Mapper> mappers);
	}
}
