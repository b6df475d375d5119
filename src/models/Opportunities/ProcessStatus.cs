namespace act.web.api.models.Opportunities
{
    /// <summary>Whether a sales process is in use.</summary>
    public enum ProcessStatus
    {
        Active = 0,
        Inactive
    }
}
