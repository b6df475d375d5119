namespace act.web.api.models.MetaData.Schema
{
    /// <summary>How a field may be used: read only, or read and written.</summary>
    public enum AccessType
    {
        Read,
        Write
    }
}
