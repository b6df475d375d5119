namespace act.web.api.models.Groups
{
    /// <summary>
    /// The kinds of records a group is linked to.
    /// </summary>
    public enum GroupRelationType
    {
        Contacts,
        Opportunities
    }
}
