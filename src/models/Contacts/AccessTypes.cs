namespace act.web.api.models.Contacts
{
    /// <summary>
    /// The access types of records; the names other than Limited and Restricted match the
    /// framework's access types, which they are parsed into by name.
    /// </summary>
    public enum AccessTypes
    {
        Public,
        Private,
        Limited,
        Restricted,
        AllUsers,
        Open,
        Admin
    }
}
