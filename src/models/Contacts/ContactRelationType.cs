namespace act.web.api.models.Contacts
{
    /// <summary>
    /// The kinds of records a contact is linked to.
    /// </summary>
    public enum ContactRelationType
    {
        company,
        group,
        opportunity
    }
}
