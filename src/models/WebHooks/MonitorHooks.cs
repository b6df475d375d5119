namespace act.web.api.models.WebHooks
{
    /// <summary>
    /// The records a webhook watches. The name is also the resource path of the watched records,
    /// except for contact (the metadata fields) and database (a custom table, named apart).
    /// </summary>
    public enum MonitorHooks
    {
        activity,
        contact,
        database,
        undated
    }
}
