#region NAMESPACES
using System;
using System.Collections.Generic;
using System.Linq;

using Act.SDK.Mapping;
using act.web.api.models.Geographics;
using Act.SDK.Mapping.Converters;
using Microsoft.AspNet.OData.Query;
#endregion //NAMESPACES
namespace act.web.api.Services
{
    /// <summary>
    /// Maps phone countries and masks from the Act framework to API models. The mappers dictionary
    /// must hold entries for both Mask and Country, or the lookup throws KeyNotFoundException.
    /// </summary>
    public class GeographicService : IGeographicService
    {
        #region PUBLIC FUNCTIONS
        /// <summary>
        /// Deletes a mask contained in the contact context.
        /// </summary>
        /// <param name="id">Mask identifier.</param>
        /// <param name="framework">Act framework object.</param>
        /// <returns>A boolean value indicating the success of the operation.</returns>
        public Nullable<bool> DeleteMask(Guid id, Act.Framework.ActFramework framework)
        {
            var mask = framework.PhoneManager.GetMaskByID(id);
            // Returns null when no mask has the id, and false for the country's default mask or a
            // failed deactivation. Because of short-circuiting, a default mask is never passed to
            // DeactivateMask. Casting to object forces a reference comparison, bypassing any
            // overloaded == on the mask type.
            return ((object)mask == null) ? new Nullable<bool>() : (!mask.Default && framework.PhoneManager.DeactivateMask(mask));
        }
        /// <summary>
        /// Gets all contact countries.
        /// </summary>
        /// <param name="framework">Act framework object.</param>
        /// <param name="mappers">List of mappers.</param>
        /// <param name="options">OData options to apply.</param>
        /// <returns>A list of contact countries.</returns>
        public System.Linq.IQueryable GetCountries(Act.Framework.ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Country> options)
        {
            // A null country list is treated as empty, so the query options still run and yield an
            // empty result.
            var result = (framework.PhoneManager.GetAllCountries() ?? new Act.Framework.Phones.Country[] { }).Select(c
            => mappers[typeof(Country)].MapFromWithoutCustomFields<Country, BaseFrameworkMutableEntity<Act.Framework.Phones.Country>, Act.Framework.Phones.Country>(new FrameworkEntity<Act.Framework.Phones.Country>(c), null)).AsQueryable();
            return options.ApplyTo(result);
        }
        /// <summary>
        /// Gets all masks.
        /// </summary>
        /// <param name="framework">Act framework object.</param>
        /// <param name="mappers">List of mappers.</param>
        /// <param name="options">OData options to apply.</param>
        /// <param name="refresh">Boolean value indicating whether to refresh the local cache or not.</param>
        /// <returns>List of masks</returns>
        public System.Linq.IQueryable GetMasks(Act.Framework.ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Mask> options, bool refresh = false)
        {
            List<Mask> result = new List<Mask>();
			foreach(Act.Framework.Phones.Mask entity in framework.PhoneManager.GetAllMasks(refresh))
			{
				Mask mask = mappers[typeof(Mask)].MapFromWithoutCustomFields<Mask, BaseFrameworkMutableEntity<Act.Framework.Phones.Mask>, Act.Framework.Phones.Mask>(new FrameworkEntity<Act.Framework.Phones.Mask>(entity), null);
                mask.Country = mappers[typeof(Country)].MapFromWithoutCustomFields<Country, BaseFrameworkMutableEntity<Act.Framework.Phones.Country>, Act.Framework.Phones.Country>(new FrameworkEntity<Act.Framework.Phones.Country>(entity.Country), null);
                result.Add(mask);
			}
			// Query options run on the fully mapped in-memory list, so every mask is read and
			// mapped before filtering or paging.
			return options.ApplyTo(result.AsQueryable());
        }
        /// <summary>
        /// Sets the given mask as the default one of its country.
        /// </summary>
        /// <param name="id">Mask identifier.</param>
        /// <param name="framework">Act framework object.</param>
        /// <param name="mappers">List of mappers.</param>
        /// <returns>The new default mask.</returns>
        public Mask SetDefaultMask(Guid id, Act.Framework.ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // Any failure returns null, including an unknown id: if GetMaskByID returns null,
            // reading mask.Default throws.
            try
            {
                var mask = framework.PhoneManager.GetMaskByID(id);
                if (!mask.Default)
                    framework.PhoneManager.SetDefaultMask(mask);
                // Reads the mask again after the change so the mapped result is built from a fresh
                // read.
                mask = framework.PhoneManager.GetMaskByID(id);
                var result = mappers[typeof(Mask)].MapFromWithoutCustomFields<Mask, BaseFrameworkMutableEntity<Act.Framework.Phones.Mask>, Act.Framework.Phones.Mask>(new FrameworkEntity<Act.Framework.Phones.Mask>(mask), null);
                result.Country = mappers[typeof(Country)].MapFromWithoutCustomFields<Country, BaseFrameworkMutableEntity<Act.Framework.Phones.Country>, Act.Framework.Phones.Country>(new FrameworkEntity<Act.Framework.Phones.Country>(mask.Country), null);
                return result;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Gets the default Mask for a country.
        /// </summary>
        /// <param name="country">Id of the country.</param>
        /// <param name="framework">Act framework object.</param>
        /// <param name="mappers">List of mappers.</param>
        /// <returns>The default mask.</returns>
        public Mask GetDefaultMask(string country, Act.Framework.ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var mask = framework.PhoneManager.GetDefaultMask(country, true);
            // Callers get null when the country has no default mask.
            if ((object)mask == null)
                return null;
            var result = mappers[typeof(Mask)].MapFromWithoutCustomFields<Mask, BaseFrameworkMutableEntity<Act.Framework.Phones.Mask>, Act.Framework.Phones.Mask>(new FrameworkEntity<Act.Framework.Phones.Mask>(mask), null);
            result.Country = mappers[typeof(Country)].MapFromWithoutCustomFields<Country, BaseFrameworkMutableEntity<Act.Framework.Phones.Country>, Act.Framework.Phones.Country>(
                new FrameworkEntity<Act.Framework.Phones.Country>(mask.Country), null);
            return result;
        }
        #endregion //PUBLIC FUNCTIONS
    }
}
