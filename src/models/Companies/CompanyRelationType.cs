namespace act.web.api.models.Companies
{
    /// <summary>
    /// The kinds of records a company is linked to.
    /// </summary>
    public enum CompanyRelationType
    {
        Contact,
        Opportunity
    }
}
