namespace act.web.api.models.Tasks
{
    /// <summary>Which tasks of a company to list: the company's, its contacts', or both.</summary>
    public enum CompanyFilter
    {
        All,
        Company,
        CompanyContact
    }
}
