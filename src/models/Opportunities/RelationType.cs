namespace act.web.api.models.Opportunities
{
    /// <summary>The kind of record linked to an opportunity.</summary>
    public enum RelationType
    {
        Company,
        Contact,
        Group,
        Product
    }
}
