using Act.Framework;
using Act.Framework.Multilanguage;
using Act.SDK.Mapping;
using act.web.api.Auth;
using act.web.api.models.Database;
using act.web.api.models.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Microsoft.Win32;
using System.Threading;
using Currency = act.web.api.models.Database.Currency;

namespace act.web.api.Services
{
	public class SystemService : ISystemService
	{		
		public SystemService(IActInstanceProvider actInstanceProvider, INeededMapProvider neededMapProvider, IActAuthenticator actAuthenticator,
			IConfigurationService configurationService, IAccessorService accessorService, IActivityService activityService,
			IAnalyticService analyticService, IActivityTypesService activityTypesService, ICalendarService calendarService,
			ICompaniesService companiesService, IContactsService contactsService, ICustomEntityService customEntityService,
			IDatabaseService databaseService, IDocumentTypesService documentTypesService, IGeographicService geographicService,
			IGroupService groupService, IHistoryService historyService, IHistoryTypesService historyTypesService,
			IMarketingAutomation marketingAutomation, IMetadataService metadataService, INotesService notesService,
			IOpportunitiesService opportunitiesService, IProductsService productsService, ISearchService searchService,
			ISupplementalFileService supplementalFileService, ITaskTypesService taskTypesService, IUserService userService,
			IWebhooksService webhooksService, IUserPreferencesService userPreferencesService, ITeamsService teamsService)
		{
		}

		/// <summary>
		/// Lazily yields every currency in CurrencyCollection; nothing is read until the result is
		/// enumerated. A currency whose FormatProvider is not a NumberFormatInfo is still returned,
		/// with DecimalDigits 0 and null separators, negative sign and percent symbol.
		/// </summary>
		public IEnumerable<Currency> GetMultilanguageCurrencies(ActFramework framework)
		{
			var currencies = new CurrencyCollection().Currencies;
			foreach(var currency in currencies)
			{
				var numberFormatInfo = currency.FormatProvider as NumberFormatInfo;
				yield return new Currency()
				{
					Code = currency.Code,
					DecimalDigits = numberFormatInfo?.CurrencyDecimalDigits ?? 0,
					Country = currency.Country,
					DecimalSeparator = numberFormatInfo?.CurrencyDecimalSeparator,
					Description = currency.Description,
					DisplayText = currency.DisplayText,
					GroupSeparator = numberFormatInfo?.CurrencyGroupSeparator,
					NegativeSign = numberFormatInfo?.NegativeSign,
					PercentSymbol = numberFormatInfo?.PercentSymbol,
					Symbol = currency.Symbol
				};
			}
		}

		/// <summary>
		/// Unlike the list version, this returns null when the framework's current currency has a
		/// FormatProvider that is not a NumberFormatInfo.
		/// </summary>
		public Currency GetMultilanguageCurrency(ActFramework framework)
		{
			var currency = framework.Currency;
			var numberFormatInfo = currency.FormatProvider as NumberFormatInfo;
			if(numberFormatInfo != null)
			{
				return new Currency()
				{
					Code = currency.Code,
					DecimalDigits = numberFormatInfo.CurrencyDecimalDigits,
					Country = currency.Country,
					DecimalSeparator = numberFormatInfo.CurrencyDecimalSeparator,
					Description = currency.Description,
					DisplayText = currency.DisplayText,
					GroupSeparator = numberFormatInfo.CurrencyGroupSeparator,
					NegativeSign = numberFormatInfo.NegativeSign,
					PercentSymbol = numberFormatInfo.PercentSymbol,
					Symbol = currency.Symbol
				};
			}
			return null;
		}

		public LicenseInfo GetSerialNumber(ActFramework framework)
		{
			// The method is looked up on the runtime type and called only when it is present;
			// otherwise the licence manager supplies the serial.
			var getSerialMethod = framework.GetType().GetMethod("GetAMASerialNumber", BindingFlags.Public | BindingFlags.Instance);
			string serial = getSerialMethod != null
			                ? getSerialMethod.Invoke(framework, new object[0]).ToString()
			                : framework.LicenseManager.SerialNumber;

			var getUserCountMethod = framework.GetType().GetMethod("GetAllowedUserCount", BindingFlags.Public | BindingFlags.Instance);
			// The unboxing cast needs the reflected method to return exactly a uint; any other
			// return type throws InvalidCastException.
			uint userLicenses = getUserCountMethod != null
			                    ? (uint)getUserCountMethod.Invoke(framework, new object[] { true })
			                    : framework.LicenseManager.GetTotalUserCount(new[] { serial });

			return new LicenseInfo
			{
				SerialNumber = serial,
				Type = framework.LicenseManager.isTierSubscription() ? "Subscription" : "Perpetual",
				UserLicenses = userLicenses
			};
		}

		public int GetUpdateVersion
		{
			get
			{
				const string softwarePath = "SOFTWARE\\ACT\\ACT7Updater";
				const string updateKey = "LastAppliedUpdateVersion";
				const int defVer = 0;
				object updateValue;
				using(var updaterKey = Registry.LocalMachine.OpenSubKey(softwarePath))
				{
					updateValue = updaterKey?.GetValue(updateKey);
				}
				if(updateValue != null)
				{
					var updateParts = updateValue.ToString().Split(new[] { '.' });
					if(updateParts.Length == 4)
					{
						int updateInt = defVer;
						// A failed parse sets updateInt to 0, the same as defVer.
						Int32.TryParse(updateParts[3], out updateInt);
						return updateInt;
					}
				}
				return defVer;
			}
		}

		public SystemInfo GetVersionInfo()
		{
			string apiVersion = GetType().Assembly.GetName().Version.ToString();
			string sdkVersion = typeof(ActFramework).Assembly.GetName().Version.ToString();
			// The culture comes from the current thread, so the reported formats follow whatever
			// culture the request thread runs under.
			var culture = Thread.CurrentThread.CurrentCulture;

			return new SystemInfo
			{
				ApiVersion = apiVersion,
				SdkVersion = sdkVersion,
				Update = GetUpdateVersion,
				Culture = new models.Utilities.Culture
				{
					DisplayName = culture.DisplayName,
					Name = culture.Name,
					NativeName = culture.NativeName,
					TwoLetterISOLanguageName = culture.TwoLetterISOLanguageName,
					ThreeLetterISOLanguageName = culture.ThreeLetterISOLanguageName,
					DateTimeFormat = new DateFormat
					{
						FullDateTimePattern = culture.DateTimeFormat.FullDateTimePattern,
						LongDatePattern = culture.DateTimeFormat.LongDatePattern,
						LongTimePattern = culture.DateTimeFormat.LongTimePattern,
						ShortDatePattern = culture.DateTimeFormat.ShortDatePattern,
						ShortTimePattern = culture.DateTimeFormat.ShortTimePattern,
						SortableDateTimePattern = culture.DateTimeFormat.SortableDateTimePattern
					}
				}
			};
		}
	}
}
