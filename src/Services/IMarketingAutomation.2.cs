using System;
using Act.Framework;
using act.web.api.models.MarketingAutomation;
using act.web.api.models.Histories;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using Act.Framework.Configuration;
using Act.Framework.Context;
using Act.Framework.Extensions;
using Act.Framework.Histories;
using Act.Framework.Identity;
using Act.Framework.Scheduling;
using Act.Framework.Services;
using Act.Framework.WebBuilder;
using Act.SDK.Mapping.Converters;
using Act.Server.Contracts;
using Act.Server.Contracts.Actions;
using Microsoft.AspNet.OData.Query;
using Newtonsoft.Json;
using SimpleInjector;
using Activity = Act.Framework.Activities.Activity;

namespace act.web.api.Services
{
    /// <summary>
    /// Neither member takes mappers, so any conversion between framework and API shapes happens
    /// inside the implementation.
    /// </summary>
    public interface IMarketingAutomation
    {
        /// <summary>
        /// Results are scoped to one contact, chosen by id, and can be shaped with OData options.
        /// </summary>
        IQueryable GetCampaignResults(System.Guid contactId, ActFramework framework, ODataQueryOptions<CampaignResult> options);
        /// <summary>
        /// The email model goes in and the same model type comes back.
        /// </summary>
        MarketingAutomationEmail CreateChronicleAMAEmail(MarketingAutomationEmail email, ActFramework framework);
    }
}
