using System.Linq.Expressions;
using act.web.api.Webhooks.Schema;
using act.web.api.models.WebHooks;
using AutoMapper;
using Act.Framework.Lookups;
using Act.Framework.MarketingAutomation;
using act.web.api.models.Lists;
using act.web.api.models.MarketingAutomation;

namespace act.web.api.Internal.Providers
{
    /// <summary>
    /// Maps records to the shapes the web service sends out: webhook sign-ups and their listing
    /// form, list filter rules and per-recipient campaign results.
    /// </summary>
    public class ActProfile : Profile
    {
        /// <summary>
        /// The maps go into the static Mapper, not into this profile. Each new instance runs
        /// Initialize again and replaces the whole static configuration.
        /// </summary>
        public ActProfile()
            => Mapper.Initialize(cfg =>
                {
                    // There are no explicit rules here. A destination member with no same-named
                    // source member keeps its default value.
                    cfg.CreateMap<WebhookRequest, Registration>();

                    // Server and Database differ in name from their sources, so they are mapped by
                    // hand. Every other member is matched by name.
                    cfg.CreateMap<Registration, RegistrationViewModel>()
                        .ForMember(viewModel => viewModel.Server, opt => opt.MapFrom(model => model.ServerName))
                        .ForMember(viewModel => viewModel.Database, opt => opt.MapFrom(model => model.DatabaseName));

                    // Both imported namespaces define Criteria, so the names are written in full.
                    // The source column is a nested object; this flattens its table and column
                    // names into plain strings.
                    cfg.CreateMap<Act.Framework.Lookups.Criteria, act.web.api.models.Lists.Criteria>()
                        .ForMember(viewModel => viewModel.Table, opt => opt.MapFrom(model => model.Column.Table.Name))
                        .ForMember(viewModel => viewModel.Column, opt => opt.MapFrom(model => model.Column.Column.Name))
                        .ForMember(viewModel => viewModel.DataType, opt => opt.MapFrom(model => (act.web.api.models.Lists.DomainEnum)model.Column.Column.DataType.DomainEnum))
                        .ForMember(viewModel => viewModel.Operator, opt => opt.MapFrom(model => model.Operator))
                        .ForMember(viewModel => viewModel.Value, opt => opt.MapFrom(model => model.Value))
                        .ForMember(viewModel => viewModel.LogicalOperator, opt => opt.MapFrom(model => model.LogicalOperator));

                    // The table's upper-case, underscored column names are bound one by one. A new
                    // column reaches CampaignResult only once it is added here.
                    cfg.CreateMap<TBL_CAMPAIGN_RESULT, CampaignResult>()
                            .ForMember(viewModel => viewModel.CampaignEmailId, opt => opt.MapFrom(model => model.CAMPAIGN_EMAILID))
                            .ForMember(viewModel => viewModel.CampaignId, opt => opt.MapFrom(model => model.CAMPAIGNID))
                            .ForMember(viewModel => viewModel.CampaignName, opt => opt.MapFrom(model => model.CAMPAIGN_NAME))
                            .ForMember(viewModel => viewModel.CampaignResultsId, opt => opt.MapFrom(model => model.CAMPAIGN_RESULTSID))
                            .ForMember(viewModel => viewModel.Clicks, opt => opt.MapFrom(model => model.CLICKS))
                            .ForMember(viewModel => viewModel.CreateDate, opt => opt.MapFrom(model => model.CREATEDATE))
                            .ForMember(viewModel => viewModel.CreateUserId, opt => opt.MapFrom(model => model.CREATEUSERID))
                            .ForMember(viewModel => viewModel.CreatorName, opt => opt.MapFrom(model => model.CREATOR_NAME))
                            .ForMember(viewModel => viewModel.EditDate, opt => opt.MapFrom(model => model.EDITDATE))
                            .ForMember(viewModel => viewModel.EditorName, opt => opt.MapFrom(model => model.EDITOR_NAME))
                            .ForMember(viewModel => viewModel.EditUserId, opt => opt.MapFrom(model => model.EDITUSERID))
                            .ForMember(viewModel => viewModel.HasComplained, opt => opt.MapFrom(model => model.HASCOMPLAINED))
                            .ForMember(viewModel => viewModel.IsBounced, opt => opt.MapFrom(model => model.ISBOUNCED))
                            .ForMember(viewModel => viewModel.IsPrivate, opt => opt.MapFrom(model => model.ISPRIVATE))
                            .ForMember(viewModel => viewModel.IsUnsubscribed, opt => opt.MapFrom(model => model.ISUNSUBSCRIBED))
                            .ForMember(viewModel => viewModel.JumpToURL, opt => opt.MapFrom(model => model.JUMPTO_URL))
                            .ForMember(viewModel => viewModel.LastClickDate, opt => opt.MapFrom(model => model.LASTCLICKDATE))
                            .ForMember(viewModel => viewModel.ManageUserId, opt => opt.MapFrom(model => model.MANAGEUSERID))
                            .ForMember(viewModel => viewModel.ManagerName, opt => opt.MapFrom(model => model.MANAGER_NAME))
                            .ForMember(viewModel => viewModel.OpenDate, opt => opt.MapFrom(model => model.OPENDATE))
                            .ForMember(viewModel => viewModel.Opens, opt => opt.MapFrom(model => model.OPENS))
                            .ForMember(viewModel => viewModel.RecipientEmail, opt => opt.MapFrom(model => model.RECIPIENT_EMAIL))
                            .ForMember(viewModel => viewModel.SendDate, opt => opt.MapFrom(model => model.SENDDATE))
                            .ForMember(viewModel => viewModel.SenderEmail, opt => opt.MapFrom(model => model.SENDER_EMAIL))
                            .ForMember(viewModel => viewModel.SubjectLine, opt => opt.MapFrom(model => model.SUBJECT_LINE))
                            .ForMember(viewModel => viewModel.TypeEnum, opt => opt.MapFrom(model => model.TYPENUM))
                            .ForMember(viewModel => viewModel.Url, opt => opt.MapFrom(model => model.URL));
                }
            );
    }
}
